/*
 * Draws an audit trend chart: one bar per audit bundle showing its average grade, bundles grouped
 * into build phases with separators between them, a target-grade curve, a legend, an optional
 * value table below the plot and an optional warning icon. Prepare clears the loaded data and sets
 * a reload flag. DoUpdateData then loads an AuditDataObject through AuditHelper and turns each
 * phase's bundles into TrendColumns, each with an interpolated target grade and an average from
 * CalcBundleAverage. DoRender first rebuilds the table in UpdateMiniTable, which fixes the
 * coordinate origin and column bounds, and only then draws the plot, which relies on both.
 * Settings persist through Serialize, Deserialize and EndDeserialization, and AdjustProperties
 * arranges the property editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using ContentAlignment = System.Drawing.ContentAlignment;
using FontStyle = Zenlelio.WELVIREL.NGPS.Element.FontStyle;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Report element plotting audit results per bundle; it binds to all characteristics and
	/// sub-characteristics, and all drawing coordinates are in millimetres of the element's own
	/// size.
	/// </summary>
	[ToolboxVisible(true)]
	[License(Zenlelio.WELVIREL.Globals.Features.LicensingOption.WELVIREL_PiWeb_EvlelixAuditnoten)]
	[Icon(typeof(AuditTrendElement))]
	[I18NTooltip("Tooltip", typeof(AuditTrendElement))]
	[I18NCategory("Audit", typeof(KnownElementCategories))]
	[I18NDescription("Description", typeof(AuditTrendElement))]
	[TooltipHandler(typeof(AuditTrendElementTooltipProvider))]
	[DataBindingCondition(MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics, true)]
	public class AuditTrendElement : NGPS.Element.Element
	{
		#region constants

		/// <summary>
		/// Length in mm of axis tick marks, also used as the basic spacing unit for text offsets,
		/// legend swatches and arrow placement.
		/// </summary>
		private const double TickSize = 1;
		/// <summary>
		/// Spacing between y-axis ticks and the rounding step for auto range; with 0.5 and bounds
		/// 1..3 ticks appear at 1.0, 1.5, 2.0, 2.5 and 3.0.
		/// </summary>
		private const double ScaleUnitY = 0.5;

		/// <summary>
		/// Resource keys for the property editor categories of table and plot settings.
		/// </summary>
		private const string TableCategory = "Category.Table";
		private const string PlotCategory = "Category.Plot";

		#endregion

		#region member variables

		/// <summary>
		/// These five services are only passed on to AuditHelper.GetAuditDataObject when data is
		/// loaded; the constructor rejects null for each.
		/// </summary>
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly IRawDataService _RawDataService;
		private readonly IMeasurementService _MeasurementService;
		private readonly ISettingsService _SettingsService;
		/// <summary>
		/// Value table drawn under the plot; its TableData is rebuilt on every render, and its
		/// column bounds give the horizontal position of each plot column.
		/// </summary>
		private readonly MiniTable _Table;

		/// <summary>
		/// Top-left corner of the table inside the element, recomputed in UpdateMiniTable so the
		/// table sits at the bottom edge.
		/// </summary>
		private Point _TableLocation;

		/// <summary>
		/// Loaded audit data; null before the first load, after Prepare, or when no data object
		/// could be created, which hides warnings and the prior-bundle legend entry.
		/// </summary>
		private AuditDataObject _Data;

		/// <summary>
		/// Set by Prepare; outside design mode DoUpdateData reloads only while this is true,
		/// whereas design mode always reloads.
		/// </summary>
		private bool _NeedsDataUpdate;

		/// <summary>
		/// Number of decimals used in table and bar labels; the setter keeps it in 0..2.
		/// </summary>
		private int _DecimalPlacesCount = 1;
		private bool _ShowEmptyBuildPhases = false;

		private bool _ShowTargetValue = false;

		private bool _GroupFunctions = false;

		private bool _UsePreviousBundleAverage = false;

		/// <summary>
		/// Y-axis range; the lower bound is held at 0 or 1 by its setter, and the upper bound is
		/// replaced on every plot draw while AutoRangeYAxis is on.
		/// </summary>
		private Interval _YAxisBounds = new Interval(0, 11);

		// Appearance
		private double _SeparatorWidth = 6.0;
		/// <summary>
		/// When true, UpdateYAxisBounds computes the upper bound from the data, and the editor
		/// hides YAxisUpperBound.
		/// </summary>
		private bool _AutoRangeYAxis = true;

		// General
		private bool _ShowWarning = true;
		private bool _ShowAuditCount = true;
		private bool _ShowTargetValueCurve = true;
		private bool _ShowValueTable = true;
		private bool _ShowXAxisText = true;

		// Styles
		private PenStyle _AxisPen = new(Brushes.Black, 0.2);
		private PenStyle _BasePlanePen = new(Brushes.Gray, 0.1);
		private PenStyle _DesiredGradeLinePen = new(Brushes.Red, 0.4);
		private BrushStyle _AuditBuildPhaseBrush = new(Brushes.LightGray);
		private BrushStyle _AuditBuildPhaseDividerBrush = new(Brushes.LightYellow);
		private BrushStyle _ActualValueBrush = new(Brushes.Gray);
		private BrushStyle _PrevBundleAuditBrush = new(Brushes.Gainsboro);

		private FontStyle _AxisTextFont = new(Brushes.Black, new Typeface("Arial"), 6);
		private FontStyle _AuditBuildPhaseFont = new(Brushes.Black, new Typeface("Arial"), 14);
		private FontStyle _SmallTableFont = new(Brushes.Black, new Typeface("Arial"), 8);
		private FontStyle _LargeTableFont = new(Brushes.Black, new Typeface("Arial"), 12);
		private FontStyle _ActualValueBarFont = new(Brushes.Black, new Typeface("Arial"), 12);
		private FontStyle _DesiredGradeFont = new(Brushes.Black, new Typeface("Arial"), 10);
		private FontStyle _LegendFont = new(Brushes.Black, new Typeface("Arial"), 10);

		private Color _RedBackgroundColor = CommonColors.IconsRedColor;
		private Color _GreenBackgroundColor = CommonColors.IconsGreenColor;
		private Color _YellowBackgroundColor = CommonColors.IconsYellowColor;

		private Color _RedTextColor = Colors.White;
		private Color _GreenTextColor = Colors.Black;
		private Color _YellowTextColor = Colors.Black;

		/// <summary>
		/// Cell padding; half of its height and width are applied to the sides of each table cell
		/// in UpdateMiniTable.
		/// </summary>
		private UnitSize _TableCellPadding = new(1, 1, PageUnit.Mm);
		private bool _AutoWidthTitleColumn = true;
		/// <summary>
		/// Fixed title column width; with AutoWidthTitleColumn on it is overwritten on each render
		/// with the measured width.
		/// </summary>
		private UnitValue _TitleColumnWidth;

		/// <summary>
		/// ScaleDistanceDependent and TextHeightDependent recompute _AuditBuildPhaseArrowHeight on
		/// each draw; only Userdefined keeps the stored height.
		/// </summary>
		private HeightCalculationMode _AuditBuildPhaseArrowHeightMode = HeightCalculationMode.ScaleDistanceDependent;
		private UnitValue _AuditBuildPhaseArrowHeight = new(5, PageUnit.Mm);

		// Misc
		private AuditBundleMeasurementRange _BundleMeasurementRange;

		#endregion

		#region properties

		/// <summary>
		/// Plot columns in display order: the bundles of each phase, with one separator column
		/// between consecutive phases. Entry i corresponds to table column i + 1, because table
		/// column 0 is the title column.
		/// </summary>
		internal List<TrendColumnData> TrendColumns { get; set; } = new();

		/// <summary>
		/// Initializes a new instance of the <see cref="AuditTrendElement" /> class.
		/// </summary>
		public AuditTrendElement(IInspectionPlanService inspectionPlanService,
								ISearchCriteriaManager searchCriteriaManager,
								IRawDataService rawDataService,
								IMeasurementService measurementService,
								ISettingsService settingsService)
			: base(new UnitSize(60, 40, PageUnit.Mm), AllowedTransformation.All)
		{
			// Each service is required; passing null throws ArgumentNullException.
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

			// Default size is 60 x 40 mm; the table's location, data and size limit are set again
			// in UpdateMiniTable before it is measured.
			_Table = new MiniTable(this)
			{
				Location = new Point(),
				Visible = true,
				Padding = new UnitSize(1, 1, PageUnit.Mm),
			};
		}

		/// <summary>
		/// Warning text and icon rectangle from the last render; both are empty when no warning
		/// icon was drawn.
		/// </summary>
		internal (string, Rect) Warning { get; private set; }

		/// <summary>
		/// Table content produced by the most recent UpdateMiniTable call.
		/// </summary>
		internal MiniTableData TableData
		{
			get
			{
				return _Table.TableData;
			}
		}

		/// <summary>
		/// Position of the plot origin: X is the title column width and Y is the distance from the
		/// element top down to the x axis. Plot values above the axis therefore get negative Y in
		/// the translated drawing.
		/// </summary>
		internal Point CoordinateSystemOrigin { get; private set; }

		[Browsable(false)]
		public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.MeasurementValues;

		/// <summary>
		/// The base border is drawn only while no audit data is loaded.
		/// </summary>
		public override bool NeedBorder
		{
			get
			{
				return base.NeedBorder && _Data == null;
			}
		}

		#endregion

		#region properties (display)

		/// <summary>
		/// RefreshEditorOnChange is needed because AdjustProperties shows or hides
		/// UsePreviousBundleAverage and PrevBundleAuditBrush depending on this value.
		/// </summary>
		[I18NName("Prop.GroupFunctions", typeof(AuditTrendElement))]
		[I18NDescription(nameof(GroupFunctions), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool GroupFunctions
		{
			get
			{
				return _GroupFunctions;
			}
			set
			{
				base.Set(ref _GroupFunctions, value);
			}
		}

		/// <summary>
		/// Audits for suppliers are always grouped by part and this cannot be configured.
		/// </summary>
		private bool SupplierMode
		{
			get
			{
				// Decided by AuditHelper from the loaded data and the page; it also works while
				// _Data is null.
				return AuditHelper.GetSupplierMode(_Data, this.Page);
			}
		}

		/// <summary>
		/// Supplier mode always groups by part, regardless of GroupFunctions; otherwise
		/// GroupFunctions selects grouping by function group or no grouping.
		/// </summary>
		internal AuditFunctionGroupingType GroupingType
		{
			get
			{
				if (SupplierMode)
				{
					return AuditFunctionGroupingType.Part;
				}

				return GroupFunctions
						? AuditFunctionGroupingType.FunctionGroup
						: AuditFunctionGroupingType.None;
			}
		}

		/// <summary>
		/// Takes effect only outside supplier mode and only in the function-group branch of
		/// CalcBundleAverage, where it produces the extra prior-bundle band.
		/// </summary>
		[I18NName("Prop.UsePreviousBundleAverage", typeof(AuditTrendElement))]
		[I18NDescription(nameof(UsePreviousBundleAverage), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool UsePreviousBundleAverage
		{
			get
			{
				return _UsePreviousBundleAverage;
			}
			set
			{
				base.Set(ref _UsePreviousBundleAverage, value);
			}
		}

		/// <summary>
		/// When false, only phases with measurements get columns, except in design mode when that
		/// leaves none.
		/// </summary>
		[I18NName("Prop.ShowEmptyBuildPhases", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowEmptyBuildPhases), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowEmptyBuildPhases
		{
			get
			{
				return _ShowEmptyBuildPhases;
			}
			set
			{
				base.Set(ref _ShowEmptyBuildPhases, value);
			}
		}

		[I18NName("Prop.DecimalPlacesCount", typeof(AuditTrendElement))]
		[I18NDescription(nameof(DecimalPlacesCount), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty]
		public int DecimalPlacesCount
		{
			get
			{
				return _DecimalPlacesCount;
			}
			set
			{
				// Out-of-range input is clamped instead of rejected: 5 becomes 2 and -1 becomes 0.
				base.Set(ref _DecimalPlacesCount, Math.Max(0, Math.Min(2, value)));
			}
		}

		/// <summary>
		/// Controls only the visibility of the target-grade row; the row and its cells are still
		/// built.
		/// </summary>
		[I18NName("Prop.ShowTargetValue", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowTargetValue), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public bool ShowTargetValue
		{
			get
			{
				return _ShowTargetValue;
			}
			set
			{
				base.Set(ref _ShowTargetValue, value);
			}
		}

		[I18NName("Prop.ShowAuditCount", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowAuditCount), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public bool ShowAuditCount
		{
			get
			{
				return _ShowAuditCount;
			}
			set
			{
				base.Set(ref _ShowAuditCount, value);
			}
		}

		[I18NName("Prop.ShowWarning", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowWarning), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowWarning
		{
			get
			{
				return _ShowWarning;
			}
			set
			{
				base.Set(ref _ShowWarning, value);
			}
		}

		/// <summary>
		/// When false the table is not drawn and the plot extends to the bottom edge; the title
		/// column is then sized from the axis font so the y-axis labels keep their room.
		/// </summary>
		[I18NName("Prop.ShowValueTable", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowValueTable), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool ShowValueTable
		{
			get
			{
				return _ShowValueTable;
			}
			set
			{
				base.Set(ref _ShowValueTable, value);
			}
		}

		[I18NName("Prop.ShowTargetValueCurve", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowTargetValueCurve), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public bool ShowTargetValueCurve
		{
			get
			{
				return _ShowTargetValueCurve;
			}
			set
			{
				base.Set(ref _ShowTargetValueCurve, value);
			}
		}

		[I18NName("Prop.ShowXAxisText", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ShowXAxisText), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public bool ShowXAxisText
		{
			get
			{
				return _ShowXAxisText;
			}
			set
			{
				base.Set(ref _ShowXAxisText, value);
			}
		}

		/// <summary>
		/// Width in mm of the separator column inserted between build phases.
		/// </summary>
		[I18NName("Prop.SeparatorWidth", typeof(AuditTrendElement))]
		[I18NDescription(nameof(SeparatorWidth), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Format = "0.00 mm")]
		public double SeparatorWidth
		{
			get
			{
				return _SeparatorWidth;
			}
			set
			{
				base.Set(ref _SeparatorWidth, value);
			}
		}

		#endregion

		#region properties (appearance)

		[Style(false)]
		[I18NName("Prop.AxisPen", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AxisPen), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public PenStyle AxisPen
		{
			get
			{
				return _AxisPen;
			}
			set
			{
				base.Set(ref _AxisPen, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.AxisTextFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AxisTextFont), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle AxisTextFont
		{
			get
			{
				return _AxisTextFont;
			}
			set
			{
				base.Set(ref _AxisTextFont, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.BasePlanePen", typeof(AuditTrendElement))]
		[I18NDescription(nameof(BasePlanePen), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public PenStyle BasePlanePen
		{
			get
			{
				return _BasePlanePen;
			}
			set
			{
				base.Set(ref _BasePlanePen, value);
			}
		}

		/// <summary>
		/// Fill used for the average bars and for the first legend swatch.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.ActualValueBrush", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ActualValueBrush), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public BrushStyle ActualValueBrush
		{
			get
			{
				return _ActualValueBrush;
			}
			set
			{
				base.Set(ref _ActualValueBrush, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.ActualValueBarFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(ActualValueBarFont), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle ActualValueBarFont
		{
			get
			{
				return _ActualValueBarFont;
			}
			set
			{
				base.Set(ref _ActualValueBarFont, value);
			}
		}

		/// <summary>
		/// Fill for the band between a bundle's average and its average without the prior-bundle
		/// share, and for the matching legend swatch.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.PrevBundleAuditBrush", typeof(AuditTrendElement))]
		[I18NDescription(nameof(PrevBundleAuditBrush), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public BrushStyle PrevBundleAuditBrush
		{
			get
			{
				return _PrevBundleAuditBrush;
			}
			set
			{
				base.Set(ref _PrevBundleAuditBrush, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.AuditBuildPhaseBrush", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AuditBuildPhaseBrush), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public BrushStyle AuditBuildPhaseBrush
		{
			get
			{
				return _AuditBuildPhaseBrush;
			}
			set
			{
				base.Set(ref _AuditBuildPhaseBrush, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.AuditBuildPhaseFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AuditBuildPhaseFont), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle AuditBuildPhaseFont
		{
			get
			{
				return _AuditBuildPhaseFont;
			}
			set
			{
				base.Set(ref _AuditBuildPhaseFont, value);
			}
		}

		/// <summary>
		/// Fill of the separator columns, which span from the element top down to the x axis.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.AuditBuildPhaseDividerBrush", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AuditBuildPhaseDividerBrush), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
		[EditorProperty]
		public BrushStyle AuditBuildPhaseDividerBrush
		{
			get
			{
				return _AuditBuildPhaseDividerBrush;
			}
			set
			{
				base.Set(ref _AuditBuildPhaseDividerBrush, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.DesiredGradeLinePen", typeof(AuditTrendElement))]
		[I18NDescription(nameof(DesiredGradeLinePen), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public PenStyle DesiredGradeLinePen
		{
			get
			{
				return _DesiredGradeLinePen;
			}
			set
			{
				base.Set(ref _DesiredGradeLinePen, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.DesiredGradeFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(DesiredGradeFont), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle DesiredGradeFont
		{
			get
			{
				return _DesiredGradeFont;
			}
			set
			{
				base.Set(ref _DesiredGradeFont, value);
			}
		}

		[I18NName("Prop.TableCellPadding", typeof(AuditTrendElement))]
		[I18NDescription(nameof(TableCellPadding), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public UnitSize TableCellPadding
		{
			get
			{
				return _TableCellPadding;
			}
			set
			{
				base.Set(ref _TableCellPadding, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.SmallTableFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(SmallTableFont), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle SmallTableFont
		{
			get
			{
				return _SmallTableFont;
			}
			set
			{
				base.Set(ref _SmallTableFont, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.LargeTableFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(LargeTableFont), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle LargeTableFont
		{
			get
			{
				return _LargeTableFont;
			}
			set
			{
				base.Set(ref _LargeTableFont, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.LegendFont", typeof(AuditTrendElement))]
		[I18NDescription(nameof(LegendFont), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public FontStyle LegendFont
		{
			get
			{
				return _LegendFont;
			}
			set
			{
				base.Set(ref _LegendFont, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.RedBackgroundColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(RedBackgroundColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color RedBackgroundColor
		{
			get
			{
				return _RedBackgroundColor;
			}
			set
			{
				base.Set(ref _RedBackgroundColor, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.YellowBackgroundColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(YellowBackgroundColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color YellowBackgroundColor
		{
			get
			{
				return _YellowBackgroundColor;
			}
			set
			{
				base.Set(ref _YellowBackgroundColor, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.GreenBackgroundColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(GreenBackgroundColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color GreenBackgroundColor
		{
			get
			{
				return _GreenBackgroundColor;
			}
			set
			{
				base.Set(ref _GreenBackgroundColor, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.RedTextColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(RedTextColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color RedTextColor
		{
			get
			{
				return _RedTextColor;
			}
			set
			{
				base.Set(ref _RedTextColor, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.YellowTextColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(YellowTextColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color YellowTextColor
		{
			get
			{
				return _YellowTextColor;
			}
			set
			{
				base.Set(ref _YellowTextColor, value);
			}
		}

		[Style(false)]
		[I18NName("Prop.GreenTextColor", typeof(AuditTrendElement))]
		[I18NDescription(nameof(GreenTextColor), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public Color GreenTextColor
		{
			get
			{
				return _GreenTextColor;
			}
			set
			{
				base.Set(ref _GreenTextColor, value);
			}
		}

		/// <summary>
		/// RefreshEditorOnChange lets AdjustProperties hide or show YAxisUpperBound.
		/// </summary>
		[I18NName("Prop.AutoRangeYAxis", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AutoRangeYAxis), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool AutoRangeYAxis
		{
			get
			{
				return _AutoRangeYAxis;
			}
			set
			{
				base.Set(ref _AutoRangeYAxis, value);
			}
		}

		[I18NName("Prop.YAxisUpperBound", typeof(AuditTrendElement))]
		[I18NDescription(nameof(YAxisUpperBound), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public double YAxisUpperBound
		{
			get
			{
				return _YAxisBounds.UpperBound;
			}
			set
			{
				// Values not above the lower bound are ignored, as are equal values; with lower
				// bound 1, setting 0.5 keeps the old upper bound and raises no change.
				if (!value.IsEqualTo(YAxisUpperBound) && value > YAxisLowerBound)
				{
					_YAxisBounds = new Interval(_YAxisBounds.LowerBound, value);

					OnChanged(nameof(YAxisUpperBound));
				}
			}
		}

		[I18NName("Prop.YAxisLowerBound", typeof(AuditTrendElement))]
		[I18NDescription(nameof(YAxisLowerBound), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		public double YAxisLowerBound
		{
			get
			{
				return _YAxisBounds.LowerBound;
			}
			set
			{
				// 0 <= value <= 1
				value = Math.Min(1, Math.Max(0, value));
				// After clamping, rounding leaves only 0 or 1: 0.4 becomes 0, while 0.5 and 3 both
				// become 1.
				value = Math.Round(value, MidpointRounding.AwayFromZero);

				if (!value.IsEqualTo(YAxisLowerBound))
				{
					// Keeps the upper bound above the lower one: with bounds 0..1, setting the
					// lower bound to 1 moves the upper bound to 2.
					_YAxisBounds = new Interval(value, _YAxisBounds.UpperBound > value
															? _YAxisBounds.UpperBound
															: _YAxisBounds.UpperBound + 1);

					OnChanged(nameof(YAxisLowerBound));
				}
			}
		}

		[I18NName("Prop.AutoWidthTitleColumn", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AutoWidthTitleColumn), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool AutoWidthTitleColumn
		{
			get
			{
				return _AutoWidthTitleColumn;
			}
			set
			{
				base.Set(ref _AutoWidthTitleColumn, value);
			}
		}

		/// <summary>
		/// Used only when AutoWidthTitleColumn is off; the editor hides it otherwise.
		/// </summary>
		[I18NName("Prop.TitleColumnWidth", typeof(AuditTrendElement))]
		[I18NDescription(nameof(TitleColumnWidth), typeof(AuditTrendElement))]
		[I18NCategory(TableCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		[UnitValuePropertyMetadata(MinValue = 0)]
		public UnitValue TitleColumnWidth
		{
			get
			{
				return _TitleColumnWidth;
			}
			set
			{
				base.Set(ref _TitleColumnWidth, value);
			}
		}

		[I18NName("Prop.AuditBuildPhaseArrowHeightMode", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AuditBuildPhaseArrowHeightMode), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[EnumPropertyMetadata(ResourceType = typeof(HeightCalculationMode))]
		[PropertyMetadata(Default = HeightCalculationMode.ScaleDistanceDependent)]
		public HeightCalculationMode AuditBuildPhaseArrowHeightMode
		{
			get
			{
				return _AuditBuildPhaseArrowHeightMode;
			}
			set
			{
				base.Set(ref _AuditBuildPhaseArrowHeightMode, value);
			}
		}

		/// <summary>
		/// Editable only in Userdefined mode; the other modes overwrite it during drawing, and the
		/// overwritten value is serialized.
		/// </summary>
		[I18NName("Prop.AuditBuildPhaseArrowHeight", typeof(AuditTrendElement))]
		[I18NDescription(nameof(AuditBuildPhaseArrowHeight), typeof(AuditTrendElement))]
		[I18NCategory(PlotCategory, typeof(AuditTrendElement))]
		[EditorProperty]
		[UnitValuePropertyMetadata(Step = 0.1, MinValue = 0, UseSettingsPrecision = true)]
		public UnitValue AuditBuildPhaseArrowHeight
		{
			get
			{
				return _AuditBuildPhaseArrowHeight;
			}
			set
			{
				base.Set(ref _AuditBuildPhaseArrowHeight, value);
			}
		}

		#endregion

		#region properties (misc)

		/// <summary>
		/// Custom is treated as Month when bundles are built in DoUpdateData.
		/// </summary>
		[I18NName("Prop.BundleMeasurementRange", typeof(AuditTrendElement))]
		[I18NDescription(nameof(BundleMeasurementRange), typeof(AuditTrendElement))]
		[I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
		[EditorProperty]
		[EnumPropertyMetadata(ResourceType = typeof(AuditBundleMeasurementRange), Default = AuditBundleMeasurementRange.Custom)]
		public AuditBundleMeasurementRange BundleMeasurementRange
		{
			get
			{
				return _BundleMeasurementRange;
			}
			set
			{
				base.Set(ref _BundleMeasurementRange, value);
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Renders in a fixed order. UpdateMiniTable runs first because it sets
		/// CoordinateSystemOrigin, the table location and the column bounds that DrawPlot and
		/// DrawLegend read.
		/// </summary>
		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			base.DoRender(dc, renderOptions);

			UpdateMiniTable();

			// Cleared on every render so a warning from an earlier render does not persist once
			// the data has none.
			Warning = (string.Empty, Rect.Empty);

			if (ShowValueTable)
			{
				var group = new TransformGroup();
				group.Children.Add(new TranslateTransform(_TableLocation.X, _TableLocation.Y));

				dc.PushTransform(group);

				// The table border is reset on each render before the table is drawn under the
				// translation to its bottom position.
				_Table.BorderIgnoresDivider = true;
				_Table.Border = new PenStyle(Colors.Black, 0.1);
				_Table.Render(dc);

				dc.Pop();
			}

			// Draw Diagram
			DrawPlot(dc);
			DrawLegend(dc);

			// Warnings
			if (ShowWarning && _Data != null)
			{
				string warnings = _Data.GetWarnings();
				if (!string.IsNullOrEmpty(warnings))
				{
					// The icon is placed at x = -6, a 5 x 5 mm square just left of the element's
					// top-left corner, and its text and rectangle are kept in Warning.
					var warningIcon = new BitmapImage(new Uri(@"pack://application:,,,/Report.Elements;component/Resources/64px/warning.png"));
					var warningIconRect = new Rect(-6, 0, 5, 5);

					dc.DrawImage(warningIcon, warningIconRect);

					Warning = (warnings, warningIconRect);
				}
			}
		}

		/// <summary>
		/// Builds the value table from TrendColumns: a title column and then one column per bundle,
		/// with a fixed-width empty column for each separator. It measures the table, anchors it to
		/// the bottom edge and derives CoordinateSystemOrigin from its title column width and top
		/// edge.
		/// </summary>
		private void UpdateMiniTable()
		{
			var table = new MiniTableData();
			var divider = new MiniTableDivider(Colors.Black, DashStyles.Solid, 0.3);

			var paddingPart = TableCellPadding;
			// Title cells use half of the padding on each side; with the default 1 x 1 mm padding
			// every side gets 0.5 mm.
			var padding = new Padding(paddingPart.Height / 2, paddingPart.Width / 2, paddingPart.Width / 2, paddingPart.Height / 2);

			var titleHeaderStyle =
				new MiniTableStyle(SmallTableFont, padding: padding);

			var titleStyle =
				new MiniTableStyle(LargeTableFont, padding: padding);

			paddingPart = TableCellPadding;
			// Value cells keep the height-derived sides and set the width-derived sides to zero,
			// so narrow bundle columns lose no width to padding.
			padding = new Padding(paddingPart.Height / 2, UnitValue.Zero, UnitValue.Zero, paddingPart.Height / 2);

			var cellHeaderStyle =
				new MiniTableStyle(SmallTableFont, horizontalAlignment: ContentAlignment.MiddleCenter, padding: padding);

			var cellStyle =
				new MiniTableStyle(LargeTableFont, horizontalAlignment: ContentAlignment.MiddleCenter, padding: padding);

			// Hidden rows are still created so the cell assignments below can index them; only
			// their visibility changes.
			int bundleRow = table.CreateRow();
			int averageRow = table.CreateRow(divider, divider);
			int targetValueRow = table.CreateRow(visible: ShowTargetValue);
			int countRow = table.CreateRow(visible: ShowAuditCount);

			// Create Title Column
			var sizeBehavior = MiniTableColumnSizeBehavior.Fixed;
			// Fallback width when no table is shown: the width of "0.0" in the axis font plus 3
			// mm. This width becomes CoordinateSystemOrigin.X and leaves room for the
			// right-aligned tick labels left of the y axis.
			UnitValue? minWidthTitleColumn =
				new UnitValue(AxisTextFont.CreateFormattedText("0.0").Width + 3, PageUnit.Mm);

			if (ShowValueTable)
			{
				// With a visible table, auto width lets the column take its minimum content width,
				// while manual mode fixes it at TitleColumnWidth.
				sizeBehavior = AutoWidthTitleColumn
					? MiniTableColumnSizeBehavior.Min
					: MiniTableColumnSizeBehavior.Fixed;

				minWidthTitleColumn = AutoWidthTitleColumn
					? null
					: TitleColumnWidth;
			}

			var titleColumn =
				table.CreateColumn(sizeBehavior,
					"Caption",
					null,
					true,
					null,
					divider,
					false,
					minWidthTitleColumn);

			// Bundle labels
			table[titleColumn, bundleRow] =
				new(ResourceHelper.Get<AuditResources>(nameof(AuditResources.Bundle)), titleHeaderStyle);

			// Average
			table[titleColumn, averageRow] =
				new(ResourceHelper.Get<AuditResources>(nameof(AuditResources.Actual)), titleStyle);

			// Target Value
			table[titleColumn, targetValueRow] =
				new(ResourceHelper.Get<AuditResources>(nameof(AuditResources.TargetValue)), titleHeaderStyle);

			// Bundle Count
			table[titleColumn, countRow] =
				new(ResourceHelper.Get<AuditResources>(nameof(AuditResources.AuditsPerBundle)), titleHeaderStyle);

			// Create column for each bundle
			foreach (TrendColumnData columnData in TrendColumns)
			{
				// A separator becomes an empty column of SeparatorWidth mm, which keeps table
				// column indices aligned with TrendColumns.
				if (columnData.IsSeparator)
				{
					table.CreateColumn(MiniTableColumnSizeBehavior.Fixed, "", null, true, null, MiniTableDivider.Default, true, new UnitValue(SeparatorWidth, PageUnit.Mm));
					continue;
				}

				// Each bundle cell carries its TrendColumnData, so a cell can be traced back to
				// its bundle.
				var column = table.CreateColumn();

				// Bundle name
				table[column, bundleRow] = new(columnData.BundleData.Name, cellHeaderStyle, columnData);

				// Target value
				table[column, targetValueRow] = new(columnData.DesiredGrade.ToString("0." + new string('0', DecimalPlacesCount)), cellHeaderStyle, columnData);

				// Number of Audits
				table[column, countRow] = new(columnData.BundleData.NumberOfMeasurements.ToString("#"), cellHeaderStyle, columnData);

				// Average
				if (columnData.Average.HasValue)
				{
					// The cell colour follows the average: above the target it is red; at or below
					// the target it is yellow when the red share reaches the phase's threshold,
					// otherwise green. Example: target 2.0, average 1.8, red share 30 with
					// threshold 25 gives yellow.
					var averageStyle = cellStyle;
					if (columnData.Average.IsLessThanOrEqualTo(columnData.DesiredGrade))
					{
						// CountRedColoredValues returns a percentage in 0..100, which is compared
						// directly with YellowThresholdTrendElement.
						averageStyle = CountRedColoredValues(columnData.BundleData.Values, columnData.BuildPhase) >= columnData.BuildPhase.YellowThresholdTrendElement
							? new MiniTableStyle(averageStyle, null, null, YellowTextColor, YellowBackgroundColor, null, null)
							: new MiniTableStyle(averageStyle, null, null, GreenTextColor, GreenBackgroundColor, null, null);
					}
					else
					{
						averageStyle = new MiniTableStyle(averageStyle, null, null, RedTextColor, RedBackgroundColor, null, null);
					}

					table[column, averageRow] = new(columnData.Average.Value.ToString("0." + new string('0', DecimalPlacesCount)), averageStyle, columnData);
				}
			}

			// Set data and align table
			_Table.TableData = table;
			// The table may grow only up to the element size before it is measured.
			_Table.MaximumTableSize = Transform.Size;
			_Table.Location = new Point();

			var tableSize = _Table.GetSize();
			// The table is anchored to the bottom edge: a 40 mm element with a 12 mm table puts
			// the table top at 28 mm. With the table hidden the offset is the full height.
			double translationY = Transform.Size.Height.AsMm - (ShowValueTable ? tableSize.Height.AsMm : 0);

			// The x axis then sits above the table top by the axis text height plus 6 mm, which
			// leaves a band for the bundle names drawn below the axis.
			_TableLocation = new Point(0, translationY);

			// Calculate coordinate system origin
			CoordinateSystemOrigin = new Point(_Table.TableData.GetWidth(0).AsMm,
												translationY
												- AxisTextFont.CreateFormattedText("AxisText").Height
												- 6);

			// Set width of title column to ensure that each other element has the same width
			if (ShowValueTable && AutoWidthTitleColumn)
			{
				// The measured width is stored in the serialized property, so turning auto width
				// off later keeps the last measured value.
				TitleColumnWidth = _Table.TableData.GetWidth(0);
			}
		}

		/// <summary>
		/// Bounds are updated before any drawing because GetPlotYPos depends on them. The context
		/// is shifted so y = 0 is the x axis, and the axes are drawn last so they lie on top of the
		/// bars.
		/// </summary>
		private void DrawPlot(DrawingContext dc)
		{
			UpdateYAxisBounds();

			// Translate the yOrigin to the height of the plot data
			var transform = new TransformGroup();
			transform.Children.Add(new TranslateTransform(0, CoordinateSystemOrigin.Y));

			dc.PushTransform(transform);

			DrawYAxisTicks(dc);
			DrawPlotData(dc);
			DrawAxes(dc);

			dc.Pop();
		}

		/// <summary>
		/// Draws one tick, gridline and label per ScaleUnitY from the lower to the upper bound;
		/// bounds 1..4 give seven ticks.
		/// </summary>
		private void DrawYAxisTicks(DrawingContext dc)
		{
			// Translate the yOrigin to the width of the title column
			var transform = new TransformGroup();
			transform.Children.Add(new TranslateTransform(CoordinateSystemOrigin.X, 0));

			dc.PushTransform(transform);

			Pen basePlanePen = BasePlanePen.CreatePen();
			Pen scalingPen = AxisPen.CreatePen();

			for (var tickY = _YAxisBounds.LowerBound; tickY.IsLessThanOrEqualTo(_YAxisBounds.UpperBound); tickY += ScaleUnitY)
			{
				double posY = GetPlotYPos(tickY);

				// Skips a tick whose position GetPlotYPos returned as NaN.
				if (double.IsNaN(posY))
				{
					continue;
				}

				// Pixel Alignment
				if (!tickY.IsEqualTo(_YAxisBounds.LowerBound))
				{
					// Guideline sets shifted by half the pen thickness snap the thin lines to
					// device pixels so they render sharply.
					dc.PushGuidelineSet(new GuidelineSet(new double[0], new[] { posY - basePlanePen.Thickness / 2 }));
					dc.DrawLine(basePlanePen,
						new Point(0, posY),
						new Point(Transform.Size.Width.AsMm - CoordinateSystemOrigin.X, posY));
					dc.Pop();
				}

				dc.PushGuidelineSet(new GuidelineSet(new double[0], new[] { posY - scalingPen.Thickness / 2 }));
				dc.DrawLine(scalingPen, new Point(-TickSize, posY), new Point(0, posY));
				dc.Pop();

				var formattedText = AxisTextFont.CreateFormattedText(tickY.ToString("0.0"));
				formattedText.TextAlignment = System.Windows.TextAlignment.Right;

				dc.DrawText(formattedText, new Point(-2 * TickSize, posY - formattedText.Height * 0.5));
			}

			dc.Pop();
		}

		/// <summary>
		/// Walks TrendColumns once and draws, per column, a tick at its left edge, the phase arrow
		/// at each phase's last bundle, bundle names or separator fills, and the average bar. Along
		/// the way it collects the target-curve points and all labels, then draws bars, curve and
		/// labels in that order.
		/// </summary>
		private void DrawPlotData(DrawingContext dc)
		{
			//
			// These fields need to be rerolled, because
			// plot styles doesn't nessecary require the use of GUI styles.
			//
			var audBrush = AuditBuildPhaseBrush.CreateBrush();
			// These brushes and pens are built from the current style properties on each draw.
			var audPen = new Pen(audBrush, 0.1f);

			var audDividerBrush = AuditBuildPhaseDividerBrush.CreateBrush();
			var audDividerPen = new Pen(audDividerBrush, 0.1f);

			var scalingPen = AxisPen.CreatePen();

			var valueBrush = ActualValueBrush.CreateBrush();
			var valuePen = new Pen(valueBrush, 0.1f);

			var prevValueBrush = PrevBundleAuditBrush.CreateBrush();
			var desiredGradePen = DesiredGradeLinePen.CreatePen();

			// Holds the bounds of the current phase's first bundle, so the arrow drawn at its last
			// bundle spans the whole phase.
			Rect auditBuildPhaseRect = Rect.Empty;
			var lastDesiredValue = new Point();

			// Target-curve vertices across all phases. A phase with start 3, end 2 and three
			// bundles adds the points (first bundle centre, y(3)) and (last bundle centre, y(2))
			// plus the right edge at y(2); middle bundles add no points, so the line runs straight
			// between the centres.
			var polyline = new List<Point>();
			var virtualAverageTexts = new List<Tuple<FormattedText, Point>>();

			DrawingGroup drawingGroup = new();
			DrawingContext drawingContext = drawingGroup.Open();

			for (var i = 0; i < TrendColumns.Count; i++)
			{
				TrendColumnData trendColumn = TrendColumns[i];
				// Offset by one because table column 0 is the title column.
				Rect columnBounds = _Table.TableData.GetColumnBounds(i + 1);

				// Pixel Alignment
				dc.PushGuidelineSet(new GuidelineSet(new[] { columnBounds.Left - scalingPen.Thickness / 2 }, new double[0]));
				// Ticks are drawn at the left edge of every column, separators included.
				dc.DrawLine(scalingPen, new Point(columnBounds.Left, TickSize), new Point(columnBounds.Left, 0));
				dc.Pop();

				if (!trendColumn.IsSeparator)
				{
					if (trendColumn.IsFirstBundle)
					{
						auditBuildPhaseRect = columnBounds;
					}

					// A phase with a single bundle is both first and last, so its arrow spans just
					// that column.
					if (trendColumn.IsLastBundle)
					{
						// Draw arrows over the bundles
						DrawBuildPhaseArrow(dc, audBrush, audPen, auditBuildPhaseRect.Left, columnBounds.Right, trendColumn.BuildPhase.BuildPhaseName);
					}

					// Draw the bundle names
					if (ShowXAxisText)
					{
						// Bundle names are centred under their column, 2 mm below the x axis.
						var text = AxisTextFont.CreateFormattedText(trendColumn.BundleData.Name);
						text.TextAlignment = System.Windows.TextAlignment.Center;
						dc.DrawText(text, new Point(columnBounds.Left + columnBounds.Width * 0.5, 2 * TickSize));
					}
				}
				else
				{
					// Draw separator
					Point topLeft = new(columnBounds.Left, -CoordinateSystemOrigin.Y);
					Point bottomRight = new(columnBounds.Right, 0);
					// The separator fill runs from the element top (-CoordinateSystemOrigin.Y in
					// this translated space) down to the x axis.
					dc.DrawRectangle(audDividerBrush, audDividerPen, new Rect(topLeft, bottomRight));
				}

				// Draw Target value curve and texts
				if (ShowTargetValueCurve)
				{
					// DoUpdateData adds separators only between phases, so the first column is
					// always a bundle and BuildPhase is set here.
					if (i == 0)
					{
						// Add intersection on left side of the axis
						lastDesiredValue = new Point(columnBounds.Left, GetPlotYPos(trendColumn.BuildPhase.DesiredStartGrade));
						polyline.Add(lastDesiredValue);
					}

					if (!trendColumn.IsSeparator)
					{
						if (trendColumn.IsFirstBundle)
						{
							// At a phase start the curve first goes vertically at the previous X
							// to the new start grade, which draws a step at the separator centre,
							// and then horizontally to the bundle centre.
							double posY = GetPlotYPos(trendColumn.BuildPhase.DesiredStartGrade);

							lastDesiredValue = new Point(lastDesiredValue.X, posY);
							polyline.Add(lastDesiredValue);

							lastDesiredValue = new Point(columnBounds.Left + columnBounds.Width * 0.5, posY);
							polyline.Add(lastDesiredValue);

							var text = DesiredGradeFont.CreateFormattedText(trendColumn.BuildPhase.DesiredStartGrade.ToString("0.0#####"));
							text.TextAlignment = System.Windows.TextAlignment.Left;

							Point location = new(columnBounds.Left + 1 * TickSize, posY - text.Height - 1 * TickSize);

							virtualAverageTexts.Add(Tuple.Create(text, location));
						}

						if (trendColumn.IsLastBundle)
						{
							double posY = GetPlotYPos(trendColumn.BuildPhase.DesiredEndGrade);

							// When the last bundle is also the first, its centre point was already
							// added with the start grade, so only the right-edge point is
							// appended.
							if (!trendColumn.IsFirstBundle)
							{
								lastDesiredValue = new Point(columnBounds.Left + columnBounds.Width * 0.5, posY);
								polyline.Add(lastDesiredValue);
							}

							lastDesiredValue = new Point(columnBounds.Right, posY);
							polyline.Add(lastDesiredValue);

							var text = DesiredGradeFont.CreateFormattedText(trendColumn.BuildPhase.DesiredEndGrade.ToString("0.0#####"));
							text.TextAlignment = System.Windows.TextAlignment.Right;

							Point location = new(columnBounds.Right - 1 * TickSize, posY - text.Height - 1 * TickSize);

							virtualAverageTexts.Add(Tuple.Create(text, location));
						}
					}
					else
					{
						// A separator carries the previous phase's end grade horizontally to its
						// centre, where the next phase's vertical step begins.
						lastDesiredValue = new Point(columnBounds.Left + columnBounds.Width * 0.5, lastDesiredValue.Y);
						polyline.Add(lastDesiredValue);
					}
				}

				// Bars span the middle 60% of the column (0.2 to 0.8 of its width), from the lower
				// y bound up to the average.
				if (trendColumn.Average.HasValue)
				{
					double averageValue = trendColumn.Average.Value;

					double lowerPosY = GetPlotYPos(_YAxisBounds.LowerBound);
					double upperPosY = GetPlotYPos(averageValue);

					Point leftTop = new(columnBounds.Left + columnBounds.Width * 0.2, upperPosY);
					Point rightBottom = new(columnBounds.Left + columnBounds.Width * 0.8, lowerPosY);

					// Adjust the point if it is too close to the XAxis so that there is always a minimal width.
					if (Math.Abs(leftTop.Y - rightBottom.Y) < 0.2)
					{
						// A bar shorter than 0.2 mm is raised to 0.2 mm so an average at the lower
						// bound still shows.
						leftTop = new Point(leftTop.X, rightBottom.Y - 0.2);
					}

					drawingContext.DrawRectangle(valueBrush, valuePen, new Rect(leftTop, rightBottom));

					// Draw virtual bundle
					if (trendColumn.AverageWithoutPrevBundle.HasValue)
					{
						// The overlay fills the band between the average and the average without
						// the prior bundle: with 2.5 and 2.0 it covers 2.0 to 2.5.
						rightBottom.Y = GetPlotYPos(trendColumn.AverageWithoutPrevBundle.Value);
						drawingContext.DrawRectangle(prevValueBrush, valuePen, new Rect(leftTop, rightBottom));
					}

					// Mesasurement text
					var text = ActualValueBarFont.CreateFormattedText(averageValue.ToString("0." + new string('0', DecimalPlacesCount)));
					text.TextAlignment = System.Windows.TextAlignment.Center;
					virtualAverageTexts.Add(Tuple.Create(text, new Point((leftTop.X + rightBottom.X) / 2.0, leftTop.Y - text.Height - 1 * TickSize)));
				}
			}


			dc.DrawDrawing(drawingGroup);
			drawingContext.Close();

			// Desired value curve
			dc.DrawGeometry(null, desiredGradePen, WpfTools.CreatePolygonGeometry(false, true, polyline));

			// Add the texts last to the drawingcontext, because they overlapp.
			foreach (Tuple<FormattedText, Point> texts in virtualAverageTexts)
			{
				// Labels are drawn after bars and curve so they are not covered.
				dc.DrawText(texts.Item1, texts.Item2);
			}
		}

		/// <summary>
		/// Draws a filled arrow-shaped band at the top of the plot from left to right, with the
		/// phase name inside. The height depends on the mode: ScaleDistanceDependent takes the
		/// distance of half a scale unit minus 2 mm; with 5 mm per unit that is 2.5 - 2 = 0.5 mm.
		/// TextHeightDependent takes the text height plus 2 mm, and Userdefined keeps the stored
		/// value.
		/// </summary>
		private void DrawBuildPhaseArrow(DrawingContext dc, Brush brush, Pen pen, double left, double right, string phaseName)
		{
			FormattedText text = AuditBuildPhaseFont.CreateFormattedText(phaseName);

			//Calculate arrow height mode
			switch (AuditBuildPhaseArrowHeightMode)
			{
				case HeightCalculationMode.ScaleDistanceDependent:
					// GetPlotYPos of the lower bound plus one is the negative screen length of one
					// y unit.
					double yDistanceFromLowerToUpperEndOfScale = GetPlotYPos(_YAxisBounds.LowerBound + 1);
					double scaleHeight = -yDistanceFromLowerToUpperEndOfScale * ScaleUnitY;
					// Writes the computed height back to the public property, so it is serialized
					// and shown in the editor.
					AuditBuildPhaseArrowHeight = new UnitValue(scaleHeight - 2, PageUnit.Mm);
					break;
				case HeightCalculationMode.TextHeightDependent:
					AuditBuildPhaseArrowHeight = new UnitValue(text.Height + 2, PageUnit.Mm);
					break;
			}

			// Negated because upward is negative here; bottom = top - height then lies below top.
			double height = -AuditBuildPhaseArrowHeight.AsMm;
			// The arrow head is 5 mm wide, or narrower when the phase span is smaller.
			double width = Math.Min(5, right - left);

			// The top edge lies TickSize below the element top, since the context is shifted down
			// by CoordinateSystemOrigin.Y.
			double top = -(CoordinateSystemOrigin.Y - TickSize);
			double bottom = top - height;
			double center = top - height * 0.5;
			//
			// Arrow like
			// La
			// |                  |
			// |                  |
			// |               ub |
			// |                  |
			// |                  |
			// Lb
			// La = Left Top
			// Lb = Left Bottom
			// ub = Right Middle
			//
			if (!height.IsEqualTo(0) && !left.IsEqualTo(right))
			{
				// The polygon is skipped for zero height or zero span, but the phase name is still
				// drawn.
				Geometry geometry =
					WpfTools.CreatePolygonGeometry(true, true, new Point[]
					{
						new(right - width, top),
						new(right, center),
						new(right - width, bottom),
						new(left, bottom),
						new(left, top),
					});

				dc.DrawGeometry(brush, pen, geometry);
			}

			// Draw the standard name text
			dc.DrawText(text, new Point(left + 1 * TickSize, center - 0.5 * text.Height));
		}

		/// <summary>
		/// Draws the y axis from the origin up to the element top and the x axis to the element's
		/// right edge, followed by the rotated y-axis caption.
		/// </summary>
		private void DrawAxes(DrawingContext dc)
		{
			// Translate the yOrigin to the width of the title column
			var transformX = new TransformGroup();
			transformX.Children.Add(new TranslateTransform(CoordinateSystemOrigin.X, 0));

			dc.PushTransform(transformX);

			Pen scalingPen = AxisPen.CreatePen();

			// Pixel Alignment, since PenAlignment doesn't work
			dc.PushGuidelineSet(new GuidelineSet(new double[] { 0 - scalingPen.Thickness / 2 }, new[] { 0 - scalingPen.Thickness / 2 }));

			// Y Axis
			dc.DrawLine(scalingPen, new Point(0, 0), new Point(0, -CoordinateSystemOrigin.Y));

			// X Axis
			dc.DrawLine(scalingPen,
				new Point(0, 0),
				new Point(Transform.Size.AsMm.Width - CoordinateSystemOrigin.X, 0));

			dc.Pop();

			// Draw Y Axis name (QZ)
			Point qzTextLocation = new(-12, GetPlotYPos(_YAxisBounds.Length * 0.5)
											+ GetPlotYPos(2 * _YAxisBounds.LowerBound));

			// Rotating -90 degrees about the text's own anchor makes the centred caption read
			// bottom to top, 12 mm left of the y axis.
			dc.PushTransform(new RotateTransform(-90, qzTextLocation.X, qzTextLocation.Y));

			var text = DesiredGradeFont.CreateFormattedText(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<AuditResources>(nameof(AuditResources.QZ)));
			text.TextAlignment = System.Windows.TextAlignment.Center;

			dc.DrawText(text, qzTextLocation);

			dc.Pop();
			// The two pops undo the rotation and then the shift to the title column width; the
			// guideline set was popped earlier.
			dc.Pop();
		}

		/// <summary>
		/// Lays legend entries left to right from the y-axis X position, above the element top
		/// (negative y) because this context is not translated. Each entry is a 6 mm swatch, a 1 mm
		/// gap, the text and a 2 mm gap: a 10 mm wide text moves the next entry 19 mm right.
		/// </summary>
		private void DrawLegend(DrawingContext dc)
		{
			double nextLegendPartX = CoordinateSystemOrigin.X;

			var text = LegendFont.CreateFormattedText(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<AuditResources>(nameof(AuditResources.Actual)));
			var bar = ActualValueBrush.CreateBrush();

			dc.DrawRectangle(bar,
							new Pen(bar, 0.1),
							new Rect(nextLegendPartX, -3 * TickSize - text.Height * 0.5 - 1 * TickSize, 2 * 3 * TickSize, 2 * TickSize));

			dc.DrawText(text, new Point(nextLegendPartX + 2 * 3 * TickSize + 1 * TickSize, -3 * TickSize - text.Height));
			nextLegendPartX += (2 * 3 + 1) * TickSize + text.Width + 2 * TickSize;

			if (ShowTargetValueCurve)
			{
				text = LegendFont.CreateFormattedText(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<AuditResources>(nameof(AuditResources.TargetValueCurve)));

				dc.DrawLine(DesiredGradeLinePen.CreatePen(),
							new Point(nextLegendPartX, -3 * TickSize - text.Height * 0.5),
							new Point(nextLegendPartX + 2 * 3 * TickSize, -3 * TickSize - text.Height * 0.5));

				dc.DrawText(text, new Point(nextLegendPartX + 2 * 3 * TickSize + 1 * TickSize, -3 * TickSize - text.Height));
				nextLegendPartX += (2 * 3 + 1) * TickSize + text.Width + 2 * TickSize;
			}

			// The prior-bundle entry appears only when data is loaded, supplier mode is off and
			// UsePreviousBundleAverage is on.
			if (_Data != null && !SupplierMode && UsePreviousBundleAverage)
			{
				text = LegendFont.CreateFormattedText(Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<AuditResources>(nameof(AuditResources.VirtualBundlePart)));
				bar = PrevBundleAuditBrush.CreateBrush();
				dc.DrawRectangle(bar,
								new Pen(bar, 0.1),
								new Rect(nextLegendPartX, -3 * TickSize - text.Height * 0.5 - 1 * TickSize, 2 * 3 * TickSize, 2 * TickSize));

				dc.DrawText(text, new Point(nextLegendPartX + 2 * 3 * TickSize + 1 * TickSize, -3 * TickSize - text.Height));
			}
		}

		/// <summary>
		/// Returns the bundle's average grade for the current grouping type, or null when there is
		/// no bundle or no value. Part averages each part's grouped value; FunctionGroup averages
		/// the function-group averages; None takes one value over all weighted functions.
		/// avgWithoutPrevBundle is written only in the FunctionGroup branch with usePrevBundle set.
		/// </summary>
		private double? CalcBundleAverage(AuditBundleData? bundleData, AuditBundleData? prevBundleData, bool usePrevBundle, ref double? avgWithoutPrevBundle)
		{
			if (bundleData == null)
			{
				return null;
			}

			switch (GroupingType)
			{
				case AuditFunctionGroupingType.Part:
					{
						PathInformation?[] parts = bundleData.Parts;

						// No audit functions means that all values are out of tolerance
						List<AuditFunction> auditFunctions = bundleData.BuildPhase.GetWeightedAuditFunctions();

						var averages =
							parts.Select(part => bundleData.GetGroupedAuditValueFor(auditFunctions, part))
								.FilterNull()
								.Select(v => v.Value)
								.ToList();

						// Parts without a value are dropped before averaging, so parts with values
						// 2, 3 and 4 and one empty part give 3; no values gives null.
						return averages.Any() ? averages.Average() : null;
					}

				case AuditFunctionGroupingType.FunctionGroup:
					AuditValueCollection auditValues = bundleData.GetFunctionGroupAverages(usePrevBundle, prevBundleData);
					if (auditValues == null)
					{
						return null;
					}

					var avg = AverageAuditValue.CreateFrom(auditValues.Values)?.Value;

					if (usePrevBundle)
					{
						// Leaves out values marked as prior-bundle averages, which gives the bar
						// height without the prior-bundle share.
						var avgNoPrev = AverageAuditValue.CreateFrom(auditValues.Values.Where(v => v is not AverageAuditValue { IsPrevBundleAverage: true }));
						avgWithoutPrevBundle = avgNoPrev?.Value;
					}

					return avg;

				case AuditFunctionGroupingType.None:
					{
						List<AuditFunction> auditFunctions = bundleData.BuildPhase.GetWeightedAuditFunctions();

						return bundleData.GetAuditValueFor(auditFunctions)?.Value;
					}
			}

			// Reached only for grouping values not handled above.
			return null;
		}

		/// <summary>
		/// Returns the share of red audit values as a percentage in 0..100, not a count. With
		/// function grouping each group's red share across all collections counts once; otherwise
		/// each collection's weight-based red share counts once. Empty input gives 0.
		/// </summary>
		private double CountRedColoredValues(SortedList<AuditValueCollection> values, AuditBuildPhase buildPhase)
		{
			// normalized weighted values

			double average;

			// Calc weighted average
			if (GroupingType == AuditFunctionGroupingType.FunctionGroup)
			{
				int groupCountAll = 0;
				double all = 0.0;

				// Each group is one value which has to be added
				foreach (string funcGroup in buildPhase.GetFunctionGroups())
				{
					// count values for this functions group and whether both are added weighted
					// without calculating the weights
					double groupCount = 0;
					double groupRedCount = 0;

					foreach (AuditValueCollection av in values)
					{
						AuditValue value = av.GetMergedAuditValueForFunctionGroup(buildPhase, funcGroup);

						if (value != null)
						{
							if (value.Status == AuditValueStatus.Red)
							{
								groupRedCount++;
							}

							groupCount++;
						}
					}

					if (groupCount > 0)
					{
						// Example: group A has 1 red of 4 values (25) and group B 0 of 2 (0), so
						// the result is 12.5; groups without values are not counted.
						all += (100.0 * (groupRedCount / groupCount));
						groupCountAll++;
					}
				}

				average = groupCountAll > 0 ? (all / groupCountAll) : 0;
			}

			// Each function is one value
			else
			{
				double all = 0.0;

				foreach (AuditValueCollection av in values)
				{
					// weight sum per audit value list
					double weightSum = 0.0;

					// weight sum testwerts were outside of tolerance
					double redWeightSum = 0.0;

					foreach (AuditValue auditValue in av.Values)
					{
						// get the audit function, the measurement point name references to
						AuditFunction af = buildPhase.GetAuditFunction(auditValue.AuditFunction);
						// Values whose audit function is not in the phase add no weight.
						if (af != null)
						{
							if (auditValue.Status == AuditValueStatus.Red)
							{
								redWeightSum += af.Weight;
							}

							weightSum += af.Weight;
						}
					}

					// add normalized weighted value to list and define whether it is counted
					if (weightSum > 0.0)
					{
						// Example: red weight 2 of total weight 5 gives 40. Collections with no
						// weight add nothing but still count in the divisor, so 40 and 0 average
						// to 20.
						all += (redWeightSum / weightSum) * 100.0;
					}
				}

				average = values.Count > 0 ? (all / values.Count) : 0;
			}

			return average;
		}

		/// <summary>
		/// Sets the upper bound to the largest target grade or average plus 0.7, rounded up to the
		/// next 0.5: a maximum of 3.2 gives 3.9 and then 4.0. It does nothing when auto range is
		/// off or there are no columns, and writes the field directly without a change
		/// notification.
		/// </summary>
		private void UpdateYAxisBounds()
		{
			if (!AutoRangeYAxis || TrendColumns.IsEmpty())
			{
				return;
			}

			// Starting at the lower bound keeps the upper bound from falling below it when all
			// values are lower.
			double max = _YAxisBounds.LowerBound;
			foreach (var column in TrendColumns)
			{
				if (column.IsSeparator)
				{
					continue;
				}

				max = Math.Max(max, column.BuildPhase.DesiredStartGrade);
				max = Math.Max(max, column.BuildPhase.DesiredEndGrade);

				if (column.Average.HasValue)
				{
					max = Math.Max(max, column.Average.Value);
				}
			}


			double upper = Math.Ceiling((max + 0.7) * (1 / ScaleUnitY)) * ScaleUnitY;
			_YAxisBounds = new Interval(_YAxisBounds.LowerBound, upper);
		}

		/// <summary>
		/// Maps a grade linearly onto the plot: the lower bound goes to 0 and the upper bound to
		/// -CoordinateSystemOrigin.Y. With origin Y 30 mm and bounds 1..4 each unit is 10 mm, so
		/// 2.5 maps to -15.
		/// </summary>
		internal double GetPlotYPos(double y)
		{
			double step = CoordinateSystemOrigin.Y / (_YAxisBounds.UpperBound - _YAxisBounds.LowerBound);

			return -(y * step - _YAxisBounds.LowerBound * step);
		}

		#endregion

		#region NGPS.Element.Element - Methods (public)

		/// <summary>
		/// Performes all necessary actions before the report can be rendered such as preparing or updating the content.
		/// </summary>
		public override void Prepare()
		{
			base.Prepare();

			// The reload flag and the cleared data make the next DoUpdateData fetch fresh data.
			_NeedsDataUpdate = true;
			_Data = null;
		}

		protected override void DoUpdateData()
		{
			if (!DesignMode && !_NeedsDataUpdate)
			{
				return;
			}

			// Columns are cleared before loading, so a failed load leaves an empty plot instead of
			// stale columns.
			TrendColumns = new();

			_Data = AuditHelper.GetAuditDataObject(this, _InspectionPlanService, _SearchCriteriaManager, _RawDataService, _MeasurementService, _SettingsService);
			if (_Data == null)
			{
				return;
			}

			// Create build phases data
			List<AuditBuildPhase> buildPhases = ShowEmptyBuildPhases ? _Data.Configuration : _Data.GetBuildPhasesWithMeasurements();

			// DesignMode
			if (DesignMode && !ShowEmptyBuildPhases && buildPhases.IsEmpty())
			{
				// In design mode, if no phase has measurements, all configured phases are shown so
				// the layout stays visible.
				buildPhases = _Data.Configuration;
			}

			// Phases are sorted by AuditBuildPhase's own ordering before columns are built.
			buildPhases.Sort();

			// when the property is custom use monthly behaviour for backwards compatibility
			var actualBundleMeasurementRange = BundleMeasurementRange == AuditBundleMeasurementRange.Custom
				? AuditBundleMeasurementRange.Month
				: BundleMeasurementRange;

			var buildPhasesData = new List<AuditBuildPhaseData>();
			foreach (AuditBuildPhase phase in buildPhases)
			{
				buildPhasesData.Add(_Data.CreateBuildPhaseData(phase, actualBundleMeasurementRange));
			}

			// Create TrendColumnData for each AudiBundleData in each AuditBuildPhaseData
			foreach (AuditBuildPhaseData buildPhaseData in buildPhasesData)
			{
				// Separators are added only between phases, never before the first one.
				if (TrendColumns.Any())
				{
					// add a separator
					TrendColumns.Add(TrendColumnData.CreateSeparatorColumn());
				}

				AuditBuildPhase phase = buildPhaseData.BuildPhase;

				// bundle before the current bundle
				AuditBundleData? prevBundle = null;

				// create new column for each bundle
				int currentBundle = 0;
				// Each bundle's target grade is interpolated linearly across the phase: start 3,
				// end 2 and three bundles give 3, 2.5 and 2. A single bundle gets the start grade,
				// because the divisor is at least 1.
				foreach (AuditBundleData bundle in buildPhaseData.Bundles)
				{
					// calculate desired grade for that bundle
					double desiredGrade = phase.DesiredStartGrade + (phase.DesiredEndGrade - phase.DesiredStartGrade) / Math.Max(1, buildPhaseData.Bundles.Count - 1) * currentBundle;

					double? avgWithoutPrevBundle = null;

					// Calc bundle average
					var avg = CalcBundleAverage(bundle, prevBundle, !SupplierMode && UsePreviousBundleAverage, ref avgWithoutPrevBundle);

					// The description constructor throws when the phase or bundle data is null.
					var info = new TrendColumnDataDescription(buildPhaseData, bundle, prevBundle, desiredGrade)
					{
						IsFirstBundle = (currentBundle == 0),
						IsLastBundle = (currentBundle == (buildPhaseData.Bundles.Count - 1)),
						Average = avg,
						AverageWithoutPrevBundle = avgWithoutPrevBundle,
					};

					// Fill column
					TrendColumns.Add(TrendColumnData.CreateColumn(info));

					// The previous bundle restarts at null for each phase, so the first bundle of
					// a phase never draws on the prior phase.
					prevBundle = bundle;
					currentBundle++;
				}
			}
		}

		/// <summary>
		/// Serializes the data of the object.
		/// </summary>
		/// <param name="node">The <see cref="IWritableNode" /> to write the data to.</param>
		public override void Serialize(IWritableNode node)
		{
			// Writes each style inside its own named child node and each scalar as an element; the
			// element names must match the cases in Deserialize. The arrow settings are stored
			// under names without the "Audit" prefix.
			base.Serialize(node);

			node.PushNode(nameof(AxisPen));
			AxisPen.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(BasePlanePen));
			BasePlanePen.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(AuditBuildPhaseBrush));
			AuditBuildPhaseBrush.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(AuditBuildPhaseDividerBrush));
			AuditBuildPhaseDividerBrush.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DesiredGradeLinePen));
			DesiredGradeLinePen.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(PrevBundleAuditBrush));
			PrevBundleAuditBrush.Serialize(node);
			node.PopNode();

			node.WriteBooleanElement(nameof(UsePreviousBundleAverage), UsePreviousBundleAverage);

			node.PushNode(nameof(ActualValueBrush));
			ActualValueBrush.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(ActualValueBarFont));
			ActualValueBarFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(AxisTextFont));
			AxisTextFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(SmallTableFont));
			SmallTableFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(LargeTableFont));
			LargeTableFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(AuditBuildPhaseFont));
			AuditBuildPhaseFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DesiredGradeFont));
			DesiredGradeFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(LegendFont));
			LegendFont.Serialize(node);
			node.PopNode();

			node.WriteSerializableElement(nameof(TableCellPadding), TableCellPadding);

			node.WriteIntegerElement(nameof(DecimalPlacesCount), DecimalPlacesCount);
			node.WriteBooleanElement(nameof(ShowEmptyBuildPhases), ShowEmptyBuildPhases);
			node.WriteBooleanElement(nameof(ShowWarning), ShowWarning);
			node.WriteDoubleElement(nameof(SeparatorWidth), SeparatorWidth);
			node.WriteBooleanElement(nameof(GroupFunctions), GroupFunctions);
			node.WriteBooleanElement(nameof(ShowAuditCount), ShowAuditCount);
			node.WriteBooleanElement(nameof(AutoRangeYAxis), AutoRangeYAxis);
			// The upper bound is written before the lower one. When loading, the upper bound is
			// checked against the current lower bound and the lower bound then raises the upper
			// one if needed.
			node.WriteDoubleElement(nameof(YAxisUpperBound), YAxisUpperBound);
			node.WriteDoubleElement(nameof(YAxisLowerBound), YAxisLowerBound);
			node.WriteBooleanElement(nameof(ShowXAxisText), ShowXAxisText);
			node.WriteBooleanElement(nameof(AutoWidthTitleColumn), AutoWidthTitleColumn);
			node.WriteSerializableElement(nameof(TitleColumnWidth), TitleColumnWidth);

			node.WriteEnumElement("BuildPhaseArrowHeightMode", AuditBuildPhaseArrowHeightMode);
			node.WriteSerializableElement("BuildPhaseArrowHeight", AuditBuildPhaseArrowHeight);

			node.WriteBooleanElement(nameof(ShowValueTable), ShowValueTable);
			node.WriteBooleanElement(nameof(ShowTargetValueCurve), ShowTargetValueCurve);
			node.WriteBooleanElement(nameof(ShowTargetValue), ShowTargetValue);

			node.WriteColorElement(nameof(RedBackgroundColor), RedBackgroundColor);
			node.WriteColorElement(nameof(YellowBackgroundColor), YellowBackgroundColor);
			node.WriteColorElement(nameof(GreenBackgroundColor), GreenBackgroundColor);

			node.WriteColorElement(nameof(RedTextColor), RedTextColor);
			node.WriteColorElement(nameof(YellowTextColor), YellowTextColor);
			node.WriteColorElement(nameof(GreenTextColor), GreenTextColor);

			node.WriteEnumElement(nameof(BundleMeasurementRange), BundleMeasurementRange);
		}

		/// <summary>
		/// Deserializes all data from the <see cref="IReadableNode" /> given to the <see cref="ReadableNodeExtensions.ReadSerializableElement{T}(Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IReadableNode)" /> method.
		/// </summary>
		/// <param name="node">The <see cref="IReadableNode" /> to read the data from.</param>
		/// <returns>
		/// Returns <c>true</c> if the current node was deserialized correctly.
		/// Returns <c>false</c> if the node could not be recognized or something went wrong.
		/// </returns>
		public override bool Deserialize(IReadableNode node)
		{
			// Properties of the base element are handled first; this element reads a node only
			// when the base did not.
			if (base.Deserialize(node))
			{
				return true;
			}

			// Every case assigns the backing field directly, so loading raises no property change
			// notifications.
			switch (node.Name)
			{
				case nameof(DecimalPlacesCount):
					_DecimalPlacesCount = node.ReadIntegerElement();
					return true;

				case nameof(AxisPen):
					_AxisPen = PenStyle.Deserialize(node);
					return true;

				case nameof(BasePlanePen):
					_BasePlanePen = PenStyle.Deserialize(node);
					return true;

				// Either element name fills the same brush.
				case "PrevMonthAuditBrush":
				case nameof(PrevBundleAuditBrush):
					_PrevBundleAuditBrush = BrushStyle.Deserialize(node);
					return true;

				case "UsePreviousMonthlyAverage":
				case nameof(UsePreviousBundleAverage):
					_UsePreviousBundleAverage = node.ReadBooleanElement();
					return true;

				case nameof(AuditBuildPhaseBrush):
					_AuditBuildPhaseBrush = BrushStyle.Deserialize(node);
					return true;

				case nameof(AuditBuildPhaseDividerBrush):
					_AuditBuildPhaseDividerBrush = BrushStyle.Deserialize(node);
					return true;

				case nameof(DesiredGradeLinePen):
					_DesiredGradeLinePen = PenStyle.Deserialize(node);
					return true;

				case nameof(ActualValueBrush):
					_ActualValueBrush = BrushStyle.Deserialize(node);
					return true;

				case nameof(ActualValueBarFont):
					_ActualValueBarFont = FontStyle.Deserialize(node);
					return true;

				case nameof(AxisTextFont):
					_AxisTextFont = FontStyle.Deserialize(node);
					return true;

				case nameof(SmallTableFont):
					_SmallTableFont = FontStyle.Deserialize(node);
					return true;

				case nameof(LargeTableFont):
					_LargeTableFont = FontStyle.Deserialize(node);
					return true;

				case nameof(AuditBuildPhaseFont):
					_AuditBuildPhaseFont = FontStyle.Deserialize(node);
					return true;

				case nameof(DesiredGradeFont):
					_DesiredGradeFont = FontStyle.Deserialize(node);
					return true;

				case nameof(LegendFont):
					_LegendFont = FontStyle.Deserialize(node);
					return true;

				case nameof(TableCellPadding):
					_TableCellPadding = node.ReadSerializableElement<UnitSize>();
					return true;

				case "HideEmptyBuildPhases":
					// This element name stores the opposite meaning, so the value is inverted.
					_ShowEmptyBuildPhases = !node.ReadBooleanElement();
					return true;

				case nameof(ShowEmptyBuildPhases):
					_ShowEmptyBuildPhases = node.ReadBooleanElement();
					return true;

				case nameof(ShowWarning):
					_ShowWarning = node.ReadBooleanElement();
					return true;

				case "ShowAuditsPerMonth":
				case nameof(ShowAuditCount):
					_ShowAuditCount = node.ReadBooleanElement();
					return true;

				case nameof(ShowValueTable):
					_ShowValueTable = node.ReadBooleanElement();
					return true;

				case nameof(ShowTargetValueCurve):
					_ShowTargetValueCurve = node.ReadBooleanElement();
					return true;

				case nameof(ShowTargetValue):
					_ShowTargetValue = node.ReadBooleanElement();
					return true;

				case nameof(SeparatorWidth):
					_SeparatorWidth = node.ReadDoubleElement();
					return true;

				case nameof(GroupFunctions):
					_GroupFunctions = node.ReadBooleanElement();
					return true;

				case nameof(AutoRangeYAxis):
					_AutoRangeYAxis = node.ReadBooleanElement();
					return true;

				case nameof(YAxisUpperBound):
					// The upper bound is not allowed below the lower bound that is current at this
					// point.
					_YAxisBounds = new Interval(_YAxisBounds.LowerBound, Math.Max(_YAxisBounds.LowerBound, node.ReadDoubleElement()));
					return true;

				case nameof(YAxisLowerBound):
					// 0 <= value <= 1
					double lower = Math.Min(1, Math.Max(0, node.ReadDoubleElement()));
					// Same clamping and rounding as the YAxisLowerBound setter, so the lower bound
					// ends as 0 or 1.
					lower = Math.Round(lower, MidpointRounding.AwayFromZero);

					_YAxisBounds = new Interval(lower, _YAxisBounds.UpperBound > lower
															? _YAxisBounds.UpperBound
															: _YAxisBounds.UpperBound + 1);
					return true;

				case nameof(ShowXAxisText):
					_ShowXAxisText = node.ReadBooleanElement();
					return true;

				case nameof(AutoWidthTitleColumn):
					_AutoWidthTitleColumn = node.ReadBooleanElement();
					return true;

				case nameof(TitleColumnWidth):
					_TitleColumnWidth = node.ReadSerializableElement<UnitValue>();
					return true;

				case "BuildPhaseArrowHeightMode":
					_AuditBuildPhaseArrowHeightMode = node.ReadEnumElement<HeightCalculationMode>();
					return true;

				case "BuildPhaseArrowHeight":
					_AuditBuildPhaseArrowHeight = node.ReadSerializableElement<UnitValue>();
					return true;

				case nameof(GreenBackgroundColor):
					_GreenBackgroundColor = node.ReadColorElement();
					return true;

				case nameof(YellowBackgroundColor):
					_YellowBackgroundColor = node.ReadColorElement();
					return true;

				case nameof(RedBackgroundColor):
					_RedBackgroundColor = node.ReadColorElement();
					return true;

				case nameof(GreenTextColor):
					_GreenTextColor = node.ReadColorElement();
					return true;

				case nameof(YellowTextColor):
					_YellowTextColor = node.ReadColorElement();
					return true;

				case nameof(RedTextColor):
					_RedTextColor = node.ReadColorElement();
					return true;

				case nameof(BundleMeasurementRange):
					_BundleMeasurementRange = node.ReadEnumElement<AuditBundleMeasurementRange>();
					return true;

				default:
					// Continue serialization in the case this is a compositeValueAccessor
					return false;
			}
		}

		/// <summary>
		/// Ends the deserialization.
		/// This method will be called after the <see cref="NGPS.Element.Element.Deserialize(IReadableNode)" /> method is no longer called.
		/// It allows the object to clean up, failover to default values or fill missing properties.
		/// </summary>
		public override void EndDeserialization(Version version)
		{
			// Adjusts settings loaded from files whose stored version is below the given
			// thresholds. Files below 5.8.0 pass both font steps: the bar font first copies the
			// large table font and then gets a transparent brush.
			base.EndDeserialization(version);
			if (version < new Version(3, 8))
			{
				DataBinding.MultiType = MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics;
			}

			if (version < new Version(6, 0, 7))
			{
				ActualValueBarFont = LargeTableFont;
			}

			if (version < new Version(5, 8, 0))
			{
				_YAxisBounds = new Interval(1, _YAxisBounds.UpperBound);

				ActualValueBarFont = new FontStyle(Brushes.Transparent, ActualValueBarFont);

				// The fixed title width is the width of this text in the small table font plus the
				// cell padding width counted twice.
				double textWidth = SmallTableFont.CreateFormattedText("Audits/Monat").Width + 2 * TableCellPadding.Width.AsMm;

				TitleColumnWidth = new UnitValue(textWidth, PageUnit.Mm);
				AutoWidthTitleColumn = false;
			}

			if (version < new Version(6, 2, 0))
			{
				// Use ScaleDistanceDependent to maintain old behaviour
				AuditBuildPhaseArrowHeightMode = HeightCalculationMode.ScaleDistanceDependent;
			}
		}

		/// <summary>
		/// Orders and groups the editor entries. Plain properties get positions from a running
		/// counter, and composite descriptors bundle related properties, some nested by referencing
		/// another group's name. Properties that do not apply to the current settings are then
		/// removed.
		/// </summary>
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// position the options to the top
			int i = -1;
			// Pre-increment from -1 gives positions 0 to 5 in this order.
			propertyDescriptors[nameof(BundleMeasurementRange)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(GroupFunctions)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(UsePreviousBundleAverage)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(ShowEmptyBuildPhases)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(ShowWarning)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(DecimalPlacesCount)].EditorProperties.Position = ++i;

			i = -1;

			propertyDescriptors.Add(new PropertyDescriptor("ActualValue_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop." + nameof(ActualValueBrush)),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(ActualValueBrush)),
				Category = propertyDescriptors[nameof(ActualValueBrush)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(ActualValueBrush),
												nameof(ActualValueBarFont),
												nameof(PrevBundleAuditBrush))
				{
					Position = ++i,
					GroupProperty = nameof(ActualValueBrush),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("TargetValueCurve_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.TargetValueCurve_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(ShowTargetValueCurve)),
				Category = propertyDescriptors[nameof(ShowTargetValueCurve)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(ShowTargetValueCurve),
												nameof(DesiredGradeLinePen),
												nameof(DesiredGradeFont))
				{
					Position = ++i,
					GroupProperty = nameof(ShowTargetValueCurve),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors[nameof(BasePlanePen)].EditorProperties.Position = ++i;

			propertyDescriptors.Add(new PropertyDescriptor("AxisText_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.AxisText_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(AxisPen)),
				Category = propertyDescriptors[nameof(AxisPen)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(AxisPen),
												nameof(AxisTextFont))
				{
					Position = ++i,
					GroupProperty = nameof(AxisPen),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			// This group has no position of its own; it appears only nested inside the build phase
			// group.
			propertyDescriptors.Add(new PropertyDescriptor("AuditBuildPhaseHeight_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop." + nameof(AuditBuildPhaseArrowHeightMode)),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(AuditBuildPhaseArrowHeightMode)),
				Category = propertyDescriptors[nameof(AuditBuildPhaseArrowHeightMode)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(AuditBuildPhaseArrowHeightMode),
												nameof(AuditBuildPhaseArrowHeight))
				{
					GroupProperty = nameof(AuditBuildPhaseArrowHeightMode),
					CanCollapseChildren = false,
					CollapseChildrenByDefault = false,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("AuditBuildPhase_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.AuditBuildPhase_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(AuditBuildPhaseBrush)),
				Category = propertyDescriptors[nameof(AuditBuildPhaseBrush)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(AuditBuildPhaseBrush),
												nameof(AuditBuildPhaseFont),
												"AuditBuildPhaseHeight_Group")
				{
					EntryType = EditorPropertyEntryType.Root,
					PresenterType = typeof(GroupPropertyViewModel),
					Position = ++i,
					GroupProperty = nameof(AuditBuildPhaseBrush),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors[nameof(LegendFont)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(ShowXAxisText)].EditorProperties.Position = ++i;

			propertyDescriptors.Add(new PropertyDescriptor("YAxisBounds_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.YAxisBounds_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(AutoRangeYAxis)),
				Category = propertyDescriptors[nameof(AutoRangeYAxis)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(AutoRangeYAxis),
												nameof(YAxisUpperBound),
												nameof(YAxisLowerBound))
				{
					Position = ++i,
					CollapseChildrenByDefault = false,
					SortChildren = false,
				},
			});


			// Table & plot groups

			propertyDescriptors.Add(new PropertyDescriptor("Plot_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.Plot_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>("Plot_Group"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute(
												"ActualValue_Group",
												"TargetValueCurve_Group",
												nameof(BasePlanePen),
												"AxisText_Group",
												"AuditBuildPhase_Group",
												nameof(LegendFont),
												nameof(ShowXAxisText),
												"YAxisBounds_Group")
				{
					Position = ++i,
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			// Restarting the counter at 9 makes the table entries start at position 10.
			i = 9;
			propertyDescriptors[nameof(ShowValueTable)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(ShowTargetValue)].EditorProperties.Position = ++i;
			propertyDescriptors[nameof(ShowAuditCount)].EditorProperties.Position = ++i;

			propertyDescriptors.Add(new PropertyDescriptor("TableFont_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.TableFont_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(SmallTableFont)),
				Category = propertyDescriptors[nameof(SmallTableFont)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(SmallTableFont),
												nameof(LargeTableFont))
				{
					Position = ++i,
					GroupProperty = nameof(SmallTableFont),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("GreenRange_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.GreenRange_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(GreenBackgroundColor)),
				Category = propertyDescriptors[nameof(GreenBackgroundColor)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(GreenBackgroundColor),
												nameof(GreenTextColor))
				{
					Position = ++i,
					GroupProperty = nameof(GreenBackgroundColor),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("YellowRange_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.YellowRange_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(YellowBackgroundColor)),
				Category = propertyDescriptors[nameof(YellowBackgroundColor)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(YellowBackgroundColor),
												nameof(YellowTextColor))
				{
					Position = ++i,
					GroupProperty = nameof(YellowBackgroundColor),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("RedRange_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.RedRange_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(RedBackgroundColor)),
				Category = propertyDescriptors[nameof(RedBackgroundColor)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(RedBackgroundColor),
												nameof(RedTextColor))
				{
					Position = ++i,
					GroupProperty = nameof(RedBackgroundColor),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});
			propertyDescriptors[nameof(TableCellPadding)].EditorProperties.Position = ++i;

			propertyDescriptors.Add(new PropertyDescriptor("TitleColumnWidth_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.TitleColumnWidth_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(AutoWidthTitleColumn)),
				Category = propertyDescriptors[nameof(TitleColumnWidth)].Category,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(AutoWidthTitleColumn),
												nameof(TitleColumnWidth))
				{
					Position = ++i,
					CollapseChildrenByDefault = false,
					SortChildren = false,
				},
			});

			propertyDescriptors.Add(new PropertyDescriptor("ValueTable_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop.ValueTable_Group"),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(ShowValueTable)),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(ShowValueTable),
												nameof(ShowTargetValue),
												nameof(ShowAuditCount),
												"TableFont_Group",
												"GreenRange_Group",
												"YellowRange_Group",
												"RedRange_Group",
												nameof(TableCellPadding),
												"TitleColumnWidth_Group")
				{
					Position = ++i,
					GroupProperty = nameof(ShowValueTable),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});
			
			// The separator group in the appearance category also takes position 10.
			i = 9;
			propertyDescriptors.Add(new PropertyDescriptor("Separator_Group")
			{
				Name = ResourceHelper.Get<AuditTrendElement>("Prop." + nameof(SeparatorWidth)),
				Description = ResourceHelper.Get<AuditTrendElement>(nameof(SeparatorWidth)),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new CompositeEditorPropertyAttribute(
												nameof(SeparatorWidth),
												nameof(AuditBuildPhaseDividerBrush))
				{
					Position = ++i,
					GroupProperty = nameof(SeparatorWidth),
					CollapseChildrenByDefault = true,
					SortChildren = false,
				},
			});

			// Supplier mode is decided here without data, from the page alone.
			var supplierMode = AuditHelper.GetSupplierMode(null, Page);
			if (supplierMode)
			{
				propertyDescriptors.Remove(nameof(GroupFunctions));
			}

			if (supplierMode || !GroupFunctions)
			{
				propertyDescriptors.Remove(nameof(UsePreviousBundleAverage));
			}

			// The prior-bundle brush is shown only when function grouping and the prior-bundle
			// average are both on, the only case in which the overlay is computed.
			if (supplierMode || !(GroupFunctions && UsePreviousBundleAverage))
			{
				propertyDescriptors.Remove(nameof(PrevBundleAuditBrush));
			}

			// Auto range y axis is on, y axis bounds can't be changed
			if (AutoRangeYAxis)
			{
				// Only the upper bound is hidden, because auto range replaces just that bound.
				propertyDescriptors.Remove(nameof(YAxisUpperBound));
			}

			// Only show arrowheight editor when userdefined mode is set
			if (AuditBuildPhaseArrowHeightMode != HeightCalculationMode.Userdefined)
			{
				propertyDescriptors.Remove(nameof(AuditBuildPhaseArrowHeight));
			}

			if (AutoWidthTitleColumn)
			{
				propertyDescriptors.Remove(nameof(TitleColumnWidth));
			}
		}

		#endregion // #region NGPS.Element.Element - Methods (public)

		#region data object

		/// <summary>
		/// One plot and table column: either a separator with every other member unset, or a bundle
		/// column. Instances come only from the two factory methods; BuildPhase and BundleData are
		/// null for separators, so callers check IsSeparator first.
		/// </summary>
		internal class TrendColumnData
		{
			private TrendColumnData()
			{
			}

			private AuditBuildPhaseData? BuildPhaseData { get; set; }

			public AuditBuildPhase? BuildPhase
			{
				get
				{
					return BuildPhaseData?.BuildPhase;
				}
			}

			public AuditBundleData? BundleData { get; private set; }

			public AuditBundle? Bundle
			{
				get
				{
					return BundleData?.Bundle;
				}
			}

			public bool IsFirstBundle { get; private set; }

			public bool IsLastBundle { get; private set; }

			public double? Average { get; private set; }

			public double DesiredGrade { get; private set; }

			public double? AverageWithoutPrevBundle { get; private set; }

			public AuditBundleData? PrevBundleData { get; private set; }

			public bool IsSeparator { get; private set; }

			public static TrendColumnData CreateSeparatorColumn()
			{
				return new TrendColumnData
				{
					IsSeparator = true,
				};
			}

			public static TrendColumnData CreateColumn(TrendColumnDataDescription trendColumnDataDescription)
			{
				return new()
				{
					IsSeparator = false,
					BuildPhaseData = trendColumnDataDescription.PhaseData,
					BundleData = trendColumnDataDescription.BundleData,
					IsFirstBundle = trendColumnDataDescription.IsFirstBundle,
					IsLastBundle = trendColumnDataDescription.IsLastBundle,
					DesiredGrade = trendColumnDataDescription.DesiredGrade,
					Average = trendColumnDataDescription.Average,
					PrevBundleData = trendColumnDataDescription.PrevBundle,
					AverageWithoutPrevBundle = trendColumnDataDescription.AverageWithoutPrevBundle,
				};
			}
		}

		/// <summary>
		/// Input for TrendColumnData.CreateColumn: phase, bundle, previous bundle and target grade
		/// go through the constructor, while position flags and averages are set by initializer.
		/// </summary>
		internal class TrendColumnDataDescription
		{
			public TrendColumnDataDescription(AuditBuildPhaseData phaseData, AuditBundleData bundleData, AuditBundleData? prevBundle, double desiredGrade)
			{
				PhaseData = phaseData ?? throw new ArgumentNullException(nameof(phaseData));
				BundleData = bundleData ?? throw new ArgumentNullException(nameof(bundleData));
				PrevBundle = prevBundle;
				DesiredGrade = desiredGrade;
			}

			public AuditBuildPhaseData PhaseData { get; }

			public AuditBundleData BundleData { get; }

			public AuditBundleData? PrevBundle { get; }

			public double DesiredGrade { get; }

			public bool IsFirstBundle { get; set; }

			public bool IsLastBundle { get; set; }

			public double? Average { get; set; }

			public double? AverageWithoutPrevBundle { get; set; }
		}
		#endregion
	}
}
