/*
 * Wraps an inspection plan entity as a data tag, taking its name, description, category colour and
 * icon from the entity. Whether the tag counts as top level is decided once in the constructor
 * from the entity's parent; GetParentTopLevelDataTag steps one level up, and equality follows the
 * wrapped entity.
 */
using System.Windows.Media;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class InspectionPlanEntityDataTag : DataTag
	{
		/// <summary>
		/// Entity and the equality members read the wrapped entity back from Tag.
		/// </summary>
		public InspectionPlanEntityDataTag( IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity ) : base( inspectionPlanLookupService, entity.Name, entity, null, "", CoerceIsTopLevelDataTag( inspectionPlanLookupService, entity ) )
		{
		}

		private IInspectionPlanEntity Entity => (IInspectionPlanEntity) Tag;

		public override string? DescriptionText => InspectionPlanEntityHelper.GetDescription( Entity, InspectionPlanLookupService, null );

		public override Color CategoryColor => DataTreeNode.GetCategoryColorWpf( Entity.GetCategory() );

		public override ImageSource? Icon => InspectionPlanEntityIconHelper.GetCharacteristicIcon( Entity, IconSize.Small16x16 )?.Image;

		/// <summary>
		/// An entity whose parent path is a characteristic is top level; otherwise it is top level
		/// when its parent cannot be found or has no CAD location, so a child of a part with a CAD
		/// location is not top level, while a child of one without it is.
		/// </summary>
		private static bool CoerceIsTopLevelDataTag( IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity )
		{
			if (entity.Path.ParentPath.Type == Rest.InspectionPlanEntity.Characteristic) return true;

			var parentEntity = GetParentEntity( inspectionPlanLookupService, entity );

			return parentEntity == null || !parentEntity.GetCadLocation().HasValue;
		}

		[CanBeNull]
		public override IDataTag GetParentTopLevelDataTag()
		{
			// Creates a new tag for the parent on every call, or returns null when the lookup
			// finds no parent.
			var entity = (IInspectionPlanEntity) Tag;
			var parentEntity = GetParentEntity( InspectionPlanLookupService, entity );
			IDataTag? parentDataTag = null;
			if (parentEntity != null)
			{
				parentDataTag = new InspectionPlanEntityDataTag( InspectionPlanLookupService, parentEntity );
			}

			return parentDataTag;
		}

		private static IInspectionPlanEntity? GetParentEntity( IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity? entity )
		{
			if (entity == null) return null;

			return inspectionPlanLookupService.GetEntity( entity.Path.ParentPath );
		}

		#region Equals and hash code:
			/// <summary>
			/// Two tags are equal when their wrapped entities are equal by object.Equals, and
			/// GetHashCode uses the same Tag so equal tags hash alike.
			/// </summary>
			public override bool Equals( object? obj )
			{
				if (obj is InspectionPlanEntityDataTag entity)
					return Equals( entity.Tag, Tag );
				return false;
			}

			public override int GetHashCode()
			{

				return Tag.GetHashCode();
			}
		#endregion Equals and hash code
	}
}
