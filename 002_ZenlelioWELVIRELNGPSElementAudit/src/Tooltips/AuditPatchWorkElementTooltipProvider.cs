/*
 * Builds the hover tooltips for an audit patch-work element. GetTooltipShapes places rectangle hit
 * shapes over the element's table cells, and each shape carries that cell's tag. When a shape is
 * hovered, GetTooltip switches on the tag's type and calls one of the Create…TooltipCollection
 * methods, along with a matching title line. In supplier mode the tooltips add a details hyperlink
 * that opens a modal details window. Value tooltips in supplier mode also embed a footnote
 * property editor, whose edits are written back as a "properties.prpx" raw-data entry under a
 * static semaphore. The inspection plan service provides the configuration used to name attributes
 * and build attribute groups.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	#region Types

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using Zenlelio.WELVIREL.NGPS.Data;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
	using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels;
	using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels.Controls;
	using Zenlelio.WELVIREL.NGPS.Element.Audit.Views;
	using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
	using Zenlelio.WELVIREL.NGPS.Data.Tooltips;

	#endregion

	/// <summary>
	/// Typed to AuditPatchWorkElement, so the inherited TooltipElement is the element whose data,
	/// colours, sort and grouping settings every tooltip reads.
	/// </summary>
	public class AuditPatchWorkElementTooltipProvider : GenericElementTooltipProvider<AuditPatchWorkElement>
	{
		#region Members

		/// <summary>
		/// Both keys are passed to GetAttribute. The contract-number key drives the distinct-value
		/// summary for several measurements in supplier mode. The batch-number key selects the
		/// nominal point counts per function.
		/// </summary>
		private const ushort ContractNumberAttributeKey = 53;
		private const ushort BatchNumberAttributeKey = 6;

		/// <summary>
		/// Static with a count of one, so every provider instance in the process shares it. Each
		/// property write's read-modify-write of the raw-data file therefore runs one at a time.
		/// </summary>
		private static readonly System.Threading.SemaphoreSlim PropertySemaphore = new System.Threading.SemaphoreSlim( 1 );

		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IRawDataService _RawDataService;

		#endregion

		#region Constructors

		/// <summary>
		/// Both services are required and throw ArgumentNullException when null. The inspection
		/// plan service supplies configuration, and both services are handed on to the details view
		/// model and to property writes.
		/// </summary>
		public AuditPatchWorkElementTooltipProvider(IInspectionPlanService inspectionPlanService, IRawDataService rawDataService)
		{
			this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService ) );
			this._RawDataService = rawDataService ?? throw new ArgumentNullException( nameof( rawDataService ) );

			// Hit testing picks the shape whose outline is nearest the pointer, rather than
			// requiring the pointer to be inside a shape.
			this.TooltipPointDetermination = TooltipPointDetermination.ClosestDistanceOnShapeOutline;
		}

		#endregion

		#region Methods

		/// <summary>
		/// The five count lines are always present. Measurement entries follow only when the bundle
		/// has values, and the footnote editor follows only in supplier mode. propertyChanged runs
		/// after a footnote edit has been written.
		/// </summary>
		public TooltipCollection CreateAuditValueTooltipCollection(AuditDataObject auditDataObject, AuditPatchWorkDetailsSettings settings, AuditValue value, AuditBundleData bundleData, string[] auditFunctions, PathInformation part, Action propertyChanged = null, int decimalPlaces = 2 )
		{
			var content = new List<ITooltipEntry>
						  {
							  AuditTooltipFactory.CreateNumericValueLine<AuditPatchWorkElement>( "AuditValue", value.DisplayValue, decimalPlaces, "", null ),
							  AuditTooltipFactory.CreateIntegerValueLine<AuditPatchWorkElement>( "MeasuredCount", value.ActualMeasPoints, "", null ),
							  AuditTooltipFactory.CreateIntegerValueLine<AuditPatchWorkElement>( "MissingCount", value.MissingMeasPoints, "", null ),
							  AuditTooltipFactory.CreateIntegerValueLine<AuditPatchWorkElement>( "OOTCount", value.OutOfTolerance, "", null ),
							  AuditTooltipFactory.CreateIntegerValueLine<AuditPatchWorkElement>( "OutlierCount", value.Outlier, "", null ),
						  };

			// A bundle with no values gets only the count lines; measurement lookup and the
			// footnote editor are skipped.
			if ( !bundleData.Values.Any() )
			{
				return new TooltipCollection( content );
			}

			// A null or empty function list falls back to the hovered value's own function.
			// Example: auditFunctions null and value.AuditFunction "F1" gives measurements looked
			// up for { "F1" }.
			auditFunctions = auditFunctions != null && auditFunctions.Any() ? auditFunctions : new[] { value.AuditFunction };
			var measurements = bundleData.GetMeasurementsFor( auditFunctions, part );
			content.AddRange( this.CreateAuditMeasurementEntries( this._InspectionPlanService.Configuration, auditDataObject.Configuration, settings, bundleData, auditFunctions, part, measurements ) );

			if ( !auditDataObject.Configuration.SupplierMode )
			{
				return new TooltipCollection( content );
			}

			// Returns the footnote property for this part, function and bundle. The out container
			// is also returned because WriteProperty needs its raw-data source to know where to
			// save edits.
			var property = auditDataObject.GetFootnoteProperty( value.Part, value.AuditFunction, bundleData.Name, out var properties );

			var propertyEditorView = this.CreatePropertyEditorView( properties, property, propertyChanged );
			// A fixed spacing line visually separates the measurement part from the footnote
			// editor.
			content.Add( TooltipFactory.CreateFixedSpacingLine() );
			content.AddRange( AuditTooltipFactory.CreateControlEntries( "FootnotesControl", ResourceHelper.Get<AuditResources>( nameof( AuditResources.Footnotes ) ), propertyEditorView ) );

			return new TooltipCollection( content );
		}

		/// <summary>
		/// Returns an empty list when measurements is null. Otherwise the count line comes first,
		/// even for zero. Further entries need a non-empty list and a non-null configuration,
		/// because attribute names and values are resolved through it.
		/// </summary>
		private IEnumerable<ITooltipEntry> CreateAuditMeasurementEntries(Configuration configuration, AuditConfiguration auditConfiguration, AuditPatchWorkDetailsSettings settings, AuditBundleData bundleData, string[] auditFunctions, PathInformation part, IReadOnlyCollection<GroupedMeasurement> measurements)
		{
			var retVal = new List<ITooltipEntry>();

			if ( measurements == null )
			{
				return retVal;
			}

			retVal.Add( AuditTooltipFactory.CreateIntegerValueLine<AuditPatchWorkElement>( "MeasurementCount", measurements.Count, "", null ) );

			if ( measurements.IsEmpty() || configuration == null )
			{
				return retVal;
			}

			// Supplier mode summarises contract numbers across several measurements and always
			// ends with a details link, either inline or as its own group.
			if ( auditConfiguration.SupplierMode )
			{
				var detailsLinkValue = this.CreateDetailsLinkValue( settings, auditFunctions, new[] { bundleData }, part );
				var showDetailsGroup = false;
				if ( !measurements.IsSingle() )
				{
					// Distinct runs before the null filter, so duplicates collapse and missing
					// values drop out. Example: A, A, null, B gives A, B.
					var measurementAttributeValues = measurements.Select( m => m.GetAttribute( ContractNumberAttributeKey ) ).Distinct().Where( x => x.HasValue ).Select( x => x.Value ).ToList();
					// Uses the attribute name from configuration, or the localized "contract
					// number" text when configuration has none.
					var measurementAttributeName = configuration.GetName( ContractNumberAttributeKey ) ?? ResourceHelper.Get<AuditResources>( nameof( AuditResources.ContractNumber ) );

					var measurementAttributes = AttributeTooltipFactory.CreateAttributeValues( configuration, measurementAttributeValues ).ToList();
					// Caps the visible values at nine, passed to chunking three per line. Example:
					// 14 values shows 9, and the see-details line below reports the remaining 5.
					var visibleValuesCount = Math.Min( measurementAttributes.Count, 9 );
					var visibleValues = CreateChunkedAttributeLines( measurementAttributes.Take( visibleValuesCount ), 3, ", " );
					var measurementAttributeGroup = new TooltipGroup( "Attributes", measurementAttributeName, visibleValues ) { IsCollapsible = false };
					retVal.AddIfNotNull( measurementAttributeGroup );

					// Only when values were cut off does the details link move onto the
					// see-details line; showDetailsGroup then suppresses the separate details
					// group.
					if ( measurementAttributes.Count > visibleValuesCount )
					{
						showDetailsGroup = true;
						var seeDetailsValue = new LiteralTooltipValue( ResourceHelper.Format<AuditResources>( nameof( AuditResources.SeeDetailsLinkText ), measurementAttributes.Count - visibleValuesCount ) );
						var showDetailsLine = new TooltipLine( "SeeDetails", seeDetailsValue, detailsLinkValue ) { Separator = " ", IsCollapsible = false };
						retVal.Add( showDetailsLine );
					}
				}

				// Reached for a single measurement or for at most nine contract values, so the
				// details link stands in its own group.
				if ( !showDetailsGroup )
				{
					var detailsGroup = TooltipFactory.CreateGroup(
						new TooltipLine( "Details", detailsLinkValue ) { IsCollapsible = false } );
					retVal.Add( detailsGroup );
				}
			}
			else if ( measurements.IsSingle() )
			{
				// Outside supplier mode, attributes are shown only for exactly one measurement.
				// Several measurements leave just the count line.
				var measurement = measurements.Single();
				var group = AttributeTooltipFactory.CreateAttributeGroup( configuration, measurement.Attributes );
				// Lines and group are made non-collapsible so every attribute stays visible in the
				// tooltip.
				group.Children.ForEach( line => line.IsCollapsible = false );
				group.IsCollapsible = false;
				retVal.Add( group );
			}

			return retVal;
		}

		/// <summary>
		/// Each list produced by Split over valuesPerGroup becomes one non-collapsible "Chunk"
		/// line, with its values joined by innerGroupSeparator.
		/// </summary>
		private static IEnumerable<TooltipLine> CreateChunkedAttributeLines(IEnumerable<ITooltipValue> values, int valuesPerGroup, string innerGroupSeparator )
		{
			return values.Split( valuesPerGroup ).Select( valueList => new TooltipLine( "Chunk", valueList ) { IsCollapsible = false, Separator = innerGroupSeparator } );
		}

		public TooltipLine CreateAuditValueTitleLine(AuditValue value, AuditBundleData bundleData)
		{
			// Line breaks in the bundle name are flattened so the title stays on one line.
			// Example: "Bundle\r\nA" with function "F1" gives "Bundle A - F1".
			return new TooltipLine( "Title", new LiteralTooltipValue( $"{bundleData.Name.Replace( "\r\n", " " )} - {value.AuditFunction}" ) );
		}

		/// <summary>
		/// A null function array yields an empty collection. The information group is added even
		/// when none of its optional lines apply. The details link spans every given function and
		/// bundle.
		/// </summary>
		public TooltipCollection CreateAuditFunctionsTooltipCollection(AuditDataObject auditDataObject, AuditPatchWorkDetailsSettings detailsDataSettings, AuditFunction[] auditFunctions, AuditBundleData[] bundles, PathInformation part, string groupName)
		{
			var retVal = new List<ITooltipEntry>();
			if ( auditFunctions == null )
			{
				return new TooltipCollection( retVal );
			}

			var lines = new List<TooltipLine>();

			if ( auditDataObject.Configuration.SupplierMode && part != null )
			{
				// The part line appears only in supplier mode and only when a part is given.
				lines.Add( new TooltipLine( "Part", ResourceHelper.Get<AuditResources>( nameof( AuditResources.Part ) ), new LiteralTooltipValue( part.ToString() ) ) { IsCollapsible = false } );
			}

			// The function-group line appears only outside supplier mode, with a non-empty group
			// name.
			if ( !auditDataObject.Configuration.SupplierMode && !string.IsNullOrEmpty( groupName ) )
			{
				lines.Add( new TooltipLine( "FunctionGroup", ResourceHelper.Get<AuditResources>( nameof( AuditResources.FunctionGroup ) ), new LiteralTooltipValue( groupName ) ) { IsCollapsible = false } );
			}

			// The function name is shown only when exactly one function is hovered.
			if ( auditFunctions.IsSingle() )
			{
				lines.Add( new TooltipLine( "AuditFunction", ResourceHelper.Get<AuditResources>( nameof( AuditResources.AuditFunction ) ), new LiteralTooltipValue( auditFunctions.First().Name ) ) { IsCollapsible = false } );
			}

			var group = new TooltipGroup( "AuditFunctionInformation", lines ) { IsCollapsible = false };
			retVal.Add( group );

			if ( auditDataObject.Configuration.SupplierMode )
			{
				// Only function names travel with the link; the details view resolves them against
				// the bundles.
				var functionNames = auditFunctions.Select( func => func.Name ).ToArray();
				var detailsLinkValue = CreateDetailsLinkValue( detailsDataSettings, functionNames, bundles, part );
				var detailsGroup = TooltipFactory.CreateGroup(
					new TooltipLine( "Details", detailsLinkValue ) { IsCollapsible = false } );
				retVal.Add( detailsGroup );
			}

			return new TooltipCollection( retVal );
		}

		/// <summary>
		/// Packs names, bundles, part and settings into hyperlink data captured by the click
		/// callback. The part may be omitted, as CreatePartValuesTooltipCollection does to cover
		/// all parts.
		/// </summary>
		private ITooltipValue CreateDetailsLinkValue(AuditPatchWorkDetailsSettings detailsDataSettings, string[] functionNames, AuditBundleData[] bundles, PathInformation part = null)
		{
			var hyperlinkTooltipData = new AuditTooltipHyperlinkData( functionNames, bundles, part, detailsDataSettings );
			var hyperlink = new HyperlinkData( () =>
			{
				this.DisplayAuditPatchWorkDetailsView( hyperlinkTooltipData );
			}, ResourceHelper.Get<AuditResources>( nameof( AuditResources.DetailsLinkTooltipText ) ) );
			// The visible link text and its hover text both come from localized resources.
			return HyperlinkTooltipProvider.TryCreateHyperlinkTooltipValue( new LiteralTooltipValue( ResourceHelper.Get<AuditResources>( nameof( AuditResources.DetailsLinkText ) ) ), hyperlink );
		}

		/// <summary>
		/// Does nothing unless the hyperlink data carries AuditPatchWorkDetailsSettings as
		/// ExtendedData, as supplied when the link was created.
		/// </summary>
		private void DisplayAuditPatchWorkDetailsView(AuditTooltipHyperlinkData hyperlinkData)
		{
			if ( !( hyperlinkData?.ExtendedData is AuditPatchWorkDetailsSettings settings ) )
			{
				return;
			}

			// A fresh view model is built on every click, with function grouping always turned on.
			var vm = new AuditPatchWorkDetailsViewModel( this._InspectionPlanService, this._RawDataService );
			vm.Initialize( hyperlinkData.Functions, hyperlinkData.AuditBundles, groupFunctions: true, hyperlinkData.Part, settings );

			var view = new AuditPatchWorkDetailsWindow { DataContext = vm };
			// Without a current WPF Application the dialog is shown with no owner. Otherwise the
			// main window is the default owner.
			if ( Application.Current != null )
			{
				var owner = Application.Current.MainWindow;
				if ( !Application.Current.Windows.IsEmpty() )
				{
					// The window collection is copied into an array so LINQ can pick the last
					// window that holds keyboard focus. That window replaces the main window as
					// owner, so the dialog opens over the window in use.
					var windowList = new Window[Application.Current.Windows.Count];
					Application.Current.Windows.CopyTo( windowList, 0 );
					var keyboardFocusWindow = windowList.LastOrDefault( w => w.IsKeyboardFocusWithin );
					if ( keyboardFocusWindow != null )
					{
						owner = keyboardFocusWindow;
					}
				}

				view.Owner = owner;
			}

			// ShowDialog blocks until the details window is closed.
			view.ShowDialog();
		}

		/// <summary>
		/// Reads the current "properties.prpx" for the source, replaces the property of the same
		/// name, and writes the file back. The semaphore keeps concurrent edits from overwriting
		/// each other's read-modify-write.
		/// </summary>
		private static async System.Threading.Tasks.Task WriteProperty(IRawDataService rawDataService, AuditDataObject.AdditionalAuditProperties properties, Property property)
		{
			var rawData = properties.Source;
			var formplot = properties.Properties;
			// Captured before any change so a failed write can restore it.
			var oldProperties = formplot.Properties;
			try
			{
				await PropertySemaphore.WaitAsync();
				// The properties file is found by name, ignoring case, among the raw-data entries
				// of the source.
				var propertiesInformation =
					( await rawDataService.GetRawDataInfo( rawData ).ConfigureAwait( false ) )
					.FirstOrDefault( i => string.Equals( i.FileName, "properties.prpx", StringComparison.OrdinalIgnoreCase ) );
				if ( propertiesInformation != null )
				{
					var propertiesRawData = await rawDataService.GetRawData( propertiesInformation ).ConfigureAwait( false );
					formplot = Formplot.ReadFrom( new System.IO.MemoryStream( propertiesRawData.Data ) );
					// The same-named property is removed and the edited one appended. Example: {A,
					// B} with B edited gives {A, B'}. The cached container is updated too, so it
					// matches the stored file.
					var propertyList = formplot.Properties.Where( p => p.Name != property.Name ).ToList();
					propertyList.Add( property );
					formplot.Properties.Set( propertyList );
					properties.Properties.Properties.Set( propertyList );
				}
				else
				{
					// With no file yet, the cached formplot receives the edited property and
					// becomes the content written below.
					formplot.Properties.Set( property );
				}

				try
				{
					// Serialized in memory and written as a "properties.prpx" entry for the same
					// raw-data source.
					var stream = new System.IO.MemoryStream();
					formplot.WriteTo( stream );

					await rawDataService.WriteRawData( RawDataHelper.CreateRawDataEntry( "properties.prpx", rawData, stream.ToArray() ) ).ConfigureAwait( false );
				}
				catch
				{
					// On a failed write the captured collection is put back and the exception
					// rethrown, so the caller sees the failure.
					formplot.Properties.Set( oldProperties );
					throw;
				}
			}
			finally
			{
				// Released in finally so a failing write cannot block later edits.
				PropertySemaphore.Release();
			}
		}

		/// <summary>
		/// The editor's commit callback first writes the property, then invokes propertyChanged.
		/// Because of ConfigureAwait(false), that callback may run on a thread-pool thread.
		/// </summary>
		private PropertyEditorView CreatePropertyEditorView(AuditDataObject.AdditionalAuditProperties propertyList, Property property, Action propertyChanged = null)
		{
			return new PropertyEditorView
			{
				DataContext = new PropertyEditorViewModel( property, async p =>
				{
					await WriteProperty(this._RawDataService, propertyList, p).ConfigureAwait(false);
					propertyChanged?.Invoke();
				} )
			};
		}

		/// <summary>
		/// Builds a table of per-function audit values for one bundle. Grouping forces the custom
		/// sort order, and a non-empty groupName keeps only that group's functions.
		/// </summary>
		public TooltipCollection CreateAuditValuesTooltipCollection(Configuration configuration, AuditDataObject auditDataObject, AuditBundleData bundleData, string groupName, bool groupFunctions, AuditFunctionSortType sortMode, int decimalPlaces = 2 )
		{
			// The batch attribute of the bundle picks which nominal point counts apply to each
			// function.
			var batchNumber = bundleData.GetAttribute( BatchNumberAttributeKey );
			var auditFunctions = bundleData.BuildPhase.GetWeightedAuditFunctions(groupFunctions ? AuditFunctionSortType.Custom : sortMode, groupFunctions);
			if ( !string.IsNullOrEmpty( groupName ) )
			{
				auditFunctions = auditFunctions.Where( f => f.Group == groupName ).ToList();
			}

			var content = new List<ITooltipEntry>();

			// For a single-measurement bundle, the table is preceded by that measurement's
			// attributes.
			if ( bundleData.Bundle.MeasurementRange == AuditBundleMeasurementRange.SingleMeasurement )
			{
				content.Add( CreateMeasurementAttributesGroup( configuration, bundleData ) );
			}

			// Without grouping every function shares the key "", giving one group with no total
			// row. Groups are ordered by key, ignoring case.
			var sortedFunctionGroups = auditFunctions.GroupBy( f => groupFunctions ? f.Group : "" ).ToList();
			sortedFunctionGroups.Sort( ( g1, g2 ) => string.Compare( g1.Key, g2.Key, StringComparison.OrdinalIgnoreCase ) );
			// Localized suffix appended to each group total row's name.
			var total = ResourceHelper.Get<AuditResources>( "GroupTotal_Suffix" );
			var table = CreateAuditTable( "AuditFunction", auditDataObject, sortedFunctionGroups, functionGroup =>
			{
				var lines = new List<TooltipTableRow>();
				var oneSet = false;
				foreach ( var auditFunction in functionGroup )
				{
					var currentVal = bundleData.GetAuditValueFor( auditFunction.Name );
					var nomPoints = auditFunction.GetNominalMeasPointsFor( batchNumber );
					lines.Add( CreateAuditTableRow( auditFunction.Name, auditDataObject, auditFunction.Name, currentVal, nomPoints, decimalPlaces ) );
					oneSet = true;
				}

				// A total row follows only for a named group that produced at least one function
				// row. Its point count sums the nominal counts of the group's functions in the
				// build phase, skipping nulls and staying null if none has a value. Example: 10,
				// null, 5 gives 15.
				if ( !string.IsNullOrEmpty( functionGroup.Key ) && oneSet )
				{
					int? totalMpCount = null;
					bundleData.BuildPhase.GetAuditFunctionsByGroup( functionGroup.Key ).Select( func => func.GetNominalMeasPointsFor( batchNumber ) ).Where( nominalPoints => nominalPoints.HasValue).ForEach( nominalPoints => {
						totalMpCount = ( totalMpCount ?? 0 ) + nominalPoints;
					} );
					var aggregatedValue = bundleData.GetGroupedAuditValueFor( auditFunctions.Where( f => f.Group == functionGroup.Key ).ToArray(), functionGroup.Key );
					// The total row's point count is blanked when no aggregated value exists for
					// the group.
					lines.Add( CreateAuditTableRow( functionGroup.Key, auditDataObject, $"{functionGroup.Key} {total}", aggregatedValue, aggregatedValue == null ? (int?)null : totalMpCount, decimalPlaces ) );
				}

				return lines;
			} );

			content.Add( table );
			return new TooltipCollection( content );
		}

		/// <summary>
		/// Supplier-mode table with one row per part, ordered by the part's string form. Each row
		/// aggregates all weighted functions, with no nominal point count. A details link covering
		/// all parts is added at the end.
		/// </summary>
		public TooltipCollection CreatePartValuesTooltipCollection(Configuration configuration, AuditDataObject auditDataObject, AuditPatchWorkDetailsSettings settings, AuditBundleData bundleData, AuditFunctionSortType sortMode, int decimalPlaces = 2 )
		{
			var auditFunctions = bundleData.BuildPhase.GetWeightedAuditFunctions(sortMode, false);
			var parts = bundleData.Parts.OrderBy( p => p.ToString() ).ToArray();

			var content = new List<ITooltipEntry>();

			if ( bundleData.Bundle.MeasurementRange == AuditBundleMeasurementRange.SingleMeasurement )
			{
				content.Add( CreateMeasurementAttributesGroup( configuration, bundleData ) );
			}

			var table = CreateAuditTable( "Part", auditDataObject, parts, part =>
			{
				var currentVal = bundleData.GetGroupedAuditValueFor( auditFunctions, part );
				return new[] { CreateAuditTableRow( part.ToString(), auditDataObject, part.ToString(), currentVal, null, decimalPlaces ) };
			} );
			content.Add( table );

			var functionNames = auditFunctions.Select( f => f.Name ).ToArray();
			var detailsLinkValue = this.CreateDetailsLinkValue( settings, functionNames, new[] { bundleData } );
			var detailsGroup = TooltipFactory.CreateGroup(
				new TooltipLine( "Details", detailsLinkValue ) { IsCollapsible = false } );
			content.Add( detailsGroup );

			return new TooltipCollection( content );
		}

		public TooltipLine CreateAuditBundleTitleLine(AuditBundleData bundleData, string bundleName)
		{
			// A single-measurement title shows the date of the bundle's first value, so Values
			// must hold at least one entry.
			if ( bundleData.Bundle.MeasurementRange == AuditBundleMeasurementRange.SingleMeasurement )
			{
				return new TooltipLine( "Title", new LiteralTooltipValue( ResourceHelper.Format<AuditResources>( "AuditValuesForMeasurement", bundleData.Values[0].Time.ToShortDateString() ) ) );
			}

			var titleLines = new List<string>
							 {
								 ResourceHelper.Format<AuditResources>( "AuditValuesForBundle", bundleName.Replace( Environment.NewLine, " " ) ),
							 };

			if ( bundleData.Bundle.MeasurementRange == AuditBundleMeasurementRange.Custom )
			{
				// Custom ranges add a second title line with the start and end dates in short date
				// format.
				titleLines.Add( "(" + bundleData.Bundle.StartTime.ToShortDateString() + " - " + bundleData.Bundle.EndTime.ToShortDateString() + ")" );
			}

			return new TooltipLine( "Title", new LiteralTooltipValue( string.Join( Environment.NewLine, titleLines ) ) );
		}

		/// <summary>
		/// Columns are fixed, plus a relative outlier column for qualitative grading. An empty
		/// "Space" row comes first, then each item's rows in list order.
		/// </summary>
		private static TooltipTable CreateAuditTable<T>(string name, AuditDataObject auditDataObject, IReadOnlyCollection<T> list, Func<T, IReadOnlyCollection<TooltipTableRow>> createRowsFunc)
		{
			var table = new TooltipTable( TooltipFactory.CreateKey( typeof( AuditPatchWorkElement ), "AuditValuesTable" ) ) { IsCollapsible = false };
			table.AddColumn( new TooltipTableColumn( "Name", name ) );
			table.AddColumn( new TooltipTableColumn( "AuditValue", ResourceHelper.Get<AuditResources>( "AuditValue" ) ) );
			table.AddColumn( new TooltipTableColumn( "Outlier", ResourceHelper.Get<AuditResources>( "Outlier" ) ) );
			table.AddColumn( new TooltipTableColumn( "MpCount", ResourceHelper.Get<AuditResources>( "MpCount" ) ) );
			table.AddColumn( new TooltipTableColumn( "MeasuredMP", ResourceHelper.Get<AuditResources>( "MeasuredMP" ) ) );
			if ( auditDataObject.Configuration.AuditGradeType == AuditGradeType.Qualitative )
			{
				table.AddColumn( new TooltipTableColumn( "RelOutlierCount", ResourceHelper.Get<AuditResources>( "RelOutlierCountHeader" ) ) );
			}

			table.AddRow( new TooltipTableRow( "Space", "" ) );
			foreach ( var item in list )
			{
				createRowsFunc( item ).ForEach( row => table.AddRow( row ) );
			}

			return table;
		}

		private static TooltipTableRow CreateAuditTableRow(string rowKey, AuditDataObject auditDataObject, string name, AverageAuditValue value, int? nominalMeasPointsCount, int decimalPlaces)
		{
			// A null value leaves every value cell null, and the formatters decide what null shows
			// as.
			var row = new TooltipTableRow( rowKey, "" )
					  {
						  { "Name", new LiteralTooltipValue( name ) },
						  { "AuditValue", new NumericTooltipValue( value?.DisplayValue, decimalPlaces, valueFormatter: new AuditNumericTooltipValueFormatter() ) },
						  { "Outlier", new IntegerTooltipValue( value?.Outlier, valueFormatter: new AuditIntegerTooltipValueFormatter() ) },
						  { "MpCount", new IntegerTooltipValue( nominalMeasPointsCount, valueFormatter: new AuditIntegerTooltipValueFormatter() ) },
						  { "MeasuredMP", new IntegerTooltipValue( value?.ActualMeasPoints, valueFormatter: new AuditIntegerTooltipValueFormatter() ) },
					  };

			if ( auditDataObject.Configuration.AuditGradeType == AuditGradeType.Qualitative )
			{
				var outOfTolValues = new List<ITooltipValue>();
				outOfTolValues.Add( new NumericTooltipValue( value?.OutOfTolerance, decimalPlaces, valueFormatter: new AuditNumericTooltipValueFormatter() ) );
				// The percentage is added only when the out-of-tolerance count is positive, which
				// also avoids dividing by zero. Example: out of tolerance 4 with factor 1 gives
				// 25, shown as "4 (25%)" subject to the formatter.
				if ( value != null && value.OutOfTolerance > 0 )
				{
					outOfTolValues.Add( new LiteralTooltipValue( " (" ) );
					outOfTolValues.Add( new NumericTooltipValue( value.RelativeOutlierFactor * 100 / value.OutOfTolerance, decimalPlaces, "%", valueFormatter: new AuditNumericTooltipValueFormatter() ) );
					outOfTolValues.Add( new LiteralTooltipValue( ")" ) );
				}

				// The parts are joined into one literal so the whole text sits in a single cell.
				row.Add( "RelOutlierCount", new LiteralTooltipValue( string.Join( "", outOfTolValues.Select( v => v.Content ) ) ) );
			}

			return row;
		}

		private static TooltipGroup CreateMeasurementAttributesGroup(Configuration configuration, AuditBundleData bundleData)
		{
			// Takes the attribute list from the configuration and the values from the bundle.
			// Empty values become null, so they are treated the same as missing ones.
			var attributeGroup = AttributeTooltipFactory.CreateAttributeGroup( configuration, configuration.MeasurementAttributes, key => {
				var attribute = bundleData.GetAttribute( key );
				return string.IsNullOrEmpty( attribute ) ? null : attribute;
			} );
			attributeGroup.Children.ForEach( line => line.IsCollapsible = false );
			attributeGroup.IsCollapsible = false;
			return attributeGroup;
		}

		public TooltipCollection CreatePropertyTooltipCollection(AuditDataObject.AdditionalAuditProperties propertyList, Property property, Action propertyChanged = null )
		{
			var content = new List<ITooltipEntry>();
			var propertyEditorView = this.CreatePropertyEditorView( propertyList, property, propertyChanged );

			// The editor label is the property's description, or its name when the description is
			// empty.
			content.AddRange( AuditTooltipFactory.CreateControlEntries( "PropertyEdit", string.IsNullOrEmpty( property.Description ) ? property.Name : property.Description, propertyEditorView ) );

			return new TooltipCollection( content );
		}

		/// <summary>
		/// Handles a hovered cell's tag. Colours are copied from the element for the details
		/// window. An unrecognised tag yields null, meaning no tooltip. RaiseChangeEvent is passed
		/// on so the element hears about property writes.
		/// </summary>
		private ElementTooltip GetTooltip(object tag)
		{
			var settings = new AuditPatchWorkDetailsSettings
						   {
							   RedBackgroundColor = this.TooltipElement.RedBackgroundColor,
							   YellowBackgroundColor = this.TooltipElement.YellowBackgroundColor,
							   GreenBackgroundColor = this.TooltipElement.GreenBackgroundColor,
							   RedTextColor = this.TooltipElement.RedTextColor,
							   YellowTextColor = this.TooltipElement.YellowTextColor,
							   GreenTextColor = this.TooltipElement.GreenTextColor,
						   };

			switch ( tag )
			{
				case AuditBuildPhase[] buildPhases:
					// Outside supplier mode the creator gets the current functions and the
					// function-group flag; in supplier mode it gets the audit parts instead.
					var tooltipCreator = !this.TooltipElement.SupplierMode
						? new AuditBuildPhaseTooltipCreator( buildPhases, this.TooltipElement.GetAuditFunctionsFromCurrentData().ToArray(),
							this.TooltipElement.GroupingType == AuditFunctionGroupingType.FunctionGroup, this.TooltipElement.DecimalPlacesCount )
						: new AuditBuildPhaseTooltipCreator( buildPhases, this.TooltipElement.Data?.AuditParts, this.TooltipElement.DecimalPlacesCount );
					var collection = tooltipCreator.CreateTooltipCollection();
					var tooltipTitle = tooltipCreator.CreateTitle();
					return new ElementTooltip( collection, tooltipTitle, null, SizeToContent.WidthAndHeight );
				case AuditPatchWorkElement.BundleTooltipTag data:
					// Supplier mode shows per-part values; otherwise it shows per-function values,
					// grouped when function grouping is selected.
					var collection2 = this.TooltipElement.SupplierMode
						? this.CreatePartValuesTooltipCollection(this._InspectionPlanService.Configuration, this.TooltipElement.Data, settings, data.BundleData, this.TooltipElement.SortMode, this.TooltipElement.DecimalPlacesCount)
						: this.CreateAuditValuesTooltipCollection(this._InspectionPlanService.Configuration, this.TooltipElement.Data, data.BundleData, data.GroupName, this.TooltipElement.GroupingType == AuditFunctionGroupingType.FunctionGroup, this.TooltipElement.SortMode, this.TooltipElement.DecimalPlacesCount);
					var title2 = this.CreateAuditBundleTitleLine(data.BundleData, data.BundleData.Name);
					return new ElementTooltip( collection2, title2, null, SizeToContent.WidthAndHeight );
				case AuditPatchWorkElement.ValueTooltipTag data:
					var collection3 = this.CreateAuditValueTooltipCollection(this.TooltipElement.Data, settings, data.Value, data.BundleData, data.Functions, data.Part, this.TooltipElement.RaiseChangeEvent, this.TooltipElement.DecimalPlacesCount );
					var title3 = this.CreateAuditValueTitleLine( data.Value, data.BundleData );
					return new ElementTooltip( collection3, title3, null, SizeToContent.WidthAndHeight );
				case AuditPatchWorkElement.FunctionsTooltipTag data:
					return new ElementTooltip( this.CreateAuditFunctionsTooltipCollection( this.TooltipElement.Data, settings, data.AuditFunctions, data.Bundles, data.Part, data.GroupName ), sizeToContent: SizeToContent.WidthAndHeight );
				case AuditPatchWorkElement.PropertyTooltipTag data:
					return new ElementTooltip( this.CreatePropertyTooltipCollection( data.PropertyList, data.Property, this.TooltipElement.RaiseChangeEvent), sizeToContent: SizeToContent.WidthAndHeight );
			}

			return null;
		}

		/// <summary>
		/// Typed overload used by the build-phase shape; it builds the same tooltip as the
		/// build-phase case above.
		/// </summary>
		private ElementTooltip GetTooltip(AuditBuildPhase[] buildPhases)
		{
			var tooltipCreator = !this.TooltipElement.SupplierMode
				? new AuditBuildPhaseTooltipCreator( buildPhases, this.TooltipElement.GetAuditFunctionsFromCurrentData().ToArray(),
					this.TooltipElement.GroupingType == AuditFunctionGroupingType.FunctionGroup, this.TooltipElement.DecimalPlacesCount )
				: new AuditBuildPhaseTooltipCreator( buildPhases, this.TooltipElement.Data?.AuditParts, this.TooltipElement.DecimalPlacesCount );
			var collection = tooltipCreator.CreateTooltipCollection();
			var tooltipTitle = tooltipCreator.CreateTitle();
			return new ElementTooltip( collection, tooltipTitle, null, SizeToContent.WidthAndHeight );
		}

		/// <inheritdoc />
		public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All )
		{
			// Shapes are produced only when the element has data and every shape type is
			// requested. The warning shape needs non-empty warning text. Table shapes need table
			// data with more columns than the element's ColumnCount.
			if ( this.TooltipElement.Data == null || toolTipShapesFilterType != ToolTipShapesFilterType.All )
			{
				return Enumerable.Empty<TooltipShape>();
			}

			var tooltipShapes = new List<TooltipShape>();
			if ( !string.IsNullOrEmpty( this.TooltipElement.Warning.Item1 ) )
			{
				tooltipShapes.Add( AuditTooltipFactory.CreateWarningShape( this.TooltipElement.Warning.Item2, this.TooltipElement.Warning.Item1, this.TooltipElement.GlobalRenderTransform ) );
			}

			if ( this.TooltipElement.TableData == null || this.TooltipElement.TableData.ColumnCount <= this.TooltipElement.ColumnCount )
			{
				return tooltipShapes;
			}

			// One rectangle per tagged cell, each bound through the global render transform and
			// routed to the object-tag overload of GetTooltip.
			var tableRowShapes = this.TooltipElement.TableData.Where( item => item.Tag != null ).Select( item => new TooltipRectangleShape<object>( this.TooltipElement.TableData.GetCellBounds( item ), this.TooltipElement.GlobalRenderTransform.Value, item.Tag, this.GetTooltip ) );
			tooltipShapes.AddRange( tableRowShapes );


			// The build-phase shape comes last. In supplier mode it covers only the cell in the
			// first column at row 0; otherwise it covers all of column 0.
			tooltipShapes.Add( this.TooltipElement.SupplierMode
							   ? new TooltipRectangleShape<AuditBuildPhase[]>( this.TooltipElement.TableData.GetCellBounds( this.TooltipElement.TableData[this.TooltipElement.TableData.Columns.First(), 0] ), this.TooltipElement.GlobalRenderTransform.Value, this.TooltipElement.CurrentBuildPhases, this.GetTooltip )
							   : new TooltipRectangleShape<AuditBuildPhase[]>( this.TooltipElement.TableData.GetColumnBounds( 0 ), this.TooltipElement.GlobalRenderTransform.Value, this.TooltipElement.CurrentBuildPhases, this.GetTooltip ) );
			return tooltipShapes;
		}

		#endregion
	}
}
