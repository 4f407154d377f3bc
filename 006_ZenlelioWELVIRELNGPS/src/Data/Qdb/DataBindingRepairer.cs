using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// Applies load-time repairs to report data bindings; every repair is skipped while
	/// deserialization is in progress.
	/// </summary>
	public class DataBindingRepairer : IDataBindingRepairer
	{
		private static readonly Version Version_5_2_1 = new Version( 5, 2, 1 );
		private static readonly Version Version_6_2_0 = new Version( 6, 2, 0 );
		private readonly IDataBindingRepairerDependencies _Dependencies;

		public DataBindingRepairer( IDataBindingRepairerDependencies dependencies )
		{
			_Dependencies = dependencies ?? throw new ArgumentNullException( nameof( dependencies ) );
		}

		private DataName GenerateDataName( DataName dataName )
		{
			var entity = _Dependencies.GetOfflineEntity( dataName.Path );
			// Falls back to an entity built from the stored path and its type when no offline
			// entity exists for it.
			return new DataName( entity != null ? new SimpleInspectionPlanEntity( entity ) : new SimpleInspectionPlanEntity( dataName.Path, dataName.Path.Type ) );
		}

		private void FixPre52DataBindings( Report report )
		{
			if( _Dependencies.IsDeserializing )
				return;

			// If a report is not in design mode or the report version is above 5.2.1, no fix is needed.
			if( report.DesignMode == false || report.Version > Version_5_2_1 )
				return;

			// Generated pages are skipped; FindAll( true ) also yields nested elements.
			foreach( var element in report.Pages.Where( p => p is not GeneratedPage ).SelectMany( page => page.FindAll( true ) ) )
			{
				var checkedDataNames = element.DataBinding.CheckedDataNames;
				if( checkedDataNames.Count == 0 )
					continue;

				// The loop ends at the first converted element, so the elements after it are left
				// unchanged.
				if( checkedDataNames[ 0 ].IsConvertedTo52 )
					return;

				// We need a copy of the collection, because we are changing it in the foreach loop.
				element.DataBinding.SetCheckedDataNames( checkedDataNames.Select( GenerateDataName ).ToArray(), false );
			}
		}

		private void FixInvalidAmsId( Element.Element element )
		{
			if( _Dependencies.IsDeserializing )
				return;

			if( element.DataBinding.AmsID == MeasurementSearchCriteria.AmsID.Empty )
				return;

			// Criteria are built without inherited AMS IDs, so only the element's own ID is
			// validated.
			var criteria = MeasurementSearchCriteria.SearchCriteriaSelector.CreateWithoutAmsInheritance( element.Page, element );
			if( _Dependencies.IsValidAmsID( criteria ) )
				return;

			element.DataBinding.AmsID = MeasurementSearchCriteria.AmsID.Empty;
		}

		/// <summary>
		///     Fixes all names with a 'data bindings' pointing to a moved inspection plan entity.
		/// </summary>
		private void FixRenameOperation( DataBinding.DataBinding dataBinding )
		{
			if( _Dependencies.IsDeserializing )
				return;

			if( _Dependencies.IsConnectedToDatabase == false )
				return;

			// Check for empty data bindings
			if( dataBinding == null || dataBinding.IsEmpty() )
				return;

			List<DataName> fixedNames = new List<DataName>( dataBinding.CheckedDataNames.Count );
			var nameFixed = false;
			// Iterate over all checked names.
			foreach( var dataName in dataBinding.CheckedDataNames )
			{
				var newName = dataName;
				var entity = _Dependencies.GetEntity( dataName.Path );
				// A path that no longer resolves but has a stored entity may point to an entry
				// that has moved; it is looked up by UUID.
				if( entity == null && dataName.Entity != null )
				{
					// Get current version of the offline entity with taking the UUID from the last path
					entity = _Dependencies.GetOfflineEntity( dataName.Entity.Uuid );
					// If entity isn't null
					// and the offline entity path isn't the root path
					// the path was changed, so we fix it here.
					if( entity != null && entity.Path.IsRoot == false )
					{
						newName = new DataName( entity );
						nameFixed = true;
					}
				}
				fixedNames.Add( newName );
			}
			// check and replace modified names
			if( nameFixed )
				dataBinding.SetCheckedDataNames( fixedNames, false );
		}

		public void Repair( Report report )
		{
			// Runs before the per-element repairs so they see names already converted to the 5.2
			// format.
			FixPre52DataBindings( report );

			Repair( report.MasterPage );

			report.Pages.ForEach( Repair );
		}

		public void Repair( Page page )
		{
			// Pages that are not loaded or are generated are left untouched.
			if( page is GeneratedPage || page.IsLoaded == false )
				return;

			page.FindAll( true ).ForEach( Repair );
		}

		public void Repair( Element.Element element )
		{
			FixPre62DataBindings( element );

			FixInvalidAmsId( element );

			FixRenameOperation( element.DataBinding );
		}

		private void FixPre62DataBindings( Element.Element element )
		{
			if( _Dependencies.IsDeserializing )
				return;

			// Elements from a template use the template's version; others use the current report
			// version. Versions up to 6.2.0 are converted.
			if( ( element.OriginatingTemplate == null ? _Dependencies.CurrentReportVersion : element.OriginatingTemplate.Version ) > Version_6_2_0 )
				return;

			// For a template element, the data bindings of all its visible descendants are
			// converted too.
			foreach( var dataBinding in ( element.OriginatingTemplate != null ? element.FindAll( searchInGroups: true, explorableOnly: true ).ToArray() : new[] { element } ).Select( e => e.DataBinding ) )
			{
				_Dependencies.DataBindingConverter.ConvertDataBinding( dataBinding );
			}
		}
	}
}
