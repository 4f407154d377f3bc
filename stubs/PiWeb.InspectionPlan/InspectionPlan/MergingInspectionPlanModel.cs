// Stand-in for the outside inspection plan library: a model that lays entities (such as those of an import) over a base model, telling which are new and which change existing ones.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class MergingInspectionPlanModel : DecoratedInspectionPlanModel
	{
		private readonly IInspectionPlanEntity[] _Items;

		public MergingInspectionPlanModel( IAbstractInspectionPlanModel baseModel, IEnumerable<IInspectionPlanEntity> items )
			: base( baseModel )
		{
			_Items = items?.Where( i => i != null ).ToArray() ?? new IInspectionPlanEntity[ 0 ];
		}

		/// <summary>The entity of the base model at <paramref name="path"/>; with <paramref name="deep"/>, it is fetched where the base model does not know it yet.</summary>
		public IInspectionPlanEntity GetBaseEntity( PathInformation path, bool deep )
		{
			if( path == null )
				return null;
			if( !deep && !path.IsRoot && BaseModel.HasChildren( path.ParentPath ) == InspectionPlanEntityChildrenState.Unknown )
				return null;
			return BaseModel[ path ];
		}

		/// <summary>The entities that the base model does not hold yet.</summary>
		public IEnumerable<IInspectionPlanEntity> GetItemsToAdd() => _Items.Where( i => GetBaseEntity( i.Path, true ) == null );

		/// <summary>The entities that change entities of the base model.</summary>
		public IEnumerable<IInspectionPlanEntity> GetItemsToUpdate() => _Items.Where( i => GetBaseEntity( i.Path, true ) != null );
	}
}
