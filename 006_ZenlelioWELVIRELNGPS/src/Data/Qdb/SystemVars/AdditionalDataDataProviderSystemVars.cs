/*
 * Exposes raw data attachments of parts, characteristics and measurements as reporting system
 * variables. GetSystemVars registers each variable name with a RawDataOptions filter and a
 * callback, and registers nothing unless the inspection plan service has a configuration. At
 * evaluation time each callback takes the element from the calling context and passes the invoking
 * variable to the raw data provider to get the asset list. It then returns either the sorted item
 * names or the text of one chosen item. Both measurement overloads end in the four-argument
 * callback.
 */
#region using

using System;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

#endregion

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	/// <summary>
	///    Data provider for Additional Data content.
	/// </summary>
	public class AdditionalDataDataProviderSystemVars
	{
		#region Members

		/// <summary>
		/// In the shown code this is read only to check that a configuration exists before any
		/// variable is registered.
		/// </summary>
		private readonly IInspectionPlanService _InspectionPlanService;
		/// <summary>
		/// Resolves the measurements whose attached raw data the measurement variables read.
		/// </summary>
		private readonly IMeasurementService _MeasurementService;
		/// <summary>
		/// Supplies raw data items for an element; every callback queries it with the variable
		/// being evaluated, cast to DataProviderSystemVar.
		/// </summary>
		private readonly IRawDataAssetProvider<RawDataItem> _RawDataProvider;

		#endregion

		#region Constructor

		public AdditionalDataDataProviderSystemVars( IInspectionPlanService inspectionPlanService,
		                                             IMeasurementService measurementService,
		                                             IRawDataAssetProvider<RawDataItem> rawDataProvider )
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof(inspectionPlanService) );
			_MeasurementService = measurementService ?? throw new ArgumentNullException( nameof(measurementService) );
			_RawDataProvider = rawDataProvider ?? throw new ArgumentNullException( nameof(rawDataProvider) );
		}

		#endregion

		#region Methods

		/// <summary>
		/// The AdditionalData subcategory is returned even when no configuration exists; the
		/// collection is then empty rather than null.
		/// </summary>
		public ( SystemVarCategory category, ISystemVarCollection systemVars ) GetSystemVars()
		{
			var systemVars = new SystemVarCollection();
			if( _InspectionPlanService.Configuration != null )
			{
				// No MIME condition and all four source levels, so the file name list covers
				// attachments of parts, characteristics, measurements and values alike.
				var rawDataOptions = new RawDataOptions( null,
				                                         null,
				                                         RawDataSourceType.Part | RawDataSourceType.Characteristic | RawDataSourceType.Measurement | RawDataSourceType.Value );

				var var = ParameterSystemVarBuilder
				   .BuildUnknown( new DataProviderSystemVar( "Qdb.AdditionalData.FileName",
				                                             ReportingSystemVarCategories.DataProvider,
				                                             ResourceHelper.Get<DataProvider>( "Qdb.AdditionalData.FileName" ),
				                                             SystemVarMeasurementDataType.None,
				                                             rawDataOptions ),
				                  GetAdditionalDataFileNameSystemVar );
				systemVars.Add( var );

				// Entity text is restricted to text/plain items on parts and characteristics.
				rawDataOptions = new RawDataOptions( new RawDataMimeTypeCondition( "text/plain" ), null, RawDataSourceType.Part | RawDataSourceType.Characteristic );
				var = ParameterSystemVarBuilder
				   .BuildUnknown<String>( new DataProviderSystemVar( "Qdb.InspectionPlanEntity.AdditionalData.Txt",
				                                             ReportingSystemVarCategories.DataProvider,
				                                             ResourceHelper.Get<DataProvider>( "Qdb.InspectionPlanEntity.AdditionalData.Txt" ),
				                                             SystemVarMeasurementDataType.None,
				                                             rawDataOptions ),
				                  GetEntityAdditionalDataSystemVar,
				                  ResourceHelper.Get<DataProvider>( "Qdb.Measurement.AdditionalData.ParameterDesc" ) );
				// The wildcard parameter defaults to "*.txt" when a caller omits it.
				var.ParameterInfos[0].SetDefaultValue( "*.txt" );
				systemVars.Add( var );

				// This options instance is shared by both measurement overloads registered below.
				rawDataOptions = new RawDataOptions( new RawDataMimeTypeCondition( "text/plain" ),
				                                     null,
				                                     RawDataSourceType.Measurement | RawDataSourceType.Value,
				                                     DataSourceType.AllFetchedMeasurements );
				var = ParameterSystemVarBuilder
				   .BuildUnknown<String>( new DataProviderSystemVar( "Qdb.Measurement.AdditionalData.Txt",
				                                             ReportingSystemVarCategories.DataProvider,
				                                             ResourceHelper.Get<DataProvider>( "Qdb.Measurement.AdditionalData.Txt" ),
				                                             SystemVarMeasurementDataType.Measurements,
				                                             rawDataOptions ),
				                  GetMeasurementAdditionalDataSystemVar,
				                  ResourceHelper.Get<DataProvider>( "Qdb.Measurement.AdditionalData.ParameterDesc" ) );
				var.ParameterInfos[0].SetDefaultValue( "*.txt" );
				// Marks the one-parameter form as the default among the two same-named measurement
				// overloads.
				var.IsDefaultOverload = true;
				systemVars.Add( var );

				var = ParameterSystemVarBuilder
				   .BuildUnknown<String, Int32?>( new DataProviderSystemVar( "Qdb.Measurement.AdditionalData.Txt",
				                                             ReportingSystemVarCategories.DataProvider,
				                                             ResourceHelper.Get<DataProvider>( "Qdb.Measurement.AdditionalData.Txt" ),
				                                             SystemVarMeasurementDataType.Measurements,
				                                             rawDataOptions ),
				                  GetMeasurementAdditionalDataSystemVar,
				                  ResourceHelper.Get<DataProvider>( "Qdb.Measurement.AdditionalData.ParameterDesc" ),
				                  ResourceHelper.Get<DataProvider>( "Qdb.MeasurementIndex.ParameterDesc" ) );
				var.ParameterInfos[0].SetDefaultValue( "*.txt" );
				// The index parameter defaults to -1, which is passed unchanged to
				// GetMeasurementsByIndex.
				var.ParameterInfos[1].SetDefaultValue( -1 );
				systemVars.Add( var );
			}

			return ( ReportingSystemVarSubCategories.AdditionalData, systemVars );
		}

		/// <summary>
		/// Returns null when the context holds no element; otherwise null items are dropped and the
		/// names are ordered with StringLogicalComparer.
		/// </summary>
		private Object GetAdditionalDataFileNameSystemVar( SystemVar variable, CallingContext context )
		{
			var element = CallingContextHelper.ExtractElement( context );
			if( element == null )
				return null;
			return _RawDataProvider.GetAssetList( element, (DataProviderSystemVar)variable ).FilterNull().Select( r => r.Name ).OrderBy( x => x, StringLogicalComparer.Default )
			                       .ToArray();
		}

		private Object GetEntityAdditionalDataSystemVar( SystemVar variable, CallingContext context,  [I18NDescriptionAttribute( "Qdb.Measurement.AdditionalData.Parameter", typeof(DataProvider) )]
		                                                 String rawDataCondition )
		{
			var element = CallingContextHelper.ExtractElement( context );
			if( element == null )
				return null;

			var rawDataItems = _RawDataProvider.GetAssetList( element, (DataProviderSystemVar)variable );

			String returnValue = null;

			RawDataItem rawData;
			// An empty or null condition selects the last non-null item. Otherwise the wildcard
			// becomes a regex and the last item whose name matches wins. For example, with items
			// a.txt and b.txt and the condition "*.txt", b.txt is chosen.
			if( String.IsNullOrEmpty( rawDataCondition ) )
				rawData = rawDataItems.LastOrDefault( r => r != null );
			else
			{
				var nameCondition = new RawDataNameCondition( RegExTools.WildcardToRegex( rawDataCondition, true ) );
				rawData = rawDataItems.LastOrDefault( r => ( r != null ) && nameCondition.Matches( r.Name ) );
			}

			// Only items smaller than 1,048,576 bytes are decoded; larger items yield null.
			// Decoding uses Encoding.Default, and any exception while decoding is swallowed, so
			// the result also stays null in that case.
			if( rawData != null && rawData.Data.Length < 1024 * 1024 )
			{
				try
				{
					returnValue = Encoding.Default.GetString( rawData.Data );
				}
				catch
				{
					/* Do nothing */
				}
			}

			return returnValue;
		}

		private Object GetMeasurementAdditionalDataSystemVar( SystemVar variable, CallingContext context,  [I18NDescriptionAttribute( "Qdb.Measurement.AdditionalData.Parameter", typeof(DataProvider) )]
		                                                      String rawDataCondition )
		{
			// The single-parameter overload forwards a null index.
			return GetMeasurementAdditionalDataSystemVar( variable, context, rawDataCondition, null );
		}

		private Object GetMeasurementAdditionalDataSystemVar( SystemVar variable,
		                                                      CallingContext context,
		                                                       [I18NDescriptionAttribute( "Qdb.Measurement.AdditionalData.Parameter",
		                                                                                  typeof(DataProvider) )]
		                                                      String rawDataCondition,
		                                                       [I18NDescriptionAttribute( "Qdb.MeasurementIndex.Parameter",
		                                                                                  typeof(DataProvider) )]
		                                                      Int32? index )
		{
			var element = CallingContextHelper.ExtractElement( context );
			if( element == null )
				return null;

			var rawDataItems = _RawDataProvider.GetAssetList( element, (DataProviderSystemVar)variable );

			// The asset list is fetched before the measurements are resolved, so a failed lookup
			// below still leaves the provider call made.
			var measurementViewCollection = _MeasurementService.GetMeasurementsByIndex( element, index );

			// Exactly one measurement view is required; zero views, several views or a null result
			// all yield null.
			if( ( measurementViewCollection == null ) || ( measurementViewCollection.Count != 1 ) )
				return null;

			// The name condition is built once, outside the loop, so the regex conversion is not
			// repeated for each measurement.
			RawDataNameCondition nameCondition = null;
			if( string.IsNullOrEmpty( rawDataCondition ) == false )
				nameCondition = new RawDataNameCondition( RegExTools.WildcardToRegex( rawDataCondition, true ) );

			String returnValue = null;
			// Measurements are scanned in collection order. For each one, the last raw data item
			// whose MeasurementUuid equals the measurement's UUID is picked, filtered by name when
			// a condition was given.
			foreach( var m in measurementViewCollection.Single().Measurements )
			{
				var rawData = nameCondition == null
					              ? rawDataItems.LastOrDefault( r => ( r != null ) && ( r.MeasurementUuid != null ) && ( r.MeasurementUuid == m.UUID ) )
					              : rawDataItems.LastOrDefault( r => ( r != null ) && ( r.MeasurementUuid != null ) && ( r.MeasurementUuid == m.UUID ) && nameCondition.Matches( r.Name ) );

				// A missing or oversized item moves the scan on to the next measurement. For
				// example, if the first measurement's match is 2 MB and the second's is 10 KB, the
				// second one's text is returned.
				if( rawData != null && rawData.Data.Length < 1024 * 1024 )
				{
					try
					{
						returnValue = Encoding.Default.GetString( rawData.Data );
					}
					catch
					{
						/* Do nothing */
					}
					// The first small-enough match ends the scan even when decoding failed, so
					// later measurements are not tried and null is returned.
					break;
				}
			}

			return returnValue;
		}

		#endregion
	}
}
