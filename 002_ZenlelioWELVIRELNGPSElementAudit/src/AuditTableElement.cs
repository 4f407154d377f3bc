/*
 * Renders an audit table for measured parts as a report element and spreads its audits over report
 * pages. Prepare loads an AuditDataObject through the injected services, then GeneratePages keeps
 * the first audit that has a build phase on the element's own page and adds a clone on a generated
 * page for each further one. Every render rebuilds a MiniTable from the current build phase's
 * weighted functions: one row per function, optional function-group total rows, and a closing
 * total row whose grade cells can be colored by status. Clones share the original's Data and send
 * data updates back to the original through a handler, so only the original reloads audit data.
 * The other members expose editor properties, XML serialization and the property grid layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.Table;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Element to display the audit table for a measured part
	/// </summary>
	[ToolboxVisible( true )]
	[LicenseAttribute( Zenlelio.WELVIREL.Globals.Features.LicensingOption.WELVIREL_PiWeb_EvlelixAuditnoten )]
	[Icon( typeof( AuditTableElement ) )]
	[I18NTooltip( "Tooltip", typeof( AuditTableElement ) )]
	[I18NCategory( "Audit", typeof( KnownElementCategories ) )]
	[I18NDescription( "Description", typeof( AuditTableElement ) )]
	[TooltipHandler( typeof( AuditTableElementTooltipProvider ) )]
	[DataBindingCondition( MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics, true )]
	public class AuditTableElement : Element
	{
		/// <summary>
		/// Each key names a MiniTable column and is also the resource key for that column's header
		/// caption in AddHeaderRowAndColumns. The placeholder column is the one exception and gets
		/// no caption.
		/// </summary>
		private const string FunctionColumnKey = "Function";
		private const string WeightColumnKey = "Weight";
		private const string MpCountColumnKey = "MpCount";
		private const string MeasuredPointsCountColumnKey = "MeasuredPointsCount";
		private const string OotCountColumnKey = "OOTCount";
		private const string OutlierCountColumnKey = "OutlierCount";
		private const string RelOutlierCountColumnKey = "RelOutlierCount";
		private const string PctRelOutlierCountColumnKey = "PctRelOutlierCount";
		private const string PctTotalQzColumnKey = "PctTotalQZ";
		private const string AuditValueColumnKey = "AuditValue";
		private const string PlaceholderColumnKey = "Placeholder";

		/// <summary>
		/// Shared styles. BoldDivider sits under the header row, after the function column, around
		/// each group total row and above the total row. RedCellStyle marks an MP count whose
		/// actual value differs from its nominal value.
		/// </summary>
		private static readonly MiniTableDivider BoldDivider = new MiniTableDivider( Colors.Black, DashStyles.Solid, 0.3 );
		private static readonly MiniTableStyle CenteredStyle = new MiniTableStyle( horizontalAlignment: ContentAlignment.MiddleCenter );
		private static readonly MiniTableStyle RedCellStyle = new MiniTableStyle( textColor: Colors.Red, horizontalAlignment: ContentAlignment.MiddleCenter );

		/// <summary>
		/// These five services are used only when AuditHelper.GetAuditDataObject loads Data, in
		/// Prepare and in DoUpdateData.
		/// </summary>
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly IRawDataService _RawDataService;
		private readonly IMeasurementService _MeasurementService;
		private readonly ISettingsService _SettingsService;
		/// <summary>
		/// Passed to InMemorySnapshot.Clone when GeneratePage copies this element onto a generated
		/// page.
		/// </summary>
		private readonly IElementResolver _ElementResolver;
		/// <summary>
		/// Holds the table font and padding itself, so the Font and Padding properties read and
		/// write it directly. UpdateMiniTable replaces its TableData on every render.
		/// </summary>
		private readonly MiniTable _Table;
		private bool _ShowWarning = true;
		private int _DecimalPlacesCount = 1;
		private int _FinalGradeDecimalPlacesCount = 1;
		/// <summary>
		/// Handed to GetWeightedAuditFunctions to order the function rows.
		/// </summary>
		private AuditFunctionSortType _SortMode;
		private bool _ShowGroupItems = true;
		private int _PercentDecimalPlacesCount;
		private Color _RedBackgroundColor = CommonColors.IconsRedColor;
		private Color _GreenBackgroundColor = CommonColors.IconsGreenColor;
		private Color _YellowBackgroundColor = CommonColors.IconsYellowColor;
		private Color _RedTextColor = Colors.White;
		private Color _GreenTextColor = Colors.Black;
		private Color _YellowTextColor = Colors.Black;
		private bool _ShowMpCountColumn;
		private bool _GroupFunctions;
		private bool _ShowWeightColumn;
		private bool _ShowPercentColumn;
		private bool _ColorTotalAuditGrade;
		private FontStyle _FontHeaderCaption;
		private FontStyle _FontTotalGroupAuditGrade;
		private FontStyle _FontTotalAuditGrade;
		/// <summary>
		/// Set by Prepare on the original element and cleared once DoUpdateData has reloaded Data.
		/// Clones reach it only through the handler that captures the original.
		/// </summary>
		private bool _NeedsDataUpdate;
		/// <summary>
		/// Set only on clones built in GeneratePage. It captures the original element, so a clone's
		/// DoUpdateData refreshes the original's data and then copies the original's Data into the
		/// clone.
		/// </summary>
		private Action<AuditTableElement> _DoUpdateDataHandler;

		/// <summary>
		/// Index of the current AuditValues in the AuditData
		/// </summary>
		[Browsable( false )]
		public int AuditDataIndex { get; private set; } = -1;

		/// <summary>
		/// Creates a new instance of <see cref="AuditTableElement"/>
		/// </summary>
		/// <param name="inspectionPlanService"></param>
		/// <param name="searchCriteriaManager"></param>
		/// <param name="rawDataService"></param>
		/// <param name="measurementService"></param>
		/// <param name="settingsService"></param>
		/// <param name="elementResolver"></param>
		public AuditTableElement( IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, IRawDataService rawDataService, IMeasurementService measurementService, ISettingsService settingsService, IElementResolver elementResolver )
		{
			// Every dependency is required, and a null argument throws before any table state is
			// created.
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService ) );
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException( nameof( searchCriteriaManager ) );
			_RawDataService = rawDataService ?? throw new ArgumentNullException( nameof( rawDataService ) );
			_MeasurementService = measurementService ?? throw new ArgumentNullException( nameof( measurementService ) );
			_SettingsService = settingsService ?? throw new ArgumentNullException( nameof( settingsService ) );
			_ElementResolver = elementResolver ?? throw new ArgumentNullException( nameof( elementResolver ) );
			// The table starts at the element's origin with a padding of 2 and 1 millimetres. Its
			// maximum size is later tied to Transform.Size.
			_Table = new MiniTable( this )
					 {
						 Location = new Point( 0, 0 ),
						 Visible = true,
						 Padding = new WELVIREL.Globals.UnitSize( 2, 1, WELVIREL.Globals.PageUnit.Mm )
					 };
			// Keeps the default brush and typeface and sets only the size, to 12.
			_Table.Font = new FontStyle( _Table.Font.Brush, _Table.Font.Typeface, 12 );
			// The header, group total and total fonts start equal to the table font, which Font
			// reads from _Table. After that, each of them can be changed on its own.
			_FontHeaderCaption = _FontTotalGroupAuditGrade = _FontTotalAuditGrade = Font;
		}

		/// <summary>
		/// Exposes the data of the last render. It is empty or stale until DoRender has run
		/// UpdateMiniTable.
		/// </summary>
		internal MiniTableData TableData { get { return _Table.TableData; } }

		/// <summary>
		/// The warning text and the rectangle of the drawn warning icon. DoRender clears it at the
		/// start of each pass, so it only describes the latest render.
		/// </summary>
		internal (string, Rect) Warning { get; private set; }

		/// <summary>
		/// Returns the measurement data which needs to be requested from qdb
		/// when preparing
		/// </summary>
		[Browsable( false )]
		public override MeasurementDataType RequestedMeasurementDataOnPrepare { get { return MeasurementDataType.MeasurementValues; } }

		/// <summary>
		/// Returns the measurement data which needs to be requested from qdb
		/// while updating the data
		/// </summary>
		[Browsable( false )]
		public override MeasurementDataType RequestedMeasurementDataOnUpdate { get { return MeasurementDataType.MeasurementValues; } }

		/// <summary>
		/// Gets or sets the number of decimal places
		/// </summary>
		[I18NName( "Prop.DecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NDescription( "DecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public int DecimalPlacesCount { get { return _DecimalPlacesCount; } set { Set( ref _DecimalPlacesCount, value ); } }

		/// <summary>
		/// Gets or sets the number of decimal places for percentages
		/// </summary>
		[I18NName( "Prop.PercentDecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NDescription( "PercentDecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[NumericPropertyMetadata( MinValue = 0, MaxValue = 2 )]
		public int PercentDecimalPlacesCount
		{
			// Always within 0 to 2, because the setter clamps the value.
			get { return _PercentDecimalPlacesCount; }
			// Clamps before storing: 5 gives Min(2, 5) = 2 and then Max(0, 2) = 2, while -1 gives
			// Min(2, -1) = -1 and then Max(0, -1) = 0.
			set { Set( ref _PercentDecimalPlacesCount, Math.Max( 0, Math.Min( 2, value ) ) ); }
		}

		/// <summary>
		/// Gets or sets the number of decimal places for final grade
		/// </summary>
		[I18NName( "Prop.FinalGradeDecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NDescription( "FinalGradeDecimalPlacesCount", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[NumericPropertyMetadata( MinValue = 0, MaxValue = 2 )]
		public int FinalGradeDecimalPlacesCount
		{
			get { return _FinalGradeDecimalPlacesCount; }
			// Uses the same clamp to 0..2 as PercentDecimalPlacesCount. This count is applied only
			// to the grade cell of the final total row.
			set { Set( ref _FinalGradeDecimalPlacesCount, Math.Max( 0, Math.Min( 2, value ) ) ); }
		}

		/// <summary>
		/// Gets or sets the value to group the functions in the table
		/// </summary>
		[I18NName( "Prop.GroupFunctions", typeof( AuditTableElement ) )]
		[I18NDescription( "GroupFunctions", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true )]
		public bool GroupFunctions
		{
			get { return _GroupFunctions; }
			set
			{
				// The two column flags are not serialized themselves. They follow GroupFunctions,
				// so Deserialize sets GroupFunctions through this property to restore them.
				Set( ref _GroupFunctions, value );
				// Grouped tables hide the weight column and the percent-of-total column, which
				// AddHeaderRowAndColumns creates as invisible.
				_ShowWeightColumn = !_GroupFunctions;
				_ShowPercentColumn = !_GroupFunctions;
			}
		}

		/// <summary>
		/// Worked out from the current Data and Page on every read. It is not stored.
		/// </summary>
		internal bool SupplierMode { get { return AuditHelper.GetSupplierMode( Data, Page ); } }

		internal AuditFunctionGroupingType GroupingType
		{
			get
			{
				// Supplier mode overrides GroupFunctions. Part grouping then builds a single group
				// with no group total rows, just like None.
				if ( SupplierMode )
				{
					return AuditFunctionGroupingType.Part;
				}
				return GroupFunctions ? AuditFunctionGroupingType.FunctionGroup : AuditFunctionGroupingType.None;
			}
		}

		/// <summary>
		/// Gets or sets the value to show the MP count in the table
		/// </summary>
		[I18NName( "Prop.ShowMPCountColumn", typeof( AuditTableElement ) )]
		[I18NDescription( "ShowMPCountColumn", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool ShowMPCountColumn { get { return _ShowMpCountColumn; } set { Set( ref _ShowMpCountColumn, value ); } }

		/// <summary>
		/// Gets or sets the sort mode of the functions in the table
		/// </summary>
		[I18NName( "Prop.SortMode", typeof( AuditTableElement ) )]
		[I18NDescription( "SortMode", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[EnumPropertyMetadata( ResourceType = typeof( AuditFunctionSortType ) )]
		public AuditFunctionSortType SortMode
		{
			get { return _SortMode; }
			set { Set( ref _SortMode, value ); }
		}

		/// <summary>
		/// Gets or sets the value to show the group items in the table
		/// </summary>
		[I18NName( "Prop.ShowGroupItems", typeof( AuditTableElement ) )]
		[I18NDescription( "ShowGroupItems", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool ShowGroupItems { get { return _ShowGroupItems; } set { Set( ref _ShowGroupItems, value ); } }

		/// <summary>
		/// Gets or sets the table font
		/// </summary>
		[I18NName( "Prop.Font", typeof( AuditTableElement ) )]
		[I18NDescription( "Font", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public FontStyle Font
		{
			get { return _Table.Font; }
			set
			{
				// Raises OnChanged only when the font really changes, so assigning the same font
				// again does not trigger a redraw.
				if ( !Equals( _Table.Font, value ) )
				{
					_Table.Font = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the font for headers
		/// </summary>
		[I18NName( "Prop.FontHeaderCaption", typeof( AuditTableElement ) )]
		[I18NDescription( "FontHeaderCaption", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public FontStyle FontHeaderCaption
		{
			get { return _FontHeaderCaption; }
			set { Set( ref _FontHeaderCaption, value ); }
		}


		/// <summary>
		/// Gets or sets the font for total group grades
		/// </summary>
		[I18NName( "Prop.FontTotalGroupAuditGrade", typeof( AuditTableElement ) )]
		[I18NDescription( "FontTotalGroupAuditGrade", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public FontStyle FontTotalGroupAuditGrade
		{
			get { return _FontTotalGroupAuditGrade; }
			set { Set( ref _FontTotalGroupAuditGrade, value ); }
		}

		/// <summary>
		/// Gets or sets the font for total audit grades
		/// </summary>
		[I18NName( "Prop.FontTotalAuditGrade", typeof( AuditTableElement ) )]
		[I18NDescription( "FontTotalAuditGrade", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public FontStyle FontTotalAuditGrade
		{
			get { return _FontTotalAuditGrade; }
			set { Set( ref _FontTotalAuditGrade, value ); }
		}

		/// <summary>
		/// Gets or sets the table padding
		/// </summary>
		[I18NName( "Prop.Padding", typeof( AuditTableElement ) )]
		[I18NDescription( "Padding", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public WELVIREL.Globals.UnitSize Padding
		{
			get { return _Table.Padding; }
			set
			{
				// Returns early when the value is equal, so OnChanged fires only on a real change.
				if ( _Table.Padding == value )
				{
					return;
				}

				_Table.Padding = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets the value to show the warning
		/// </summary>
		[I18NName( "Prop.ShowWarning", typeof( AuditTableElement ) )]
		[I18NDescription( "ShowWarning", typeof( AuditTableElement ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool ShowWarning { get { return _ShowWarning; } set { Set( ref _ShowWarning, value ); } }

		/// <summary>
		/// Gets or sets the red background color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.RedBackgroundColor", typeof( AuditTableElement ) )]
		[I18NDescription( "RedBackgroundColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color RedBackgroundColor { get { return _RedBackgroundColor; } set { Set( ref _RedBackgroundColor, value ); } }

		/// <summary>
		/// Gets or sets the yellow background color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.YellowBackgroundColor", typeof( AuditTableElement ) )]
		[I18NDescription( "YellowBackgroundColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color YellowBackgroundColor { get { return _YellowBackgroundColor; } set { Set( ref _YellowBackgroundColor, value ); } }

		/// <summary>
		/// Gets or sets the green background color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.GreenBackgroundColor", typeof( AuditTableElement ) )]
		[I18NDescription( "GreenBackgroundColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color GreenBackgroundColor { get { return _GreenBackgroundColor; } set { Set( ref _GreenBackgroundColor, value ); } }

		/// <summary>
		/// Gets or sets the red text color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.RedTextColor", typeof( AuditTableElement ) )]
		[I18NDescription( "RedTextColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color RedTextColor { get { return _RedTextColor; } set { Set( ref _RedTextColor, value ); } }

		/// <summary>
		/// Gets or sets the yellow text color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.YellowTextColor", typeof( AuditTableElement ) )]
		[I18NDescription( "YellowTextColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color YellowTextColor { get { return _YellowTextColor; } set { Set( ref _YellowTextColor, value ); } }

		/// <summary>
		/// Gets or sets the green text color
		/// </summary>
		[Style( false )]
		[I18NName( "Prop.GreenTextColor", typeof( AuditTableElement ) )]
		[I18NDescription( "GreenTextColor", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public Color GreenTextColor { get { return _GreenTextColor; } set { Set( ref _GreenTextColor, value ); } }

		/// <summary>
		/// Gets or sets the value to color the total audit grade
		/// </summary>
		[I18NName( "Prop.ColorTotalAuditGrade", typeof( AuditTableElement ) )]
		[I18NDescription( "ColorTotalAuditGrade", typeof( AuditTableElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool ColorTotalAuditGrade { get { return _ColorTotalAuditGrade; } set { Set( ref _ColorTotalAuditGrade, value ); } }

		private bool HasAuditValues
		{
			// True only when Data holds audits and AuditDataIndex points inside Data.Audits. The
			// index is -1 until GeneratePage picks an audit for this element.
			get { return Data != null && Data.Audits.Any() && AuditDataIndex > -1 && AuditDataIndex < Data.Audits.Count; }
		}

		/// <summary>
		/// Build phase which represents the current state of the
		/// inspection plan
		/// </summary>
		[Browsable( false )]
		public AuditBuildPhase CurrentBuildPhase { get; private set; }

		/// <summary>
		/// Gets or sets the audit data of the element
		/// </summary>
		[Browsable( false )]
		internal AuditDataObject Data { get; set; }

		/// <summary>
		/// Gets the current measurement time
		/// </summary>
		[Browsable( false )]
		public DateTime? CurrentMeasurementTime
		{
			get
			{
				// Stays null when no audit is selected, for example before Prepare or when no
				// audit time matched a build phase.
				DateTime? result = null;
				if ( HasAuditValues )
				{
					result = Data.Audits[AuditDataIndex].Time;
				}

				return result;
			}
		}

		/// <summary>
		/// The relative outlier columns are shown only when the configuration grades qualitatively.
		/// Without Data or a configuration they stay hidden.
		/// </summary>
		private bool ShowRelOutlierFactors { get { return Data?.Configuration != null && Data.Configuration.AuditGradeType == AuditGradeType.Qualitative; } }

		/// <summary>
		/// Determines whether the element needs a border in the editor
		/// </summary>
		public override bool NeedBorder { get { return base.NeedBorder && !HasAuditValues; } }

		#region rendering

		/// <summary>
		/// Renders the component
		/// </summary>
		/// <param name="dc"></param>
		/// <param name="renderOptions"></param>
		protected override void DoRender( DrawingContext dc, ReportRenderOptions renderOptions )
		{
			// Base rendering runs first, and the table is drawn on top of it.
			base.DoRender( dc, renderOptions );

			// Cleared before every render, so a warning from an earlier pass does not survive when
			// the data no longer has one.
			Warning = ( "", Rect.Empty );
			// Rebuilds the table contents from the current build phase and audit before drawing,
			// so property changes show up on the next render.
			UpdateMiniTable();

			// The outer border is set again on each render, 0.3 thick and black.
			_Table.Border = new PenStyle( Colors.Black, 0.3 );
			_Table.Render( dc );

			// The warning icon is skipped when ShowWarning is off or no data is loaded. The table
			// has already been drawn at this point.
			if ( !ShowWarning || Data == null )
			{
				return;
			}

			// A null or empty warnings string means there is nothing to flag, and Warning keeps
			// the cleared value.
			var warnings = Data.GetWarnings();
			if ( string.IsNullOrEmpty( warnings ) )
			{
				return;
			}

			var image = new BitmapImage( new Uri( "pack://application:,,,/Report.Elements;component/Resources/64px/warning.png" ) );
			// Negative x puts the 5 by 5 icon just left of the element's origin, outside the table
			// area.
			var rect = new Rect( -6, 0, 5, 5 );
			dc.DrawImage( image, rect );

			// Stores the text together with the icon's rectangle, so both describe the icon that
			// was just drawn.
			Warning = ( warnings, rect );
		}

		#endregion

		#region MiniTable Stuff

		/// <summary>
		/// Assigns audits to pages: the first audit with a build phase stays on this element, and
		/// each further one gets a clone on a new generated page. Clones never run this method.
		/// </summary>
		private void GeneratePages()
		{
			// Clones on generated pages must not generate pages themselves, and without a page
			// there is no page generator.
			if ( Page == null || Page is GeneratedPage )
			{
				return;
			}


			// this is necessary for multi threaded page generation
			// since the following code changes the state of the GUI control.
			if ( SynchronizationContext != null && !SynchronizationContext.CheckAccess() )
			{
				// Re-runs the whole method on the synchronization context's thread and returns, so
				// page removal and generation always happen there.
				SynchronizationContext.Send( GeneratePages );
				return;
			}

			// Removes the pages generated earlier for this element and resets the selection, so a
			// repeated Prepare starts again from the element's own page.
			Page.Report.PageGenerator.RemovePages( this );
			CurrentBuildPhase = null;
			AuditDataIndex = -1;
			// Without Data no audit is selected, which leaves the table with only its header and
			// total label.
			if ( Data == null )
			{
				return;
			}

			// Counts every audit, including those without a build phase, so a page's
			// AuditDataIndex always equals that audit's position in Data.Audits.
			var index = 0;
			var firstPage = true;
			var referencePage = Page;

			// we have to generate a page for each measurement to display
			foreach ( var audit in Data.Audits )
			{
				// An audit whose time falls in no build phase gets no page. For example, with
				// audits 0, 1 and 2 where only 1 and 2 have a phase, this element shows audit 1
				// and one generated page shows audit 2.
				var phase = Data.Configuration.GetBuildPhase( audit.Time );
				if ( phase != null )
				{
					// Each new page is generated from the page returned by the previous call, so
					// the generated pages follow each other in audit order.
					referencePage = GeneratePage( referencePage, index, phase, firstPage );
					firstPage = false;
					// A null page, in design mode or when no page is available, stops generation
					// for the remaining audits.
					if ( referencePage == null )
					{
						return;
					}
				}

				index++;
			}
		}

		/// <summary>
		/// Returns the page that will show this audit. The first call reuses the element's own
		/// page, and later calls build a clone on a new generated page.
		/// </summary>
		private Page GeneratePage( Page referencePage, int dataIndex, AuditBuildPhase phase, bool firstPage )
		{
			// The first selected audit is shown by this element itself, so no page is created and
			// the element's own Page is returned.
			if ( firstPage )
			{
				AuditDataIndex = dataIndex;
				CurrentBuildPhase = phase;
				return Page;
			}


			// Design mode shows only the first audit. A missing reference page or page also ends
			// generation, because the caller stops on null.
			if ( DesignMode || referencePage == null || Page == null )
			{
				return null;
			}

			var page = Page;
			try
			{
				// BeginUpdate is always matched by the EndUpdate in the finally block, even when
				// generation throws.
				page.Report.PageGenerator.BeginUpdate();

				// this should generate new page and increment the page count
				return page.Report.PageGenerator.GeneratePage( this, referencePage, null,
				                                               generatedPage =>
				                                               {
					                                               // The clone gets the same position and size as this
					                                               // element and is pinned to one phase and one audit
					                                               // index. It shares this element's Data instead of
					                                               // loading its own.
					                                               var clone = InMemorySnapshot.Clone( this, _ElementResolver );
					                                               clone.Transform.Location = Transform.Location;
					                                               clone.Transform.Size = Transform.Size;
					                                               clone.CurrentBuildPhase = phase;
					                                               clone.AuditDataIndex = dataIndex;
					                                               clone.Data = Data;

					                                               // Runs from the clone's DoUpdateData. The captured
					                                               // original reloads its data if Prepare has flagged
					                                               // it, then pushes its current Data into the clone.
					                                               clone._DoUpdateDataHandler = child =>
					                                               {
						                                               if ( _NeedsDataUpdate )
						                                               {
							                                               DoUpdateData();
						                                               }

						                                               if ( child != null )
						                                               {
							                                               child.Data = Data;
						                                               }
					                                               };

					                                               // The clone is placed on the generated page, where
					                                               // Prepare and DoUpdateData take the generated-page
					                                               // branch.
					                                               generatedPage.Content.Children.Add( clone );
				                                               },
				                                               () =>
														       {
															       // Supplies the generated page with a single table
															       // binding source, made from this element's
															       // DataBinding, a search criteria selector for this
															       // element's Page, the update data type and
															       // DataSource.
															       return new[]
															       {
																       new TableDataBindingSource( DataBinding,
																                                   SearchCriteriaSelector.Create( Page ),
																                                   RequestedMeasurementDataOnUpdate, DataSource ) as IDataBindingSource
															       };
														       } );
			}
			finally
			{
				page.Report.PageGenerator.EndUpdate();
			}
		}

		/// <summary>
		/// Builds a fresh MiniTableData from scratch: header, optional function and group total
		/// rows, and the final total row. It then gives that data to the table.
		/// </summary>
		private void UpdateMiniTable()
		{
			var data = new MiniTableData();
			AddHeaderRowAndColumns( data );

			var totalAuditValue = default( AverageAuditValue );
			// Without a build phase only the header and the total row label are produced.
			if ( CurrentBuildPhase != null )
			{
				var functions = CurrentBuildPhase != null ? CurrentBuildPhase.GetWeightedAuditFunctions( SortMode, GroupingType == AuditFunctionGroupingType.FunctionGroup ) : new List<AuditFunction>();
				// Grouping by function group keys rows by each function's Group. With None or Part
				// every function shares the empty key, so there is only one group.
				var groups = functions.GroupBy( f => GroupingType == AuditFunctionGroupingType.FunctionGroup ? f.Group : "" ).ToList();
				// Groups are ordered by key, ignoring case and using ordinal comparison. Functions
				// keep the order GetWeightedAuditFunctions gave them inside each group.
				groups.Sort( ( g1, g2 ) => string.Compare( g1.Key, g2.Key, StringComparison.OrdinalIgnoreCase ) );

				// Without a selected audit the function rows still appear, but only the function
				// name is filled in.
				var audit = HasAuditValues ? Data.Audits[AuditDataIndex] : null;
				// The overall total is the average over all listed functions. Grouping by function
				// group replaces it with an average computed from the group keys.
				totalAuditValue = audit?.GetAverageAuditValue( functions );
				if ( GroupingType == AuditFunctionGroupingType.FunctionGroup && audit != null )
				{
					totalAuditValue = audit.GetAverageAuditValueForFunctionGroups( CurrentBuildPhase, groups.Select( g => g.Key ) );
				}

				// Status is computed against the current build phase. GetMiniTableItemForValue
				// later uses it to pick green, yellow or red styling.
				totalAuditValue?.UpdateStatus( CurrentBuildPhase, true );

				// GroupFunctions is always true when the grouping is FunctionGroup, so function
				// rows are hidden only when grouping by function group with ShowGroupItems off.
				var addGroupItems = GroupingType != AuditFunctionGroupingType.FunctionGroup || !GroupFunctions || ShowGroupItems;
				// Only FunctionGroup grouping adds a total row after each group. Part grouping,
				// used in supplier mode, gets none.
				var addGroupTotal = GroupingType == AuditFunctionGroupingType.FunctionGroup;

				foreach ( var group in groups )
				{
					if ( addGroupItems )
					{
						foreach ( var function in group )
						{
							AddGroupItemRow( data, audit, function, totalAuditValue );
						}
					}

					if ( addGroupTotal )
					{
						AddGroupTotalRow( data, audit, group.Key, totalAuditValue );
					}
				}
			}

			// The total row is always added, even with no phase or audit, so the table never ends
			// without its label row.
			AddTotalRow( data, totalAuditValue );

			// update the minitable with the data
			_Table.MaximumTableSize = Transform.Size;
			// The maximum size is updated first, so the new data is laid out within the element's
			// current size.
			_Table.TableData = data;
		}

		/// <summary>
		/// Creates the header row at index 0 and every column in display order. Columns whose flag
		/// is false are created but hidden, so the row builders can still write to them by key.
		/// </summary>
		private void AddHeaderRowAndColumns( MiniTableData data )
		{
			// Header captions use FontHeaderCaption, centered.
			var headerStyle = new MiniTableStyle( FontHeaderCaption, horizontalAlignment: ContentAlignment.MiddleCenter );

			data.CreateRow( null, BoldDivider );

			// The function column is followed by a bold divider that separates names from figures.
			var functionColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", FunctionColumnKey, afterDivider: BoldDivider );
			data[functionColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( FunctionColumnKey ), headerStyle );

			// Hidden when GroupFunctions is on, through _ShowWeightColumn.
			var weightColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", WeightColumnKey, _ShowWeightColumn );
			data[weightColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( WeightColumnKey ), headerStyle );

			var mpCountColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", MpCountColumnKey, ShowMPCountColumn );
			// Every space in the caption becomes a line break, so this header cell wraps onto
			// several lines.
			data[mpCountColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( MpCountColumnKey ).Replace( " ", "\r\n" ), headerStyle );

			var measPointsColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", MeasuredPointsCountColumnKey );
			data[measPointsColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( MeasuredPointsCountColumnKey ), headerStyle );

			var ootCountColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", OotCountColumnKey );
			data[ootCountColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( OotCountColumnKey ), headerStyle );

			var outlierCountColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", OutlierCountColumnKey );
			data[outlierCountColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( OutlierCountColumnKey ), headerStyle );

			// Both relative outlier columns are visible only in qualitative grading, as
			// ShowRelOutlierFactors decides.
			var relOutlierCountColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", RelOutlierCountColumnKey, ShowRelOutlierFactors );
			data[relOutlierCountColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( RelOutlierCountColumnKey ), headerStyle );

			var pctRelOutlierCountColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", PctRelOutlierCountColumnKey, ShowRelOutlierFactors );
			data[pctRelOutlierCountColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( PctRelOutlierCountColumnKey ), headerStyle );

			// The Fill column takes up the leftover width, so the percent and grade columns sit at
			// the right edge.
			data.CreateColumn( MiniTableColumnSizeBehavior.Fill, "", PlaceholderColumnKey );

			var pctTotalQzColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", PctTotalQzColumnKey, _ShowPercentColumn );
			data[pctTotalQzColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( PctTotalQzColumnKey ), headerStyle );

			// The grade column is last and has no divider after it. The table border closes the
			// row instead.
			var qzColumn = data.CreateColumn( MiniTableColumnSizeBehavior.CommonSize, "", AuditValueColumnKey, afterDivider: null );
			data[qzColumn, 0] = new MiniTableDataItem( ResourceHelper.Get<AuditResources>( AuditValueColumnKey ), headerStyle );
		}

		/// <summary>
		/// Adds one row for a single function. The name is always written, and the figure cells
		/// only when the audit has a value for that function.
		/// </summary>
		private void AddGroupItemRow( MiniTableData data, AuditValueCollection audit, AuditFunction function, AverageAuditValue totalAuditValue )
		{
			// The row is visible even when all its figures end up empty.
			var row = data.CreateRow( visible: true );

			data[FunctionColumnKey, row] = new MiniTableDataItem( function.Name );

			// The value is looked up by function name, so the name must match the audit data.
			var auditValue = audit?.GetAuditValueFor( function.Name );
			if ( auditValue == null )
			{
				return;
			}

			// The MP count cell is filled only when a nominal count exists. It turns red when the
			// actual count differs from the nominal count.
			if ( auditValue.NominalMeasPoints != null )
			{
				data[MpCountColumnKey, row] = new MiniTableDataItem( auditValue.NominalMeasPoints.Value.ToString( CultureInfo.CurrentUICulture ),
				                                                     auditValue.ActualMeasPoints != auditValue.NominalMeasPoints.GetValueOrDefault() || auditValue.NominalMeasPoints == null
					                                                     ? RedCellStyle
					                                                     : CenteredStyle );
			}

			// Weight is written even though its column is hidden while functions are grouped.
			data[WeightColumnKey, row] = new MiniTableDataItem( function.Weight.ToString( CultureInfo.CurrentUICulture ), CenteredStyle );
			data[MeasuredPointsCountColumnKey, row] = new MiniTableDataItem( auditValue.ActualMeasPoints.ToString( CultureInfo.CurrentUICulture ), CenteredStyle );
			data[OotCountColumnKey, row] = new MiniTableDataItem( auditValue.OutOfTolerance.ToString( CultureInfo.CurrentUICulture ), CenteredStyle );
			data[OutlierCountColumnKey, row] = new MiniTableDataItem( auditValue.Outlier.ToString( CultureInfo.CurrentUICulture ), CenteredStyle );
			// Shows "0" without formatting when nothing is out of tolerance. Otherwise the factor
			// is formatted with DecimalPlacesCount.
			data[RelOutlierCountColumnKey, row] = new MiniTableDataItem( auditValue.OutOfTolerance > 0 ? AuditValue.ConvertToString( auditValue.RelativeOutlierFactor, DecimalPlacesCount ) : "0", CenteredStyle );
			// The factor is divided by the out-of-tolerance count only when that count is
			// positive, which rules out a division by zero. A factor of 3 with 4 points out of
			// tolerance gives 300 / 4 = 75 %.
			data[PctRelOutlierCountColumnKey, row] = new MiniTableDataItem( auditValue.OutOfTolerance > 0 ? AuditValue.ConvertToString( ( auditValue.RelativeOutlierFactor * 100 ) / auditValue.OutOfTolerance, PercentDecimalPlacesCount ) + " %" : "0 %", CenteredStyle );
			if ( totalAuditValue != null )
			{
				// The function's weighted value as a share of the overall total's Sum, multiplied
				// by 100. Without a total the cell stays empty.
				var percentage = ( auditValue.Value * function.Weight / totalAuditValue.Sum ) * 100;
				data[PctTotalQzColumnKey, row] = new MiniTableDataItem( AuditValue.ConvertToString( percentage, PercentDecimalPlacesCount ) + " %", CenteredStyle );
			}

			// Function rows always color their grade by status, whatever ColorTotalAuditGrade
			// says.
			data[AuditValueColumnKey, row] = GetMiniTableItemForValue( auditValue, true, DecimalPlacesCount );
		}

		/// <summary>
		/// Adds the summary row for one function group, labeled with the group name followed by a
		/// localized suffix. It uses the merged value of the group's functions.
		/// </summary>
		private void AddGroupTotalRow( MiniTableData data, AuditValueCollection audit, string functionGroup, AverageAuditValue totalAuditValue )
		{
			// Bold dividers above and below set the group total apart from its function rows.
			var row = data.CreateRow( BoldDivider, BoldDivider );

			var sumLabel = $"{functionGroup} {ResourceHelper.Get<AuditResources>( "GroupTotal_Suffix" )}";
			data[FunctionColumnKey, row] = new MiniTableDataItem( sumLabel,
			                                                      new MiniTableStyle( FontTotalGroupAuditGrade, horizontalAlignment: ContentAlignment.MiddleLeft, backgroundColor: Colors.WhiteSmoke ) );

			// Without an audit, or without a merged value for this group, only the label is shown.
			var value = audit?.GetMergedAuditValueForFunctionGroup( CurrentBuildPhase, functionGroup );
			if ( value == null )
			{
				return;
			}

			var summaryStyle = new MiniTableStyle( FontTotalGroupAuditGrade, horizontalAlignment: ContentAlignment.MiddleCenter );
			// A missing nominal count shows as "-". Function rows leave that cell empty instead.
			data[MpCountColumnKey, row] = new MiniTableDataItem( value.NominalMeasPoints?.ToString( CultureInfo.CurrentUICulture ) ?? "-", summaryStyle );
			data[MeasuredPointsCountColumnKey, row] = new MiniTableDataItem( value.ActualMeasPoints.ToString( CultureInfo.CurrentUICulture ), summaryStyle );
			data[OotCountColumnKey, row] = new MiniTableDataItem( value.OutOfTolerance.ToString( CultureInfo.CurrentUICulture ), summaryStyle );
			data[OutlierCountColumnKey, row] = new MiniTableDataItem( value.Outlier.ToString( CultureInfo.CurrentUICulture ), summaryStyle );
			data[RelOutlierCountColumnKey, row] = new MiniTableDataItem( value.OutOfTolerance > 0 ? AuditValue.ConvertToString( value.RelativeOutlierFactor, DecimalPlacesCount ) : "0", summaryStyle );
			data[PctRelOutlierCountColumnKey, row] = new MiniTableDataItem( value.OutOfTolerance > 0
			                                                                   ? AuditValue.ConvertToString( value.RelativeOutlierFactor * 100 / value.OutOfTolerance, PercentDecimalPlacesCount ) + " %"
			                                                                   : "0 %", summaryStyle );
			if ( totalAuditValue != null )
			{
				// The merged group value is divided by the overall Sum without a weight factor.
				// Function rows multiply by their weight first.
				var percentage = ( value.Value / totalAuditValue.Sum ) * 100;
				data[PctTotalQzColumnKey, row] = new MiniTableDataItem( AuditValue.ConvertToString( percentage, PercentDecimalPlacesCount ) + " %", CenteredStyle );
			}

			// Group grades are colored only when ColorTotalAuditGrade is set, and they use the
			// group total font.
			data[AuditValueColumnKey, row] = GetMiniTableItemForValue( value, ColorTotalAuditGrade, DecimalPlacesCount, FontTotalGroupAuditGrade );
		}

		/// <summary>
		/// Adds the final row with the overall average. It is called on every rebuild, with a null
		/// total when no phase or audit is available.
		/// </summary>
		private void AddTotalRow( MiniTableData data, AverageAuditValue totalAuditValue )
		{
			var summaryStyle = new MiniTableStyle( FontTotalAuditGrade, horizontalAlignment: ContentAlignment.MiddleCenter );
			var sumStyle = new MiniTableStyle( FontTotalAuditGrade, horizontalAlignment: ContentAlignment.MiddleLeft, backgroundColor: Colors.LightGray );
			// A bold divider above this row closes off the rows before it.
			var row = data.CreateRow( BoldDivider, MiniTableDivider.Default );

			// Labeled with the audited part's name when Data provides one, otherwise with the
			// localized group total suffix.
			var sumLabel = Data?.AuditPartName ?? ResourceHelper.Get<AuditResources>( "GroupTotal_Suffix" );
			data[FunctionColumnKey, row] = new MiniTableDataItem( sumLabel, sumStyle );

			// A null total leaves only the label, which is the case before data exists or outside
			// any build phase.
			if ( totalAuditValue == null )
			{
				return;
			}

			// The MP count cell stays empty when the total has no nominal count.
			if ( totalAuditValue.NominalMeasPoints != null )
			{
				data[MpCountColumnKey, row] = new MiniTableDataItem( totalAuditValue.NominalMeasPoints.ToString(), summaryStyle );
			}

			data[MeasuredPointsCountColumnKey, row] = new MiniTableDataItem( totalAuditValue.ActualMeasPoints.ToString(), summaryStyle );
			data[OotCountColumnKey, row] = new MiniTableDataItem( totalAuditValue.OutOfTolerance.ToString(), summaryStyle );
			data[OutlierCountColumnKey, row] = new MiniTableDataItem( totalAuditValue.Outlier.ToString(), summaryStyle );
			data[RelOutlierCountColumnKey, row] = new MiniTableDataItem( AuditValue.ConvertToString( totalAuditValue.RelativeOutlierFactor, DecimalPlacesCount ), summaryStyle );
			data[PctRelOutlierCountColumnKey, row] = new MiniTableDataItem( totalAuditValue.OutOfTolerance > 0
			                                                                   ? AuditValue.ConvertToString( ( totalAuditValue.RelativeOutlierFactor * 100 ) / totalAuditValue.OutOfTolerance, PercentDecimalPlacesCount ) + " %"
			                                                                   : "0 %", summaryStyle );
			// The overall total is the reference for every percentage, so this cell always reads
			// 100 % in the percent format.
			data[PctTotalQzColumnKey, row] = new MiniTableDataItem( AuditValue.ConvertToString( 100, PercentDecimalPlacesCount ) + " %", summaryStyle );
			// Only this cell uses FinalGradeDecimalPlacesCount. Function and group rows use
			// DecimalPlacesCount.
			data[AuditValueColumnKey, row] = GetMiniTableItemForValue( totalAuditValue, ColorTotalAuditGrade, FinalGradeDecimalPlacesCount, FontTotalAuditGrade );
		}

		/// <summary>
		/// Formats the displayed value as a centered cell. When colored is true, it takes the
		/// background and text colors that match the value's status.
		/// </summary>
		private MiniTableDataItem GetMiniTableItemForValue( AuditValue value, bool colored, int decimalPlaces, FontStyle font = null )
		{
			// A null value gives a null item, which leaves the cell empty.
			if ( value == null )
			{
				return null;
			}

			// Uncolored cells and any status other than green, yellow or red keep this plain
			// centered style.
			var valueStyle = new MiniTableStyle( font, horizontalAlignment: ContentAlignment.MiddleCenter );
			if ( colored )
			{
				// Each status takes its own editable pair of background and text colors.
				switch ( value.Status )
				{
					case AuditValueStatus.Green:
						valueStyle = new MiniTableStyle( font, textColor: GreenTextColor, backgroundColor: GreenBackgroundColor, horizontalAlignment: ContentAlignment.MiddleCenter );
						break;
					case AuditValueStatus.Yellow:
						valueStyle = new MiniTableStyle( font, textColor: YellowTextColor, backgroundColor: YellowBackgroundColor, horizontalAlignment: ContentAlignment.MiddleCenter );
						break;
					case AuditValueStatus.Red:
						valueStyle = new MiniTableStyle( font, textColor: RedTextColor, backgroundColor: RedBackgroundColor, horizontalAlignment: ContentAlignment.MiddleCenter );
						break;
				}
			}

			// DisplayValue is shown, not Value. Value is what the percentage columns use.
			return new MiniTableDataItem( AuditValue.ConvertToString( value.DisplayValue, decimalPlaces ), valueStyle );
		}

		#endregion

		#region Element Implementation

		/// <summary>
		/// Prepared data
		/// </summary>
		public override void Prepare()
		{
			// Base preparation runs first, including for clones.
			base.Prepare();

			// No preparation for generated pages (clones)
			if ( Page is GeneratedPage )
			{
				// Clones get their Data, phase and index from GeneratePage and must not reload or
				// generate pages.
				return;
			}

			// Flags the original for one reload in DoUpdateData and clears the selection before
			// the new data and pages are built.
			_NeedsDataUpdate = true;
			CurrentBuildPhase = null;
			AuditDataIndex = -1;
			// Passes false as the last flag here, while DoUpdateData passes true.
			Data = AuditHelper.GetAuditDataObject( this, _InspectionPlanService, _SearchCriteriaManager, _RawDataService, _MeasurementService, _SettingsService, false );
			// Must follow the Data assignment, because page generation reads Data.Audits and the
			// build phases.
			GeneratePages();
		}

		/// <summary>
		/// Updates data
		/// </summary>
		protected override void DoUpdateData()
		{
			// Base update runs before either branch.
			base.DoUpdateData();
			if ( Page is GeneratedPage )
			{
				// Generated pages do not update anything; only handle update call from first page
				_DoUpdateDataHandler?.Invoke( this );
				// A clone never loads data itself. Its handler refreshes the original if needed
				// and copies the original's Data.
				return;
			}

			// Reloads once after each Prepare. Design mode reloads on every update.
			if ( DesignMode || _NeedsDataUpdate )
			{
				// Clears the flag after loading, so the handlers of later clones copy Data without
				// loading it again.
				Data = AuditHelper.GetAuditDataObject( this, _InspectionPlanService, _SearchCriteriaManager, _RawDataService, _MeasurementService, _SettingsService, true );
				_NeedsDataUpdate = false;
			}

			// In design mode no page generation picks a phase, so the first configured phase is
			// used so that the editor shows function rows.
			if ( DesignMode && CurrentBuildPhase == null && Data != null )
			{
				CurrentBuildPhase = Data.Configuration.FirstOrDefault();
			}
		}

		/// <summary>
		/// Called when the parent container is set on the element
		/// </summary>
		protected override void OnParentSet()
		{
			// Publishes the audit system variables to the report once the element belongs to a
			// page with a report.
			base.OnParentSet();

			if ( Page?.Report != null )
			{
				AuditSystemVars.PublishSystemVars( Page.Report );
			}
		}

		/// <summary>
		/// Handles changes if location or size has been changed
		/// </summary>
		/// <param name="propertyName"></param>
		protected override void OnChanged( [CallerMemberName] string propertyName = null )
		{
			// Base handling first, then the table size adjustment.
			base.OnChanged( propertyName );

			// nameof(System.Windows.Size) evaluates to "Size", so this compares against a change
			// of the Size property and then keeps the table within the new size.
			if ( propertyName == nameof( System.Windows.Size ) )
			{
				_Table.MaximumTableSize = Transform.Size;
			}
		}

		/// <summary>
		/// Gets the current measurement attribute value for the specific key
		/// </summary>
		/// <param name="key">the property hashcode of the element for which the attribute should be retrieved</param>
		/// <returns></returns>
		public string GetCurrentMeasurementAttribute( ushort key )
		{
			// Returns an empty string when no audit is selected or the index is out of range.
			// Otherwise it reads the attribute from the selected audit.
			return !HasAuditValues ? "" : Data.Audits[AuditDataIndex].GetAttribute( key );
		}

		#endregion

		#region Serialize / Deserialize

		/// <summary>
		/// Serializes the element.
		/// </summary>
		/// <param name="node"></param>
		public override void Serialize( IWritableNode node )
		{
			// Base data first. Each font is written into its own pushed node, and Deserialize
			// reads it back by that node's name.
			base.Serialize( node );

			node.PushNode( "Font" );
			Font.Serialize( node );
			node.PopNode();

			// Element names here must match the case labels in Deserialize.
			node.WriteEnumElement( "SortMode", SortMode );
			node.WriteBooleanElement( "ShowMPCountColumn", ShowMPCountColumn );
			node.WriteBooleanElement( "ShowWarning", ShowWarning );
			node.WriteBooleanElement( "GroupFunctions", GroupFunctions );
			node.WriteBooleanElement( "ShowGroupItems", ShowGroupItems );
			node.WriteSerializableElement( "Padding", Padding );
			node.WriteIntegerElement( "DecimalPlacesCount", DecimalPlacesCount );
			node.WriteIntegerElement( "PercentDecimalPlacesCount", PercentDecimalPlacesCount );
			node.WriteIntegerElement( "FinalGradeDecimalPlacesCount", FinalGradeDecimalPlacesCount );
			node.WriteColorElement( "RedBackgroundColor", RedBackgroundColor );
			node.WriteColorElement( "YellowBackgroundColor", YellowBackgroundColor );
			node.WriteColorElement( "GreenBackgroundColor", GreenBackgroundColor );
			node.WriteColorElement( "RedTextColor", RedTextColor );
			node.WriteColorElement( "YellowTextColor", YellowTextColor );
			node.WriteColorElement( "GreenTextColor", GreenTextColor );
			node.WriteBooleanElement( "ColorTotalAuditGrade", ColorTotalAuditGrade );

			node.PushNode( "FontHeaderCaption" );
			FontHeaderCaption.Serialize( node );
			node.PopNode();

			node.PushNode( "FontTotalAuditGrade" );
			FontTotalAuditGrade.Serialize( node );
			node.PopNode();

			node.PushNode( "FontTotalGroupAuditGrade" );
			FontTotalGroupAuditGrade.Serialize( node );
			node.PopNode();
		}

		/// <summary>
		/// Deserializes a xml node.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public override bool Deserialize( IReadableNode node )
		{
			// The base class gets the first chance at each node. This method then handles its own
			// element names and returns false for any other name.
			if ( base.Deserialize( node ) )
			{
				return true;
			}

			{
				switch ( node.Name )
				{
					case "SortMode":
						// Some settings are written straight to their fields, which skips the Set
						// call of their property setter.
						_SortMode = node.ReadEnumElement<AuditFunctionSortType>();
						return true;
					case "ShowMPCountColumn":
						_ShowMpCountColumn = node.ReadBooleanElement();
						return true;
					case "ShowWarning":
						_ShowWarning = node.ReadBooleanElement();
						return true;
					case "GroupFunctions":
						// Goes through the property so that the weight and percent column flags
						// follow the stored value.
						GroupFunctions = node.ReadBooleanElement();
						return true;
					case "ShowGroupItems":
						ShowGroupItems = node.ReadBooleanElement();
						return true;
					case "Font":
						// Font goes through its setter, which stores the font in _Table and raises
						// OnChanged if it differs.
						Font = FontStyle.Deserialize( node );
						return true;
					case "Padding":
						Padding = node.ReadSerializableElement<WELVIREL.Globals.UnitSize>();
						return true;
					case "DecimalPlacesCount":
						_DecimalPlacesCount = node.ReadIntegerElement();
						return true;
					case "FinalGradeDecimalPlacesCount":
						_FinalGradeDecimalPlacesCount = node.ReadIntegerElement();
						return true;
					case "PercentDecimalPlacesCount":
						_PercentDecimalPlacesCount = node.ReadIntegerElement();
						return true;
					case "GreenBackgroundColor":
						GreenBackgroundColor = node.ReadColorElement();
						return true;
					case "YellowBackgroundColor":
						YellowBackgroundColor = node.ReadColorElement();
						return true;
					case "RedBackgroundColor":
						RedBackgroundColor = node.ReadColorElement();
						return true;
					case "GreenTextColor":
						GreenTextColor = node.ReadColorElement();
						return true;
					case "YellowTextColor":
						YellowTextColor = node.ReadColorElement();
						return true;
					case "RedTextColor":
						RedTextColor = node.ReadColorElement();
						return true;
					case "ColorTotalAuditGrade":
						ColorTotalAuditGrade = node.ReadBooleanElement();
						return true;
					case "FontHeaderCaption":
						FontHeaderCaption = FontStyle.Deserialize( node );
						return true;
					case "FontTotalAuditGrade":
						FontTotalAuditGrade = FontStyle.Deserialize( node );
						return true;
					case "FontTotalGroupAuditGrade":
						FontTotalGroupAuditGrade = FontStyle.Deserialize( node );
						return true;
				}
			}

			// Unknown names are reported as not handled.
			return false;
		}

		/// <summary>
		/// Call when the deserialization is finished.
		/// </summary>
		/// <param name="version">The version of the element.</param>
		public override void EndDeserialization( Version version )
		{
			// Upgrades settings from older layouts after all nodes have been read.
			base.EndDeserialization( version );

			// Layouts older than 3.8 are switched to binding all characteristics and
			// sub-characteristics, which matches the class's data binding condition.
			if ( version < new Version( 3, 8 ) )
			{
				DataBinding.MultiType = MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics;
			}

			// Older grouped layouts move to the custom sort mode. This runs after Deserialize, so
			// GroupFunctions already holds the loaded value.
			if ( version < new Version( 6, 4 ) && GroupFunctions )
			{
				SortMode = AuditFunctionSortType.Custom;
			}
		}

		#endregion

		/// <summary>
		/// Hooks into the properties of the current object.
		/// </summary>
		/// <param name="propertyDescriptors">The property descriptors.</param>
		public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			// Orders the property grid: the General properties take positions 1 to 6, the font
			// group 20, and the Appearance groups and properties 30 to 34. Supplier mode and
			// ungrouped tables then lose the properties they cannot use.
			var index = 0;
			propertyDescriptors[nameof( SortMode )].EditorProperties.Position = ++index;
			propertyDescriptors[nameof( GroupFunctions )].EditorProperties.Position = ++index;
			propertyDescriptors[nameof( ShowGroupItems )].EditorProperties.Position = ++index;
			propertyDescriptors[nameof( ShowMPCountColumn )].EditorProperties.Position = ++index;
			// Combines the three decimal place counts under one collapsed entry at position 5,
			// headed by DecimalPlacesCount.
			propertyDescriptors.Add( new PropertyDescriptor( "DecimalPlaces_Group" )
			                         {
										 Name = ResourceHelper.Get<AuditTableElement>( "Prop.DecimalPlacesCount" ),
										 Description = ResourceHelper.Get<AuditTableElement>( nameof( DecimalPlacesCount ) ),
										 Category = WellKnownCategories.General,
				                         EditorProperties = new CompositeEditorPropertyAttribute( nameof( DecimalPlacesCount ), nameof( FinalGradeDecimalPlacesCount ), nameof( PercentDecimalPlacesCount ) )
				                         {
					                         Position = ++index,
					                         GroupProperty = nameof( DecimalPlacesCount ),
					                         CollapseChildrenByDefault = true,
					                         SortChildren = false
				                         }
			                         } );
			// ShowWarning follows at position 6.
			propertyDescriptors[nameof( ShowWarning )].EditorProperties.Position = ++index;

			// Jumps to 19, so the font group takes position 20, and the four font properties
			// appear inside it in the order listed.
			index = 19;
			propertyDescriptors.Add( new PropertyDescriptor( "Font_Group" )
			                         {
										 Name = ResourceHelper.Get<AuditTableElement>( "Prop.Font" ),
										 Description = ResourceHelper.Get<AuditTableElement>( nameof( Font ) ),
										 Category = WellKnownCategories.Appearance,
				                         EditorProperties = new CompositeEditorPropertyAttribute( nameof( Font ), nameof( FontHeaderCaption ), nameof( FontTotalGroupAuditGrade ), nameof( FontTotalAuditGrade ) )
				                         {
					                         Position = ++index,
					                         GroupProperty = nameof( Font ),
					                         CollapseChildrenByDefault = true,
					                         SortChildren = false
				                         }
			                         } );

			// Jumps to 29, so the green, yellow and red color groups take positions 30, 31 and 32.
			index = 29;
			propertyDescriptors.Add( new PropertyDescriptor( "GreenRange_Group" )
			                         {
				                         Name = ResourceHelper.Get<AuditTableElement>( "Prop.GreenRange_Group" ),
				                         Description = ResourceHelper.Get<AuditTableElement>( nameof( GreenBackgroundColor ) ),
				                         Category = WellKnownCategories.Appearance,
				                         EditorProperties = new CompositeEditorPropertyAttribute( nameof( GreenBackgroundColor ), nameof( GreenTextColor ) )
				                         {
					                         Position = ++index,
					                         GroupProperty = nameof( GreenBackgroundColor ),
					                         CollapseChildrenByDefault = true,
					                         SortChildren = false
				                         }
			                         } );
			// Only this group sets an explicit entry type and presenter.
			propertyDescriptors.Add( new PropertyDescriptor( "YellowRange_Group" )
									 {
										 Name = ResourceHelper.Get<AuditTableElement>( "Prop.YellowRange_Group" ),
										 Description = ResourceHelper.Get<AuditTableElement>( nameof( YellowBackgroundColor ) ),
										 Category = WellKnownCategories.Appearance,
										 EditorProperties = new CompositeEditorPropertyAttribute( nameof( YellowBackgroundColor ), nameof( YellowTextColor ) )
										 {
											 EntryType = EditorPropertyEntryType.Group,
											 PresenterType = typeof( GroupPropertyViewModel ),
											 Position = ++index,
											 GroupProperty = nameof( YellowBackgroundColor ),
											 CollapseChildrenByDefault = true,
											 SortChildren = false
										 }
									 } );
			propertyDescriptors.Add( new PropertyDescriptor( "RedRange_Group" )
									 {
										 Name = ResourceHelper.Get<AuditTableElement>( "Prop.RedRange_Group" ),
										 Description = ResourceHelper.Get<AuditTableElement>( nameof( RedBackgroundColor ) ),
										 Category = WellKnownCategories.Appearance,
										 EditorProperties = new CompositeEditorPropertyAttribute( nameof( RedBackgroundColor ), nameof( RedTextColor ) )
										 {
											 Position = ++index,
											 GroupProperty = nameof( RedBackgroundColor ),
											 CollapseChildrenByDefault = true,
											 SortChildren = false
										 }
									 } );
			// ColorTotalAuditGrade takes 33 and Padding takes 34.
			propertyDescriptors[nameof( ColorTotalAuditGrade )].EditorProperties.Position = ++index;

			propertyDescriptors[nameof( Padding )].EditorProperties.Position = ++index;

			// The base adjustment runs after the positions are assigned and before the removals.
			base.AdjustProperties( propertyDescriptors );

			// Supplier mode is checked from the Page alone, with null passed for Data.
			var supplierMode = AuditHelper.GetSupplierMode( null, Page );
			if ( supplierMode )
			{
				// Supplier mode always groups by part, so GroupFunctions is hidden from the grid.
				propertyDescriptors.Remove( nameof( GroupFunctions ) );
			}

			// The group item toggle and the group total font matter only when function group
			// totals can appear, so they are removed otherwise.
			if ( supplierMode || !GroupFunctions )
			{
				propertyDescriptors.Remove( nameof( ShowGroupItems ) );
				propertyDescriptors.Remove( nameof( FontTotalGroupAuditGrade ) );
			}
		}
	}
}
