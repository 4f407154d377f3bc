// Stand-in for the outside inspection plan library: models that show only some of the entities of another model.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>A model that shows the entities of its base model that <see cref="IsVisible"/> lets through.</summary>
	public abstract class AbstractFilteringInspectionPlanModel : DecoratedInspectionPlanModel
	{
		protected AbstractFilteringInspectionPlanModel( IAbstractInspectionPlanModel baseModel )
			: base( baseModel )
		{ }

		protected abstract bool IsVisible( IInspectionPlanEntity entity );

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true )
		{
			return BaseModel.GetChildren( parentPath, sorted ).Where( IsVisible ).ToArray();
		}

		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
		{
			return GetChildren( parentPath, false ).Length > 0 ? InspectionPlanEntityChildrenState.HasChildren : InspectionPlanEntityChildrenState.NoChildren;
		}
	}

	public class FilteringInspectionPlanModel : AbstractFilteringInspectionPlanModel
	{
		#region members

		private IFilter _Filter;
		private bool _ShowPartsOnly;
		private bool _HideFilteredItems;
		private PathInformation[] _PathRestrictions;

		#endregion

		#region constructors

		public FilteringInspectionPlanModel( IAbstractInspectionPlanModel baseModel, IFilter filter )
			: base( baseModel )
		{
			Filter = filter;
		}

		#endregion

		#region properties

		public IFilter Filter
		{
			get => _Filter;
			set
			{
				if( _Filter != null )
					_Filter.Changed -= OnFilterChanged;
				_Filter = value;
				if( _Filter != null )
					_Filter.Changed += OnFilterChanged;
				OnFilterChanged( this, EventArgs.Empty );
			}
		}

		/// <summary>Whether characteristics are left out.</summary>
		public bool ShowPartsOnly
		{
			get => _ShowPartsOnly;
			set => Set( ref _ShowPartsOnly, value );
		}

		/// <summary>Whether the entities that do not meet the filter, and have nothing below them that does, are left out.</summary>
		public bool HideFilteredItems
		{
			get => _HideFilteredItems;
			set => Set( ref _HideFilteredItems, value );
		}

		/// <summary>The paths that the entities must lie on (above or below); null for all.</summary>
		public PathInformation[] PathRestrictions
		{
			get => _PathRestrictions;
			set => Set( ref _PathRestrictions, value );
		}

		#endregion

		#region methods

		protected override bool IsVisible( IInspectionPlanEntity entity )
		{
			if( entity == null || ShowPartsOnly && entity.Type != InspectionPlanEntity.Part )
				return false;
			if( !IsOnPath( entity.Path, _Filter?.Root ) )
				return false;
			if( _PathRestrictions?.Length > 0 && !_PathRestrictions.Any( p => IsOnPath( entity.Path, p ) ) )
				return false;
			return !HideFilteredItems || _Filter == null || MatchesOrHasMatch( entity );
		}

		/// <summary>Whether <paramref name="path"/> lies below <paramref name="restriction"/> or above it.</summary>
		private static bool IsOnPath( PathInformation path, PathInformation restriction )
		{
			return restriction == null || path.IsBelow( restriction ) || restriction.IsBelow( path );
		}

		private bool MatchesOrHasMatch( IInspectionPlanEntity entity )
		{
			_Filter.BeginFilterOperation();
			try
			{
				return _Filter.IsDirectMatch( entity ) || BaseModel.EnumerateDescendants( entity.Path, EnumerationMode.All, false ).Any( d => ( !ShowPartsOnly || d.Type == InspectionPlanEntity.Part ) && _Filter.IsDirectMatch( d ) );
			}
			finally
			{
				_Filter.EndFilterOperation();
			}
		}

		private void Set<T>( ref T field, T value )
		{
			if( EqualityComparer<T>.Default.Equals( field, value ) )
				return;
			field = value;
			OnFilterChanged( this, EventArgs.Empty );
		}

		private void OnFilterChanged( object sender, EventArgs e )
		{
			RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
			RaiseChanged();
		}

		#endregion
	}
}
