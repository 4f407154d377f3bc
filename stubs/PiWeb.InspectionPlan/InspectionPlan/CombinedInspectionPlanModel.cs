// Stand-in for the outside inspection plan library: a model that shows the entities of a base model together with the local entities of an overlay model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CombinedInspectionPlanModel : DecoratedInspectionPlanModel, IMultiInspectionPlanModel
	{
		#region members

		private readonly bool _PreferOverlay;

		#endregion

		#region constructors

		/// <param name="baseModel">The model of the data service.</param>
		/// <param name="overlayModel">The local entities.</param>
		/// <param name="preferOverlay">Whether an entity of the overlay hides one of the base model at the same path.</param>
		public CombinedInspectionPlanModel( AbstractInspectionPlanModel baseModel, OfflineInspectionPlanModel overlayModel, bool preferOverlay )
			: base( baseModel )
		{
			OverlayModel = overlayModel ?? throw new ArgumentNullException( nameof( overlayModel ) );
			_PreferOverlay = preferOverlay;
			overlayModel.Changed += ( s, e ) => RaiseChanged();
			overlayModel.ItemsChanged += ( s, e ) => RaiseItemsChanged( e );
		}

		#endregion

		#region properties

		public OfflineInspectionPlanModel OverlayModel { get; }

		public IEnumerable<IAbstractInspectionPlanModel> ChildModels => new IAbstractInspectionPlanModel[] { BaseModel, OverlayModel };

		public override IInspectionPlanEntity this[ PathInformation path ] => Pick( path?.IsRoot == false ? OverlayModel[ path ] : null, () => BaseModel[ path ] );

		public override IInspectionPlanEntity this[ PathInformation path, DateTime date ] => Pick( path?.IsRoot == false ? OverlayModel[ path ] : null, () => BaseModel[ path, date ] );

		public override IInspectionPlanEntity this[ Guid uuid ] => Pick( OverlayModel[ uuid ], () => BaseModel[ uuid ] );

		public override IInspectionPlanEntity this[ Guid uuid, DateTime date ] => Pick( OverlayModel[ uuid ], () => BaseModel[ uuid, date ] );

		#endregion

		#region methods

		private IInspectionPlanEntity Pick( IInspectionPlanEntity overlay, Func<IInspectionPlanEntity> fromBase )
		{
			if( overlay != null && _PreferOverlay )
				return overlay;
			return fromBase() ?? overlay;
		}

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true )
		{
			var children = BaseModel.GetChildren( parentPath, false );
			var local = OverlayModel.GetChildren( parentPath, false );
			if( local.Length > 0 )
			{
				var hidden = new HashSet<PathInformation>( _PreferOverlay ? local.Select( e => e.Path ) : Enumerable.Empty<PathInformation>() );
				var known = new HashSet<PathInformation>( children.Select( e => e.Path ) );
				children = children.Where( e => !hidden.Contains( e.Path ) ).Concat( local.Where( e => _PreferOverlay || !known.Contains( e.Path ) ) ).ToArray();
			}
			return sorted ? Sort( children ) : children;
		}

		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
		{
			var state = BaseModel.HasChildren( parentPath );
			return state != InspectionPlanEntityChildrenState.HasChildren && OverlayModel.HasChildren( parentPath ) == InspectionPlanEntityChildrenState.HasChildren ? InspectionPlanEntityChildrenState.HasChildren : state;
		}

		#endregion
	}
}
