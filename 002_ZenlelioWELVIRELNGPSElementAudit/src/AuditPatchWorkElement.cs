/*
 * Renders audit grades as a WPF table on a report page. Rows are audit functions, grouped by
 * function group or, in supplier mode, by part. Columns are audit bundles from one or more build
 * phases, next to title, weight, measurement-point and optional extra property columns. Prepare
 * loads the audit data object and splits the bundle columns across the base page and generated
 * pages, DoUpdateData reloads the data and fills _PatchWorkColumnData, and DoRender rebuilds the
 * whole MiniTableData on every render through UpdateMiniTable before drawing footnotes and a
 * warning icon. Clones on generated pages share the parent's Data and column dictionary by
 * reference, each keeps its own slice in _CurrentBuildPhases, and they refresh through a handler
 * that calls back into the parent. Rows are created first under string keys built from prefixes
 * and group keys, the fill methods find them again by the same keys, and footnote codes met while
 * filling are collected in _Footnotes for the legend under the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.Table;
using Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using ContentAlignment = System.Drawing.ContentAlignment;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	///    Represents an element that display audit data as table.  This element has been updated for use with supplier audits.
	/// </summary>
	[ToolboxVisible(true)]
	[License(Zenlelio.WELVIREL.Globals.Features.LicensingOption.WELVIREL_PiWeb_EvlelixAuditnoten)]
	[Icon(typeof(AuditPatchWorkElement))]
	[I18NTooltip("Tooltip", typeof(AuditPatchWorkElement))]
	[I18NCategory("Audit", typeof(KnownElementCategories))]
	[I18NDescription("Description", typeof(AuditPatchWorkElement))]
	[TooltipHandler(typeof(AuditPatchWorkElementTooltipProvider))]
	[DataBindingCondition(MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics, true)]
	public class AuditPatchWorkElement : Element
	{
		#region BuildPhaseDataIndex internal class

		/// <summary>
		/// Pairs a build phase with the offset of the first of its columns that one table instance
		/// shows. GeneratePages creates one per phase and page slice, so a phase whose bundles
		/// overflow ColumnCount continues on the next page at the offset where the previous page
		/// stopped; the index defaults to 0, the phase's first column.
		/// </summary>
		private class BuildPhaseDataIndex
		{
			public BuildPhaseDataIndex(AuditBuildPhase phase, int index = 0)
			{
				BuildPhase = phase;
				Index = index;
			}

			public AuditBuildPhase BuildPhase { get; }

			public int Index { get; }
		}

		#endregion

		#region BundleTooltipTag internal class

		/// <summary>
		/// Tooltip tag for a bundle column header, a production-number cell or a group total cell.
		/// GroupName carries the row group key when a fill method attaches it to a row cell and
		/// stays null on column headers.
		/// </summary>
		internal class BundleTooltipTag
		{
			public BundleTooltipTag(AuditBundleData bundleData, string groupName = null)
			{
				BundleData = bundleData;
				GroupName = groupName;
			}

			public AuditBundleData BundleData { get; }

			public string GroupName { get; }
		}

		#endregion

		#region FunctionsTooltipTag internal class

		/// <summary>
		/// Tooltip tag on the title cell of a part row or part total row. The fill methods call
		/// AddBundle for each column whose value lands in that row, so once the table is filled the
		/// tag holds every bundle shown next to that title.
		/// </summary>
		internal class FunctionsTooltipTag
		{
			private List<AuditBundleData> _Bundles = new List<AuditBundleData>();

			/// <summary>
			/// A single function becomes a one-element array and a null function an empty array, so
			/// AuditFunctions is never null.
			/// </summary>
			public FunctionsTooltipTag(AuditFunction auditFunction, PathInformation part = null) : this(auditFunction != null ? new[] { auditFunction } : new AuditFunction[0], part)
			{
			}

			public FunctionsTooltipTag(AuditFunction[] auditFunctions, PathInformation part = null, string groupName = null)
			{
				AuditFunctions = auditFunctions ?? new AuditFunction[0];
				Part = part;
				GroupName = groupName;
			}

			public AuditFunction[] AuditFunctions { get; }

			public PathInformation Part { get; }

			public string GroupName { get; }

			/// <summary>
			/// Returns a copy, so bundles added later do not change an array already handed to a
			/// tooltip.
			/// </summary>
			public AuditBundleData[] Bundles => _Bundles?.ToArray();

			/// <summary>
			/// Null bundles are ignored; duplicates are not filtered, so a bundle added twice
			/// appears twice.
			/// </summary>
			public void AddBundle(AuditBundleData bundle)
			{
				if (bundle == null)
				{
					return;
				}

				if (_Bundles == null)
				{
					_Bundles = new List<AuditBundleData>();
				}

				_Bundles.Add(bundle);
			}
		}

		#endregion

		#region PatchWorkColumnData public class

		/// <summary>
		///    Provides access to all necessary data to draw a column (a specific audit bundle) in this element.
		/// </summary>
		public class PatchWorkColumnData
		{
			/// <summary>
			/// Construction only goes through CreateColumn and CreateGroupedColumn, which set
			/// BundleData for a plain column or GroupedData for a grouped one, matching IsGrouped.
			/// </summary>
			private PatchWorkColumnData()
			{
			}

			public AuditBuildPhaseData BuildPhaseData { get; private set; }

			public AuditBuildPhase BuildPhase => BuildPhaseData?.BuildPhase;

			public AuditFunction[] AuditFunctions { get; private set; }

			public bool IsGrouped { get; private set; }

			public AuditBundleData BundleData { get; private set; }

			public AuditBundle Bundle => BundleData?.Bundle;

			public Dictionary<string, AuditBundleData> GroupedData { get; private set; }

			/// <summary>
			/// A grouped column takes its caption from the first entry the group dictionary
			/// enumerates, and an empty dictionary gives null; a plain column reads the bundle name
			/// and needs BundleData to be set.
			/// </summary>
			public string ColumnName
				=> !IsGrouped ? Bundle.Name : GroupedData.Values.FirstOrDefault()?.Name;

			/// <summary>
			/// Same choice as ColumnName: a grouped column counts as a monthly average column when
			/// its first group's bundle is one, and an empty group dictionary gives false.
			/// </summary>
			public bool IsMonthlyAverageColumn
				=> !IsGrouped ? BundleData.IsMonthlyAverageBundle : GroupedData.Values.FirstOrDefault() is AuditBundleData bundleData && bundleData.IsMonthlyAverageBundle;

			public static PatchWorkColumnData CreateColumn(AuditBuildPhaseData phaseData, AuditBundleData bundleData, AuditFunction[] auditFunctions)
			{
				return new PatchWorkColumnData
				{
					IsGrouped = false,
					BuildPhaseData = phaseData,
					BundleData = bundleData,
					AuditFunctions = auditFunctions ?? new AuditFunction[0]
				};
			}

			public static PatchWorkColumnData CreateGroupedColumn(AuditBuildPhaseData phaseData, Dictionary<string, AuditBundleData> groupedBundleData, AuditFunction[] auditFunctions)
			{
				return new PatchWorkColumnData
				{
					IsGrouped = true,
					BuildPhaseData = phaseData,
					GroupedData = groupedBundleData ?? new Dictionary<string, AuditBundleData>(),
					AuditFunctions = auditFunctions ?? new AuditFunction[0]
				};
			}

			/// <summary>
			/// Resolves the bundle that feeds one row group of this column. Grouped columns look it
			/// up by the row group key, with null mapped to an empty string, and return null when
			/// that group has no bundle in this column; the fill methods then leave those value
			/// cells empty. Plain columns return the same bundle for every row group.
			/// </summary>
			public AuditBundleData GetBundle(string functionGroupName)
			{
				if (IsGrouped)
				{
					GroupedData.TryGetValue(functionGroupName ?? "", out var data);
					return data;
				}

				return BundleData;
			}
		}

		#endregion

		#region PatchWorkRowGroup internal class

		/// <summary>
		/// One block of rows in the table: either a part paired with the audit functions (supplier
		/// mode) or a function group name with its functions. Key feeds the row keys and the
		/// GetBundle lookups, Name is the caption.
		/// </summary>
		private class PatchWorkRowGroup
		{
			private string _Key;

			/// <summary>
			/// The functions are copied into an array so that row creation and every fill pass
			/// enumerate them in the same order; a null part throws, a null function list becomes
			/// empty.
			/// </summary>
			public PatchWorkRowGroup(PathInformation part, IEnumerable<AuditFunction> functions)
			{
				Part = part ?? throw new ArgumentNullException(nameof(part));
				IsPartGroup = true;

				Functions = functions?.ToArray() ?? new AuditFunction[0];
			}

			public PatchWorkRowGroup(string functionGroup, IEnumerable<AuditFunction> functions)
			{
				FunctionGroup = functionGroup ?? throw new ArgumentNullException(nameof(functionGroup));
				IsPartGroup = false;

				Functions = functions?.ToArray() ?? new AuditFunction[0];
			}

			public bool IsPartGroup { get; }

			public PathInformation Part { get; }

			public string FunctionGroup { get; }

			public IEnumerable<AuditFunction> Functions { get; }

			/// <summary>
			/// Computed once and cached; parts use the escaped path string, function groups their
			/// name unchanged.
			/// </summary>
			public string Key => _Key ?? (_Key = IsPartGroup ? Part.ToStringWithEscaping() : FunctionGroup);

			public string Name => IsPartGroup ? Part.Name : FunctionGroup;
		}

		#endregion

		#region PropertyTooltipTag internal class

		/// <summary>
		/// Tooltip tag for cells that show an additional part property, and for footnote cells
		/// without a value, holding the property and the list it was read from.
		/// </summary>
		internal class PropertyTooltipTag
		{
			public PropertyTooltipTag(AuditDataObject.AdditionalAuditProperties propertyList, Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property property)
			{
				Property = property;
				PropertyList = propertyList;
			}

			public Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property Property { get; }

			public AuditDataObject.AdditionalAuditProperties PropertyList { get; }
		}

		#endregion

		#region ValueTooltipTag internal class

		/// <summary>
		/// Tooltip tag for value cells; Functions lists the function names a part total was built
		/// from and is empty for single function values.
		/// </summary>
		internal class ValueTooltipTag
		{
			public ValueTooltipTag(AuditValue value, AuditBundleData bundleData, string[] functions = null, PathInformation part = null)
			{
				Value = value;
				BundleData = bundleData;
				Functions = functions ?? new string[0];
				Part = part;
			}

			public AuditValue Value { get; }

			public AuditBundleData BundleData { get; }

			public string[] Functions { get; }

			public PathInformation Part { get; }
		}

		#endregion

		/// <summary>
		/// Row keys are these prefixes plus the row group key: for a group "A", AddRows creates
		/// "ProdNr_A", "Group_A" and one "Function_A_" row per function, and the fill methods find
		/// the rows again with GetRow, so both sides must compose keys the same way. The single
		/// total row uses "Total".
		/// </summary>
		private const string ProdNrPrefix = "ProdNr_";

		private const string GroupPrefix = "Group_";

		private const string FunctionPrefix = "Function_";

		private const string TotalPrefix = "Total";

		/// <summary>
		/// Column keys for the fixed left columns; data columns are "Data0" up to ColumnCount - 1,
		/// and additional property columns are "AdditionalData" plus the property name.
		/// </summary>
		private const string TitleColumnKey = "Title";

		private const string WeightColumnKey = "Weight";

		private const string MpCountColumnKey = "MpCount";

		private const string DataColumnKey = "Data";

		private const string AdditionalColumnKey = "AdditionalData";

		/// <summary>
		///    Contains special footnotes and their assigned text
		/// </summary>
		private static readonly Dictionary<string, string> SpecialFootnotes;

		/// <summary>
		/// Initialises the shared styles declared at the end of the class and the special footnote
		/// codes, matched case-insensitively so "X" also hits the "x" entry. Special codes keep a
		/// fixed symbol and get a localized explanation in the legend, while manual codes receive
		/// consecutive symbols from FirstFootnoteChar.
		/// </summary>
		static AuditPatchWorkElement()
		{
			SpecialFootnotes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			BoldDivider = new MiniTableDivider(Colors.Black, DashStyles.Solid, 0.3);
			RedCellStyle = new MiniTableStyle(null, null, Colors.Red, null, ContentAlignment.MiddleCenter);
			CenteredStyle = new MiniTableStyle(null, null, null, null, ContentAlignment.MiddleCenter);

			SpecialFootnotes.Add("x", "x");
			SpecialFootnotes.Add("-", "-");
			SpecialFootnotes.Add("o", "⚫");
		}

		#region Members

		/// <summary>
		/// Maps each footnote code met during the current render to the symbol shown in cells.
		/// UpdateMiniTable clears it, CreateFootnoteMiniTableItem fills it while cells are built,
		/// and RenderFootnotes reads it afterwards for the legend; the number of manual entries
		/// decides the next manual symbol.
		/// </summary>
		private readonly Dictionary<string, string> _Footnotes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly IInspectionPlanService _InspectionPlanService;

		private readonly ISearchCriteriaManager _SearchCriteriaManager;

		private readonly IRawDataService _RawDataService;

		private readonly IMeasurementService _MeasurementService;

		private readonly ISettingsService _SettingsService;

		private readonly IElementResolver _ElementResolver;

		/// <summary>
		///    The table rendered by this element.
		/// </summary>
		private readonly MiniTable _Table;

		/// <summary>
		///    Saved column data
		/// </summary>
		private MultiDictionary<AuditBuildPhase, PatchWorkColumnData> _PatchWorkColumnData = new MultiDictionary<AuditBuildPhase, PatchWorkColumnData>();

		/// <summary>
		/// Set by EndDeserialization and consumed by OnParentSet, which runs the one-time layout
		/// conversion for older files and then clears it; null means nothing is left to convert.
		/// </summary>
		private Version _DeserializedVersion;

		private AdditionalAuditPatchWorkPropertyList _AdditionalAuditProperties = new AdditionalAuditPatchWorkPropertyList();

		/// <summary>
		/// Number of bundle columns per table; GeneratePages starts a new page slice when this
		/// count is reached, and AddHeaderRowAndColumns always creates this many data columns.
		/// </summary>
		private int _ColumnCount = 10;

		private int _DecimalPlacesCount = 1;

		private int _FinalGradeDecimalPlacesCount = 1;

		private AuditFunctionSortType _SortMode;

		/// <summary>
		/// The slice of columns this instance shows, as build phases with starting offsets. Prepare
		/// resets it to null, GeneratePages sets it for the base page, clones get theirs at
		/// creation, and in design mode UpdateMiniTable may fill it from the audit configuration.
		/// </summary>
		private List<BuildPhaseDataIndex> _CurrentBuildPhases;

		/// <summary>
		/// Upper bound for printed values: with the default of 100, a larger value is shown as
		/// "&gt;100", or "&lt;-100" when negative, instead of the number.
		/// </summary>
		private int _MaxAuditValue = 100;

		private bool _ShowMonthlyAverage = true;

		private bool _ShowMpCountColumn;

		private bool _ShowWarning = true;

		private bool _ShowWeightColumn = true;

		private bool _ShowGroupItems = true;

		private bool _ColorMonthlyAverage;

		private bool _GroupFunctions;

		private bool _ShowGroupTotal = true;

		private bool _ColorTotalAuditGrade;

		private bool _ColorGroupAuditGrade;

		private bool _ShowTotal = true;

		private bool _FillGaps;

		private bool _AutoWidthTitleColumn = true;

		private UnitValue _TitleColumnWidth;

		private bool _UsePreviousMonthlyAverage;

		private FontStyle _FontValues;

		private FontStyle _FontTotalGroupAuditGrade;

		private FontStyle _FontGroupValues;

		private FontStyle _FontTotalAuditGrade;

		private FontStyle _FontHeaderCaption;

		private FontStyle _FontValuesHeaderCaption;

		private FontStyle _FontManufacturingNumber;

		private FontStyle _FontFootnotes;

		private Color _GroupTotalBackgroundColor = Colors.WhiteSmoke;

		private Color _TotalBackgroundColor = Colors.LightGray;

		private Color _RedBackgroundColor = CommonColors.IconsRedColor;

		private Color _GreenBackgroundColor = CommonColors.IconsGreenColor;

		private Color _YellowBackgroundColor = CommonColors.IconsYellowColor;

		private Color _RedTextColor = Colors.White;

		private Color _GreenTextColor = Colors.Black;

		private Color _YellowTextColor = Colors.Black;

		/// <summary>
		/// Set by Prepare and cleared after DoUpdateData reloads, so the reload runs once per
		/// Prepare whether the base element or a clone triggers it.
		/// </summary>
		private bool _NeedsDataUpdate;

		/// <summary>
		/// Only set on clones; points to the parent's DoDataUpdateForGeneratedPage, through which a
		/// clone refreshes its shared data.
		/// </summary>
		private Action<AuditPatchWorkElement> _DoUpdateDataHandler;

		/// <summary>
		///    Contains the Bundle Measurement Range for generating Audit Bundles
		/// </summary>
		private AuditBundleMeasurementRange _BundleMeasurementRange;

		private bool _OneBuildPhasePerPage;

		#endregion

		#region ctors

		/// <summary>
		/// All six services are required; a null argument throws immediately.
		/// </summary>
		public AuditPatchWorkElement(
			IInspectionPlanService inspectionPlanService,
			ISearchCriteriaManager searchCriteriaManager,
			IRawDataService rawDataService,
			IMeasurementService measurementService,
			ISettingsService settingsService,
			IElementResolver elementResolver)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			_ElementResolver = elementResolver ?? throw new ArgumentNullException(nameof(elementResolver));
			// The table keeps Font and Padding itself, so those public properties read and write
			// it directly; the default padding is 2 by 1 mm.
			_Table = new MiniTable(this) { Location = new Point(), Visible = true, Padding = new UnitSize(2d, 1d, PageUnit.Mm) };

			// apply defaults
			_FontFootnotes = _FontTotalAuditGrade = _FontGroupValues = _FontTotalGroupAuditGrade = _FontManufacturingNumber = _FontHeaderCaption = _FontValuesHeaderCaption = _FontValues = Font;
		}

		#endregion

		#region Properties & Fields

		/// <summary>
		/// Loaded by Prepare and again by DoUpdateData, and shared by reference with clones; while
		/// it is null, NeedBorder can still report the element's own border.
		/// </summary>
		internal AuditDataObject Data { get; private set; }

		internal MiniTableData TableData => _Table.TableData;

		/// <summary>
		///    Warning item used to render warning icon and reference in it's tooltip later on.
		/// </summary>
		internal (string Warnings, Rect IconRect) Warning { get; private set; }

		[Browsable(false)]
		public override MeasurementDataType RequestedMeasurementDataOnPrepare => MeasurementDataType.Measurements;

		[Browsable(false)]
		public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.Measurements;

		[I18NName("Prop.ShowMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool ShowMonthlyAverage
		{
			get => _ShowMonthlyAverage;
			set => Set(ref _ShowMonthlyAverage, value);
		}

		/// <summary>
		/// The monthly average column only exists with function group grouping, so this is false in
		/// supplier mode and when GroupFunctions is off, whatever ShowMonthlyAverage says.
		/// </summary>
		private bool InternalShowMonthlyAverage => ShowMonthlyAverage && GroupingType == AuditFunctionGroupingType.FunctionGroup;

		[I18NName("Prop.AdditionalAuditProperties", typeof(AuditPatchWorkElement))]
		[I18NDescription("AdditionalAuditProperties", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public AdditionalAuditPatchWorkPropertyList AdditionalAuditProperties
		{
			get => _AdditionalAuditProperties;
			set => Set(ref _AdditionalAuditProperties, value ?? new AdditionalAuditPatchWorkPropertyList());
		}

		[I18NName("Prop.UsePreviousMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NDescription("UsePreviousMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool UsePreviousMonthlyAverage
		{
			get => _UsePreviousMonthlyAverage;
			set => Set(ref _UsePreviousMonthlyAverage, value);
		}

		[I18NName("Prop.GroupFunctions", typeof(AuditPatchWorkElement))]
		[I18NDescription("GroupFunctions", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool GroupFunctions
		{
			get => _GroupFunctions;
			set => Set(ref _GroupFunctions, value);
		}

		/// <summary>
		/// Evaluated on each access from Data and Page, so the answer can change once Data has been
		/// loaded.
		/// </summary>
		internal bool SupplierMode => AuditHelper.GetSupplierMode(Data, Page);

		/// <summary>
		/// Supplier mode always groups by part and ignores GroupFunctions; otherwise GroupFunctions
		/// chooses between no grouping and function groups.
		/// </summary>
		internal AuditFunctionGroupingType GroupingType
		{
			get
			{
				if (!SupplierMode)
				{
					return !GroupFunctions
						? AuditFunctionGroupingType.None
						: AuditFunctionGroupingType.FunctionGroup;
				}

				return AuditFunctionGroupingType.Part;
			}
		}

		[I18NName("Prop.ColorTotalAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NDescription("ColorTotalAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ColorTotalAuditGrade
		{
			get => _ColorTotalAuditGrade;
			set => Set(ref _ColorTotalAuditGrade, value);
		}

		[I18NName("Prop.ColorGroupAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NDescription("ColorGroupAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ColorGroupAuditGrade
		{
			get => _ColorGroupAuditGrade;
			set => Set(ref _ColorGroupAuditGrade, value);
		}

		[I18NName("Prop.ColorMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NDescription("ColorMonthlyAverage", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ColorMonthlyAverage
		{
			get => _ColorMonthlyAverage;
			set => Set(ref _ColorMonthlyAverage, value);
		}

		[I18NName("Prop.ShowMPCountColumn", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowMPCountColumn", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowMPCountColumn
		{
			get => _ShowMpCountColumn;
			set => Set(ref _ShowMpCountColumn, value, nameof(ShowMPCountColumn));
		}

		[I18NName("Prop.ShowWeightColumn", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowWeightColumn", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowWeightColumn
		{
			get => _ShowWeightColumn;
			set => Set(ref _ShowWeightColumn, value);
		}

		[I18NName("Prop.SortMode", typeof(AuditPatchWorkElement))]
		[I18NDescription("SortMode", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[EnumPropertyMetadata(ResourceType = typeof(AuditFunctionSortType))]
		public AuditFunctionSortType SortMode
		{
			get => _SortMode;
			set => Set(ref _SortMode, value);
		}

		[I18NName("Prop.ShowGroupItems", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowGroupItems", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowGroupItems
		{
			get => _ShowGroupItems;
			set => Set(ref _ShowGroupItems, value);
		}

		[I18NName("Prop.ShowGroupTotal", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowGroupTotal", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool ShowGroupTotal
		{
			get => _ShowGroupTotal;
			set => Set(ref _ShowGroupTotal, value);
		}

		[I18NName("Prop.ShowTotal", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowTotal", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool ShowTotal
		{
			get => _ShowTotal;
			set => Set(ref _ShowTotal, value);
		}

		[I18NName("Prop.FillGaps", typeof(AuditPatchWorkElement))]
		[I18NDescription("FillGaps", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public bool FillGaps
		{
			get => _FillGaps;
			set => Set(ref _FillGaps, value);
		}

		/// <summary>
		/// Gap filling only applies to function group grouping, like the monthly average.
		/// </summary>
		private bool InternalFillGaps => FillGaps && GroupingType == AuditFunctionGroupingType.FunctionGroup;

		/// <summary>
		/// Production-number rows need gap filling and at least one build phase with automatic
		/// bundles. Once column data exists, its build phases decide; before that, for example
		/// right after Prepare or in design mode, the audit configuration is asked instead.
		/// </summary>
		private bool ShowProdNrRows => InternalFillGaps && (_PatchWorkColumnData?.Any() == true ? _PatchWorkColumnData.Keys.Any(phase => phase.AuditBundleMode == AuditBundleMode.AutomaticBundles) : AuditHelper.GetAuditConfiguration(Data, Page)?.Any(phase => phase.AuditBundleMode == AuditBundleMode.AutomaticBundles) == true);

		[I18NName("Prop.AutoWidthTitleColumn", typeof(AuditPatchWorkElement))]
		[I18NDescription("AutoWidthTitleColumn", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool AutoWidthTitleColumn
		{
			get => _AutoWidthTitleColumn;
			set => Set(ref _AutoWidthTitleColumn, value);
		}

		[I18NName("Prop.TitleColumnWidth", typeof(AuditPatchWorkElement))]
		[I18NDescription("TitleColumnWidth", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[UnitValuePropertyMetadata(MinValue = 0)]
		public UnitValue TitleColumnWidth
		{
			get => _TitleColumnWidth;
			set => Set(ref _TitleColumnWidth, value);
		}

		[I18NName("Prop.ColumnCount", typeof(AuditPatchWorkElement))]
		[I18NDescription("ColumnCount", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public int ColumnCount
		{
			get => _ColumnCount;
			set => Set(ref _ColumnCount, value);
		}

		[I18NName("Prop.ShowWarning", typeof(AuditPatchWorkElement))]
		[I18NDescription("ShowWarning", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool ShowWarning
		{
			get => _ShowWarning;
			set => Set(ref _ShowWarning, value);
		}

		[I18NName("Prop.Font", typeof(AuditPatchWorkElement))]
		[I18NDescription("Font", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle Font
		{
			// The font lives on the table, so the setter compares and raises OnChanged itself
			// instead of going through Set.
			get => _Table.Font;
			set
			{
				if (!Equals(_Table.Font, value))
				{
					_Table.Font = value;
					OnChanged();
				}
			}
		}

		[I18NName("Prop.FontValues", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontValues", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontValues
		{
			get => _FontValues;
			set => Set(ref _FontValues, value);
		}

		[I18NName("Prop.FontTotalGroupAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontTotalGroupAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontTotalGroupAuditGrade
		{
			get => _FontTotalGroupAuditGrade;
			set => Set(ref _FontTotalGroupAuditGrade, value);
		}

		[I18NName("Prop.FontGroupValues", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontGroupValues", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontGroupValues
		{
			get => _FontGroupValues;
			set => Set(ref _FontGroupValues, value);
		}

		[I18NName("Prop.FontTotalAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontTotalAuditGrade", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontTotalAuditGrade
		{
			get => _FontTotalAuditGrade;
			set => Set(ref _FontTotalAuditGrade, value);
		}

		[I18NName("Prop.FontHeaderCaption", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontHeaderCaption", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontHeaderCaption
		{
			get => _FontHeaderCaption;
			set => Set(ref _FontHeaderCaption, value);
		}

		[I18NName("Prop.FontValuesHeaderCaption", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontValuesHeaderCaption", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontValuesHeaderCaption
		{
			get => _FontValuesHeaderCaption;
			set => Set(ref _FontValuesHeaderCaption, value);
		}

		[I18NName("Prop.FontManufacturingNumber", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontManufacturingNumber", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontManufacturingNumber
		{
			get => _FontManufacturingNumber;
			set => Set(ref _FontManufacturingNumber, value);
		}

		[I18NName("Prop.FontFootnotes", typeof(AuditPatchWorkElement))]
		[I18NDescription("FontFootnotes", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle FontFootnotes
		{
			get => _FontFootnotes;
			set => Set(ref _FontFootnotes, value);
		}

		[I18NName("Prop.Padding", typeof(AuditPatchWorkElement))]
		[I18NDescription("Padding", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public UnitSize Padding
		{
			// Same pattern as Font: the padding is stored on the table and only a real change
			// raises OnChanged.
			get => _Table.Padding;
			set
			{
				if (_Table.Padding != value)
				{
					_Table.Padding = value;
					OnChanged();
				}
			}
		}

		[I18NName("Prop.DecimalPlacesCount", typeof(AuditPatchWorkElement))]
		[I18NDescription("DecimalPlacesCount", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(MinValue = 0, MaxValue = 2)]
		public int DecimalPlacesCount
		{
			get => _DecimalPlacesCount;
			// Clamped to 0..2, so 5 becomes 2 and -1 becomes 0; FinalGradeDecimalPlacesCount below
			// does the same.
			set => Set(ref _DecimalPlacesCount, System.Math.Max(0, System.Math.Min(2, value)));
		}

		[I18NName("Prop.FinalGradeDecimalPlacesCount", typeof(AuditPatchWorkElement))]
		[I18NDescription("FinalGradeDecimalPlacesCount", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(MinValue = 0, MaxValue = 2)]
		public int FinalGradeDecimalPlacesCount
		{
			get => _FinalGradeDecimalPlacesCount;
			set => Set(ref _FinalGradeDecimalPlacesCount, System.Math.Max(0, System.Math.Min(2, value)));
		}

		[Style(false)]
		[I18NName("Prop.GroupTotalBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("GroupTotalBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color GroupTotalBackgroundColor
		{
			get => _GroupTotalBackgroundColor;
			set => Set(ref _GroupTotalBackgroundColor, value);
		}

		[Style(false)]
		[I18NName("Prop.TotalBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("TotalBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color TotalBackgroundColor
		{
			get => _TotalBackgroundColor;
			set => Set(ref _TotalBackgroundColor, value);
		}

		[Style(false)]
		[I18NName("Prop.RedBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("RedBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color RedBackgroundColor
		{
			get => _RedBackgroundColor;
			set => Set(ref _RedBackgroundColor, value);
		}

		[Style(false)]
		[I18NName("Prop.YellowBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("YellowBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color YellowBackgroundColor
		{
			get => _YellowBackgroundColor;
			set => Set(ref _YellowBackgroundColor, value);
		}

		[Style(false)]
		[I18NName("Prop.GreenBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("GreenBackgroundColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color GreenBackgroundColor
		{
			get => _GreenBackgroundColor;
			set => Set(ref _GreenBackgroundColor, value);
		}

		[Style(false)]
		[I18NName("Prop.RedTextColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("RedTextColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color RedTextColor
		{
			get => _RedTextColor;
			set => Set(ref _RedTextColor, value);
		}

		[Style(false)]
		[I18NName("Prop.YellowTextColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("YellowTextColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color YellowTextColor
		{
			get => _YellowTextColor;
			set => Set(ref _YellowTextColor, value);
		}

		[Style(false)]
		[I18NName("Prop.GreenTextColor", typeof(AuditPatchWorkElement))]
		[I18NDescription("GreenTextColor", typeof(AuditPatchWorkElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public Color GreenTextColor
		{
			get => _GreenTextColor;
			set => Set(ref _GreenTextColor, value);
		}

		[Browsable(false)]
		public AuditBuildPhase[] CurrentBuildPhases => _CurrentBuildPhases?.Select(i => i.BuildPhase).ToArray() ?? new AuditBuildPhase[0];

		[I18NName("Prop.OneBuildPhasePerPage", typeof(AuditPatchWorkElement))]
		[I18NDescription("OneBuildPhasePerPage", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool OneBuildPhasePerPage
		{
			get => _OneBuildPhasePerPage;
			set => Set(ref _OneBuildPhasePerPage, value);
		}

		/// <summary>
		/// Outside supplier mode this is always true, so OneBuildPhasePerPage only changes the
		/// layout in supplier mode.
		/// </summary>
		private bool InternalOneBuildPhasePerPage => OneBuildPhasePerPage || !SupplierMode;

		[I18NName("Prop.MaxAuditValue", typeof(AuditPatchWorkElement))]
		[I18NDescription("MaxAuditValue", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(MinValue = 0)]
		public int MaxAuditValue
		{
			get => _MaxAuditValue;
			// Negative input is stored as 0.
			set => Set(ref _MaxAuditValue, System.Math.Max(0, value));
		}

		/// <summary>
		///    Never draw a border for this tabular element. Only the table itself should be surrounded
		///    by a border.
		/// </summary>
		public override bool NeedBorder => base.NeedBorder && Data == null;

		[I18NName("Prop.BundleMeasurementRange", typeof(AuditPatchWorkElement))]
		[I18NDescription("BundleMeasurementRange", typeof(AuditPatchWorkElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[EnumPropertyMetadata(ResourceType = typeof(AuditBundleMeasurementRange), Default = AuditBundleMeasurementRange.Custom)]
		public AuditBundleMeasurementRange BundleMeasurementRange
		{
			get => _BundleMeasurementRange;
			set => Set(ref _BundleMeasurementRange, value);
		}

		#endregion

		/// <summary>
		/// Rebuilds and draws the table on every render, then the footnote legend and, when enabled
		/// and warnings exist, a warning icon.
		/// </summary>
		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			base.DoRender(dc, renderOptions);
			// Reset first so the tooltip never points at an icon from an earlier render that is
			// not drawn this time.
			Warning = ("", Rect.Empty);

			// Must run before RenderFootnotes, because building the cells is what fills
			// _Footnotes.
			UpdateMiniTable();

			_Table.Border = new PenStyle(Colors.Black, 0.3);
			_Table.Render(dc);

			RenderFootnotes(dc);

			if (!ShowWarning || Data == null)
			{
				return;
			}

			var warning = Data.GetWarnings();
			if (string.IsNullOrEmpty(warning))
			{
				return;
			}

			var warningImage = new BitmapImage(new Uri("pack://application:,,,/Report.Elements;component/Resources/64px/warning.png"));
			// The icon is a 5 by 5 square drawn 6 units left of the element origin, outside the
			// table.
			var warningRect = new Rect(-6, 0, 5, 5);
			dc.DrawImage(warningImage, warningRect);

			// Stored so the tooltip provider can hit-test the icon and show the warning text.
			Warning = (warning, warningRect);
		}

		/// <summary>
		/// Lays the legend out from 2 units below the table's bottom left corner; special footnotes
		/// come first, then manual ones, each set ordered by symbol, and the position and line
		/// state are threaded through every RenderFootnote call.
		/// </summary>
		private void RenderFootnotes(DrawingContext dc)
		{
			var renderedRect = new Rect(_Table.GetLocation().AsMm, _Table.GetSize().AsMm);
			var isFirstText = true;
			var pt = new Point(renderedRect.BottomLeft.X, renderedRect.BottomLeft.Y + 2);

			foreach (var footnote in _Footnotes.Where(f => SpecialFootnotes.ContainsKey(f.Key)).OrderBy(f => f.Value))
			{
				isFirstText = RenderFootnote(dc, footnote, ref pt, renderedRect, isFirstText);
			}

			foreach (var footnote in _Footnotes.Where(f => !SpecialFootnotes.ContainsKey(f.Key)).OrderBy(f => f.Value))
			{
				isFirstText = RenderFootnote(dc, footnote, ref pt, renderedRect, isFirstText);
			}
		}

		/// <summary>
		/// Draws one legend entry as "symbol = text" and advances pt to the right with a 5 unit
		/// gap. An entry that would cross the table's right edge moves to the start of a new line,
		/// one unit below the previous one, unless it is flagged as the first entry of its line.
		/// The returned flag becomes isFirstText for the next entry.
		/// </summary>
		private bool RenderFootnote(DrawingContext dc, KeyValuePair<string, string> footnote, ref Point pt, Rect rect, bool isFirstText)
		{
			// For manual codes the text is the code itself and the symbol is the one assigned in
			// _Footnotes, giving "symbol = A" for a code "A"; special codes swap the text for a
			// localized explanation.
			var text = footnote.Key;

			if (!SpecialFootnotes.TryGetValue(footnote.Key, out var content))
			{
				content = footnote.Value;
			}
			else
			{
				if (string.Equals(footnote.Key, "x", StringComparison.OrdinalIgnoreCase))
				{
					text = ResourceHelper.Get<AuditPatchWorkElement>("Footnote.NoProduction");
				}
				else if (string.Equals(footnote.Key, "-", StringComparison.OrdinalIgnoreCase))
				{
					text = ResourceHelper.Get<AuditPatchWorkElement>("Footnote.NoMeasdata");
				}
				else if (string.Equals(footnote.Key, "o", StringComparison.OrdinalIgnoreCase))
				{
					text = ResourceHelper.Get<AuditPatchWorkElement>("Footnote.NoRequest");
				}
			}

			var ft = FontFootnotes.CreateFormattedText(content + " = " + text);
			// Wrap check: with the right edge at 100, pt.X at 80 and an entry 30 wide, 110 exceeds
			// 100, so the entry starts at the left edge on the next line.
			if (!isFirstText && pt.X + ft.Width > rect.BottomRight.X)
			{
				pt.X = rect.BottomLeft.X;
				pt.Y += ft.Height + 1;
				isFirstText = true;
			}
			else
			{
				isFirstText = false;
			}
			dc.DrawText(ft, pt);
			pt.X += ft.Width + 5;
			return isFirstText;
		}

		/// <summary>
		///    This method processes the audit part data and the configured settings to generate new pages accordingly.
		/// </summary>
		/// <param name="buildPhaseData"> The list of bundles to print on the new pages. </param>
		private void GeneratePages(List<AuditBuildPhaseData> buildPhaseData)
		{
			if (Page == null || Page is GeneratedPage)
			{
				// Only do this for base pages
				return;
			}

			// Page generation must run on the dispatcher thread; from another thread the call is
			// sent synchronously through the dispatcher and this invocation returns.
			if (SynchronizationContext != null && !SynchronizationContext.CheckAccess())
			{
				SynchronizationContext.Dispatcher.Invoke((Action<List<AuditBuildPhaseData>>)GeneratePages, buildPhaseData);
				return;
			}

			// Remove clones that might exists from an old update.
			Page.Report.PageGenerator.RemovePages(this);

			// If this element somehow is not visible, it is okay to just remove the created clones here.
			// If this happens, the page will be generated in the next Prepare.
			_CurrentBuildPhases = null;
			// Null data leaves only the cleared state: no generated pages and no slice for this
			// element.
			if (buildPhaseData == null)
			{
				return;
			}

			// Walks the build phases in order, appending each phase's columns to the current
			// slice; whenever the slice would exceed ColumnCount, it is handed to GeneratePage and
			// a new slice starts on the next page.
			var currentPage = Page;
			var isFirstPage = true;
			var columnsCount = 0;
			var currentGenerateParams = new List<BuildPhaseDataIndex>();
			foreach (var buildPhaseDataElement in buildPhaseData)
			{
				if (currentPage == null)
				{
					break;
				}

				// Check if a new page should be created for new build phase
				if (currentGenerateParams.Any() && InternalOneBuildPhasePerPage)
				{
					// With one phase per page, the slice of the previous phase is flushed before a
					// new phase starts, even if it still has room.
					currentPage = GeneratePage(currentPage, currentGenerateParams, isFirstPage);
					isFirstPage = false;
					currentGenerateParams = new List<BuildPhaseDataIndex>();
					columnsCount = 0;
					if (currentPage == null)
					{
						break;
					}
				}

				// With gap filling, the column count is the number of function group bundles,
				// which is what FillPatchWorkColumnData later stores per phase, so the split
				// matches the stored columns.
				var bundleCount = buildPhaseDataElement.Bundles.Count;
				if (InternalFillGaps)
				{
					bundleCount = AuditHelper.GetAuditBundlesByFunctionGroupAndFillGaps(buildPhaseDataElement).Count;
				}

				var columns = bundleCount;
				// Example with ColumnCount 10, phase A with 4 bundles and B with 13: A adds (A,0)
				// and fills 4; B adds (B,0), 17 exceeds 10, so the page gets [(A,0),(B,0)] and 7
				// columns remain; the next pass adds (B,6) and fills 7, which the final flush puts
				// on a second page. UpdateMiniTable then shows A 0-3 and B 0-5 first, and B 6-12
				// on the second page.
				while (columns > 0)
				{
					// The offset is the number of this phase's columns already placed on earlier
					// slices.
					currentGenerateParams.Add(new BuildPhaseDataIndex(buildPhaseDataElement.BuildPhase, bundleCount - columns));

					var newColumnCount = columnsCount + columns;
					// If the rest of the phase fits, it all goes onto this slice; otherwise only
					// ColumnCount - columnsCount columns fit, and the remainder carries over to
					// the next loop pass.
					if (newColumnCount <= ColumnCount)
					{
						columnsCount = newColumnCount;
						columns = 0;
					}
					else
					{
						// Draw a new patch work element in generatedPage
						columns = newColumnCount - ColumnCount;
						currentPage = GeneratePage(currentPage, currentGenerateParams, isFirstPage);
						isFirstPage = false;
						currentGenerateParams = new List<BuildPhaseDataIndex>();
						columnsCount = 0;
						// A null page means no further page could be generated, for example in
						// design mode, so the remaining columns are not shown anywhere.
						if (currentPage == null)
						{
							break;
						}
					}
				}
			}

			// The last slice is flushed; when nothing was flushed before, it stays on the base
			// page.
			if (currentGenerateParams.Any())
			{
				GeneratePage(currentPage, currentGenerateParams, isFirstPage);
			}
		}

		/// <summary>
		///    This method creates a page and therein a new breakdown element based on the given document meta data.
		/// </summary>
		/// <param name="referencePage"> The page of current generation. </param>
		/// <param name="phases"> The build phases for filling the new page. </param>
		/// <param name="isFirstPage">Indicates whether this is the first page</param>
		private Page GeneratePage(Page referencePage, List<BuildPhaseDataIndex> phases, bool isFirstPage)
		{
			// The first slice stays on this element and creates no page; returning Page makes the
			// base page the reference for the next generated page.
			if (isFirstPage)
			{
				_CurrentBuildPhases = phases;
				return Page;
			}

			// Design mode and missing pages generate nothing; the null return stops GeneratePages.
			if (DesignMode || referencePage == null || Page == null)
			{
				return null;
			}

			var elementPage = Page;
			try
			{
				// BeginUpdate and EndUpdate bracket the generation, and the finally block
				// guarantees EndUpdate even when generation throws.
				elementPage.Report.PageGenerator.BeginUpdate();
				return elementPage.Report.PageGenerator.GeneratePage(
					this,
					referencePage,
					null,
					generatedPage =>
					{
						// The clone copies the element's settings through a snapshot; the runtime
						// state is then assigned by hand: same position and size, its own slice,
						// and Data and _PatchWorkColumnData shared by reference with this element.
						var child = InMemorySnapshot.Clone<AuditPatchWorkElement>(this, _ElementResolver);
						child.Transform.Location = Transform.Location;
						child.Transform.Size = Transform.Size;
						child._CurrentBuildPhases = phases;
						child.Data = Data;
						child._PatchWorkColumnData = _PatchWorkColumnData;
						// Lets the clone's DoUpdateData call back into this element instead of
						// loading data itself.
						child._DoUpdateDataHandler = DoDataUpdateForGeneratedPage;

						generatedPage.Content.Children.Add(child);
					},
					GetDataBindings);
			}
			finally
			{
				elementPage.Report.PageGenerator.EndUpdate();
			}
		}

		/// <summary>
		///    Method to update the data of the generated page clones.
		/// </summary>
		/// <param name="child"> The child page element that will have its data updated to match the better data of this (parents's data). </param>
		private void DoDataUpdateForGeneratedPage(AuditPatchWorkElement child)
		{
			// The parent reloads at most once per Prepare because DoUpdateData clears the flag;
			// the references are then handed to the child again, because a reload replaces Data.
			if (_NeedsDataUpdate)
			{
				DoUpdateData();
			}

			if (child == null)
			{
				return;
			}

			child.Data = Data;
			child._PatchWorkColumnData = _PatchWorkColumnData;
		}

		/// <summary>
		///    Since we are not using a datasource, we need to return one with no entry for measurement report.
		/// </summary>
		private IDataBindingSource[] GetDataBindings()
		{
			return new IDataBindingSource[]
			{
				new TableDataBindingSource(DataBinding, SearchCriteriaSelector.Create(Page), RequestedMeasurementDataOnUpdate, DataSource)
			};
		}

		/// <summary>
		/// Builds a fresh MiniTableData on every render: header and fixed columns, then all rows
		/// for the row groups, then the data columns of this instance's slice, and finally hands it
		/// to the table and stores measured widths.
		/// </summary>
		private void UpdateMiniTable()
		{
			var data = new MiniTableData();

			// Cleared per render, so manual footnote symbols are reassigned from FirstFootnoteChar
			// in the order the cells are filled.
			_Footnotes.Clear();

			// Create header cells
			AddHeaderRowAndColumns(data);

			// In design mode without a slice, CreateRowGroups derives one from the audit
			// configuration, which is adopted here.
			var rowGroups = CreateRowGroups(out var buildPhasesForDesign);
			if (buildPhasesForDesign != null)
			{
				_CurrentBuildPhases = buildPhasesForDesign;
			}

			var showGroupItems = ShowGroupItems;
			// Group total rows always exist for function group grouping, follow ShowGroupTotal for
			// part grouping and never appear without grouping.
			var showGroupTotal = GroupingType == AuditFunctionGroupingType.FunctionGroup || (GroupingType == AuditFunctionGroupingType.Part && ShowGroupTotal);
			var showTotal = ShowTotal;
			// Production-number rows are only added when there are row groups and some group
			// content is visible.
			var showProdNrRows = !rowGroups.IsEmpty() && ShowProdNrRows && (showGroupItems || showGroupTotal);
			AddRows(data, rowGroups, showProdNrRows, showGroupItems, showGroupTotal, showTotal);

			// Create column cells
			if (_CurrentBuildPhases?.Any() == true)
			{
				var columnCount = 0;
				foreach (var buildPhaseIndex in _CurrentBuildPhases)
				{
					// Columns stored for this phase; the slice's offset says where this instance
					// starts in that list.
					var columnForPhase = _PatchWorkColumnData[buildPhaseIndex.BuildPhase];
					var columnOffset = buildPhaseIndex.Index;

					// Takes as many columns as the table still has room for and the phase still
					// has after its offset; with ColumnCount 10, 4 columns used and 13 stored from
					// offset 0, 6 are filled. A phase with no stored columns beyond the offset
					// fills none.
					var columnsToAdd = System.Math.Min(ColumnCount - columnCount, columnForPhase.Count - columnOffset);
					for (var col = 0; col < columnsToAdd; col++)
					{
						// Data columns were created as "Data0" onward in the header step;
						// columnCount + col picks the next unused one.
						var column = data.GetColumn(DataColumnKey + (columnCount + col));
						var columnData = columnForPhase[columnOffset + col];
						FillRows(data, column, columnData, rowGroups, showProdNrRows, showGroupItems, showGroupTotal, showTotal);
					}

					columnCount += columnsToAdd;
				}
			}

			// Render the table
			_Table.MaximumTableSize = Transform.Size;
			// The table gets the whole element size as its limit before the new data is set and
			// measured.
			_Table.TableData = data;

			var size = _Table.GetSize();

			// Save width of variable columns in case they are auto-calculated
			SaveColumnWidths(_Table.TableData);
		}

		/// <summary>
		/// Builds the row groups: function groups sorted by key outside supplier mode, or one group
		/// per part with the full function list in supplier mode. The out parameter is a slice
		/// derived from the audit configuration when design-mode rows must come from the
		/// configuration, otherwise null.
		/// </summary>
		private List<PatchWorkRowGroup> CreateRowGroups(out List<BuildPhaseDataIndex> buildPhasesForDesign)
		{
			var rowGroups = new List<PatchWorkRowGroup>();
			buildPhasesForDesign = null;

			// On designer use the audit configuration and not the existing data (indicated by a null data source)
			var useConfiguration = DesignMode
				                       && _CurrentBuildPhases?.IsEmpty() != false
				                       && !(Page is GeneratedPage);

			// The configuration is used only in design mode, when no slice is assigned yet and the
			// element is not on a generated page; otherwise rows come from loaded column data.
			if (!SupplierMode)
			{
				IDictionary<string, InsertionOrderedSet<AuditFunction>> functionGroups;
				if (!useConfiguration)
				{
					functionGroups = GetFunctionGroupsFromCurrentData();
				}
				else
				{
					buildPhasesForDesign = CreateBuildPhaseListFromAuditConfiguration();
					functionGroups = GetFunctionGroupsFromBuildPhaseList(buildPhasesForDesign);
				}

				functionGroups?.ForEach(
					entry => rowGroups.Add(new PatchWorkRowGroup(entry.Key, entry.Value)));

				// Case-insensitive ordinal sort on the key, so group order does not depend on the
				// order of the data.
				rowGroups.Sort((g1, g2) => string.Compare(g1.Key, g2.Key, StringComparison.OrdinalIgnoreCase));
			}
			else
			{
				List<AuditFunction> auditFunctions;
				if (!useConfiguration)
				{
					auditFunctions = GetAuditFunctionsFromCurrentData();
				}
				else
				{
					buildPhasesForDesign = CreateBuildPhaseListFromAuditConfiguration();
					auditFunctions = GetAuditFunctionsFromBuildPhaseList(buildPhasesForDesign);
				}

				// Parts come from the loaded data when available, otherwise straight from the
				// inspection plan; every part gets the same function list, so each part group has
				// one row per function.
				var partCaptionNames = Data != null ? Data.AuditParts : AuditHelper.GetAuditParts(this, _InspectionPlanService, _SettingsService);
				partCaptionNames.ForEach(p => rowGroups.Add(new PatchWorkRowGroup(p, auditFunctions)));
			}

			return rowGroups;
		}

		/// <summary>
		///    Since we need to display all functions that exist in all bundles, we need to find a common set of functions
		///    beforehand.
		/// </summary>
		/// <returns> Common set of audit functions for configured list of bundles </returns>
		private IDictionary<string, InsertionOrderedSet<AuditFunction>> GetFunctionGroupsFromCurrentData()
		{
			// Returns null without a slice; the caller's null-conditional ForEach then adds no
			// groups.
			if (_CurrentBuildPhases.IsNullOrEmpty())
			{
				return null;
			}

			var functionGroups = new Dictionary<string, InsertionOrderedSet<AuditFunction>>();

			// With one phase per page, only the slice's first phase supplies functions; otherwise
			// every configured phase is merged in sorted order, so all pages list the same rows.
			// The second case reads Data.Configuration and needs Data to be loaded.
			foreach (var buildPhase in InternalOneBuildPhasePerPage ? new[] { _CurrentBuildPhases.First().BuildPhase } : new SortedList<AuditBuildPhase>(Data.Configuration).ToArray())
			{
				var auditBundles = _PatchWorkColumnData[buildPhase];
				// Functions come from the phase's first column; FillPatchWorkColumnData gives all
				// columns of a phase the same function array, so one is enough. Without function
				// grouping every function falls under the empty key.
				foreach (var bundlesByFunctionGroup in (auditBundles.Any() ? auditBundles.First().AuditFunctions : new AuditFunction[0])
					.GroupBy(f => GroupingType == AuditFunctionGroupingType.FunctionGroup ? f.Group : ""))
				{
					if (!functionGroups.TryGetValue(bundlesByFunctionGroup.Key, out var functions))
					{
						functionGroups[bundlesByFunctionGroup.Key] = functions = new InsertionOrderedSet<AuditFunction>();
					}

					// The insertion-ordered set keeps first-seen order and drops functions already
					// added from another phase.
					functions.UnionWith(bundlesByFunctionGroup);
				}
			}

			return functionGroups;
		}

		/// <summary>
		/// Supplier-mode counterpart of the method above: one flat, de-duplicated function list
		/// from the same phases, or an empty list when no slice is assigned.
		/// </summary>
		internal List<AuditFunction> GetAuditFunctionsFromCurrentData()
		{
			if (_CurrentBuildPhases.IsNullOrEmpty())
			{
				return new List<AuditFunction>(0);
			}

			var functions = new InsertionOrderedSet<AuditFunction>();

			foreach (var buildPhase in InternalOneBuildPhasePerPage ? new[] { _CurrentBuildPhases.First().BuildPhase } : new SortedList<AuditBuildPhase>(Data.Configuration).ToArray())
			{
				var auditBundles = _PatchWorkColumnData[buildPhase];
				if (auditBundles.Any())
				{
					functions.UnionWith(auditBundles.First().AuditFunctions);
				}
			}

			return functions.ToList();
		}

		/// <summary>
		///    This method provides the build phases from the audit configuration. If only one build phase
		///    is shown per page, the list contains only the first configured build phase.
		/// </summary>
		/// <returns> The list of build phases or null. </returns>
		private List<BuildPhaseDataIndex> CreateBuildPhaseListFromAuditConfiguration()
		{
			// Null when no configuration exists or it has no build phases; offsets are always 0
			// because nothing has been split yet.
			var auditConfig = AuditHelper.GetAuditConfiguration(Data, Page);
			if (auditConfig == null)
			{
				return null;
			}

			var buildPhases = new SortedList<AuditBuildPhase>(auditConfig);
			if (buildPhases.IsEmpty())
			{
				return null;
			}

			return InternalOneBuildPhasePerPage
				       ? new List<BuildPhaseDataIndex>(
				                                       new[] { new BuildPhaseDataIndex(buildPhases.First(), 0) })
				       : buildPhases.Select(phase => new BuildPhaseDataIndex(phase)).ToList();
		}

		/// <summary>
		/// Design-mode counterpart of GetFunctionGroupsFromCurrentData that reads the weighted,
		/// sorted functions directly from the build phases; a null list gives an empty dictionary.
		/// </summary>
		private IDictionary<string, InsertionOrderedSet<AuditFunction>> GetFunctionGroupsFromBuildPhaseList(List<BuildPhaseDataIndex> buildPhases)
		{
			var functionGroups = new Dictionary<string, InsertionOrderedSet<AuditFunction>>();

			if (buildPhases == null)
			{
				return functionGroups;
			}

			foreach (var buildPhase in buildPhases.Select(i => i.BuildPhase))
			{
				foreach (var functionGroup in buildPhase.GetWeightedAuditFunctions(SortMode, GroupingType == AuditFunctionGroupingType.FunctionGroup)
					.GroupBy(f => GroupingType == AuditFunctionGroupingType.FunctionGroup ? f.Group : ""))
				{
					if (!functionGroups.TryGetValue(functionGroup.Key, out var functions))
					{
						functionGroups[functionGroup.Key] = functions = new InsertionOrderedSet<AuditFunction>();
					}

					functions.UnionWith(functionGroup);
				}
			}

			return functionGroups;
		}

		/// <summary>
		/// Design-mode counterpart of GetAuditFunctionsFromCurrentData; a null list gives an empty
		/// list.
		/// </summary>
		private List<AuditFunction> GetAuditFunctionsFromBuildPhaseList(List<BuildPhaseDataIndex> buildPhases)
		{
			if (buildPhases == null)
			{
				return new List<AuditFunction>(0);
			}

			var functions = new InsertionOrderedSet<AuditFunction>();

			foreach (var buildPhase in buildPhases.Select(i => i.BuildPhase))
			{
				functions.UnionWith(buildPhase.GetWeightedAuditFunctions(SortMode, GroupingType == AuditFunctionGroupingType.FunctionGroup));
			}

			return functions.ToList();
		}

		/// <summary>
		/// Creates the header row and all columns in display order: title, weight,
		/// measurement-point count, left-positioned additional properties (supplier mode only),
		/// ColumnCount data columns, then right-positioned additional properties.
		/// </summary>
		private void AddHeaderRowAndColumns(MiniTableData data)
		{
			var headerStyle = new MiniTableStyle(FontHeaderCaption, null, null, null, ContentAlignment.MiddleCenter);

			// Created first, so it is row 0, the row FillRows writes the bundle captions into.
			var headerRow = data.CreateRow(null, BoldDivider, true);

			// The bold divider follows the last visible fixed column: after the title when weight
			// and point count are both hidden, after the weight when only the point count is
			// hidden, otherwise after the point count.
			var bundleTitleColumn = data.CreateColumn(
				AutoWidthTitleColumn ? MiniTableColumnSizeBehavior.Default : MiniTableColumnSizeBehavior.Fix,
				keepAsStaticColumnWhenZeroWidth: false,
				key: TitleColumnKey,
				afterDivider: (ShowWeightColumn || ShowMPCountColumn) ? MiniTableDivider.Default : BoldDivider,
				width: AutoWidthTitleColumn ? null : (UnitValue?)TitleColumnWidth);
			// The caption names parts in supplier mode and functions otherwise.
			data[bundleTitleColumn, headerRow] = new MiniTableDataItem(ResourceHelper.Get<AuditResources>(SupplierMode ? "Part" : "Function"), headerStyle);

			var weightColumn = data.CreateColumn(MiniTableColumnSizeBehavior.Default,
				keepAsStaticColumnWhenZeroWidth: false,
				key: WeightColumnKey,
				visible: ShowWeightColumn,
				afterDivider: ShowMPCountColumn ? MiniTableDivider.Default : BoldDivider);
			data[weightColumn, headerRow] = new MiniTableDataItem(ResourceHelper.Get<AuditResources>(WeightColumnKey), headerStyle);

			var mpCountColumn = data.CreateColumn(MiniTableColumnSizeBehavior.Fit,
				keepAsStaticColumnWhenZeroWidth: false,
				key: MpCountColumnKey,
				visible: ShowMPCountColumn,
				afterDivider: BoldDivider);
			// Spaces become line breaks, so each word of the caption gets its own line in this
			// fit-to-content column.
			data[mpCountColumn, headerRow] = new MiniTableDataItem(ResourceHelper.Get<AuditResources>(MpCountColumnKey).Replace(" ", "\r\n"), headerStyle);

			// Create new columns for each additional property 
			if (SupplierMode)
			{
				AdditionalAuditProperties.Where(p => p.Position == AdditionalAuditPatchWorkPropertyPosition.Left).ForEach(
					p =>
					{
						var columnDataSizeBehavior = p.AutoColumnWidth
							                             ? MiniTableColumnSizeBehavior.Default
							                             : MiniTableColumnSizeBehavior.Fix;
						var columnWidth = !p.AutoColumnWidth ? (UnitValue?)p.ColumnWidth : null;

						// Keyed by "AdditionalData" plus the property name, the key
						// FillAdditionalColumnCells looks the column up with.
						var additionalColumn = data.CreateColumn(
							columnDataSizeBehavior,
							key: AdditionalColumnKey + p.Name,
							columnProxy: p.Name,
							afterDivider: MiniTableDivider.Default,
							keepAsStaticColumnWhenZeroWidth: p.ActsAsDividerColumn,
							visible: p.Visible,
							width: columnWidth);
						// The description is the caption when set, otherwise the property name.
						var propertyName = string.IsNullOrWhiteSpace(p.Description) ? p.Name : p.Description;
						data[additionalColumn, headerRow] = new MiniTableDataItem(propertyName, headerStyle);
					});
			}

			// Create data columns
			for (var i = 0; i < ColumnCount; i++)
			{
				// Always ColumnCount data columns, even when fewer bundles exist; unfilled ones
				// stay empty.
				_ = data.CreateColumn(MiniTableColumnSizeBehavior.Fit,
					key: DataColumnKey + i,
					columnProxy: i.ToString(),
					visible: true,
					afterDivider: MiniTableDivider.Default);
			}

			// Create new columns for each additional property 
			if (SupplierMode)
			{
				AdditionalAuditProperties.Where(p => p.Position == AdditionalAuditPatchWorkPropertyPosition.Right).ForEach(
					p =>
					{
						var columnDataSizeBehavior = p.AutoColumnWidth
							                             ? MiniTableColumnSizeBehavior.Default
							                             : MiniTableColumnSizeBehavior.Fix;
						var columnWidth = !p.AutoColumnWidth ? (UnitValue?)p.ColumnWidth : null;

						var additionalColumn = data.CreateColumn(
							columnDataSizeBehavior,
							key: AdditionalColumnKey + p.Name,
							columnProxy: p.Name,
							afterDivider: MiniTableDivider.Default,
							keepAsStaticColumnWhenZeroWidth: p.ActsAsDividerColumn,
							visible: p.Visible,
							width: columnWidth);
						var propertyName = string.IsNullOrWhiteSpace(p.Description) ? p.Name : p.Description;
						data[additionalColumn, headerRow] = new MiniTableDataItem(propertyName, headerStyle);
					});
			}
		}

		private void AddRows(MiniTableData data, List<PatchWorkRowGroup> rowGroups,
			bool showProdNrRows, bool showGroupItems, bool showGroupTotal, bool showTotal)
		{
			// Each row group contributes, in this order, an optional production-number row, one
			// row per function and a group total row; the overall total row comes last.
			foreach (var rowGroup in rowGroups)
			{
				// Add a row for the manufacturing numbers if the group has items
				if (showProdNrRows)
				{
					AddProdNrRow(data, rowGroup);
				}

				// Add a row for every audit function
				if (showGroupItems)
				{
					foreach (var function in rowGroup.Functions)
					{
						var row = AddGroupItemRow(data, rowGroup, function);

						// Add additional part related properties to the column
						if (rowGroup.IsPartGroup)
						{
							// Additional property cells are only filled for part groups, at
							// function level on item rows and at part level on the total row.
							FillAdditionalColumnCells(data, row, rowGroup, Data, function.Name);
						}
					}
				}

				// Add a row for the function group
				if (showGroupTotal)
				{
					var row = AddGroupTotalRow(data, rowGroup, showGroupItems);

					// Add additional part related properties to the column (additional style needed)
					if (rowGroup.IsPartGroup)
					{
						FillAdditionalColumnCells(data, row, rowGroup, Data, style: new MiniTableStyle(CenteredStyle, FontTotalGroupAuditGrade));
					}
				}
			}

			// Add a row for the total
			if (showTotal)
			{
				AddTotalRow(data, rowGroups);
			}
		}

		private void AddProdNrRow(MiniTableData data, PatchWorkRowGroup rowGroup)
		{
			// The production-number row is framed by bold dividers. Its caption uses the
			// "ProdNumbers" resource only when the effective range is SingleMeasurement; the
			// default Custom maps to Month, so it uses "Bundle".
			var row = data.CreateRow(BoldDivider, BoldDivider, true, ProdNrPrefix + rowGroup.Key);

			// The leading line break matches the cell texts written by FillProdNrRow.
			var title = Environment.NewLine + ResourceHelper.Get<AuditResources>("ProdNumbers");
			if (GetAutoBundleRange(SupplierMode, BundleMeasurementRange) != AuditBundleMeasurementRange.SingleMeasurement)
			{
				title = Environment.NewLine + ResourceHelper.Get<AuditResources>("Bundle");
			}
			
			data[TitleColumnKey, row] = new MiniTableDataItem(title,
				new MiniTableStyle(FontManufacturingNumber, horizontalAlignment: ContentAlignment.MiddleLeft));
		}

		/// <summary>
		/// Returns the new row index so AddRows can add property cells to the same row; only part
		/// groups get a FunctionsTooltipTag, so only their titles collect bundles later.
		/// </summary>
		private int AddGroupItemRow(MiniTableData data, PatchWorkRowGroup rowGroup, AuditFunction function)
		{
			var row = data.CreateRow(null, MiniTableDivider.Default, true, FunctionPrefix + rowGroup.Key + "_" + function);

			// First column shows the function name
			data[TitleColumnKey, row] = new MiniTableDataItem(function.Name, tag: rowGroup.IsPartGroup ? new FunctionsTooltipTag(function, rowGroup.Part) : null);

			// Second column shows the total function weight
			data[WeightColumnKey, row] = new MiniTableDataItem(function.Weight.ToString(CultureInfo.CurrentUICulture), CenteredStyle);

			// Third column shows the maximal number of measurement points of a function
			data[MpCountColumnKey, row] = new MiniTableDataItem(GetMeasurementPointColumnString(new[] { function }), CenteredStyle);

			return row;
		}

		private int AddGroupTotalRow(MiniTableData data, PatchWorkRowGroup rowGroup, bool showGroupItems)
		{
			// The divider under a group total is bold only when item rows are shown, separating
			// one group block from the next.
			var row = data.CreateRow(MiniTableDivider.Default, showGroupItems ? BoldDivider : MiniTableDivider.Default, true, GroupPrefix + rowGroup.Key);

			var totalTitleStyle = new MiniTableStyle(FontTotalGroupAuditGrade, null, null, GroupTotalBackgroundColor, ContentAlignment.MiddleLeft);
			var totalValueStyle = new MiniTableStyle(FontTotalGroupAuditGrade, null, null, GroupTotalBackgroundColor, ContentAlignment.MiddleCenter);

			// Show name of group
			data[TitleColumnKey, row] = rowGroup.IsPartGroup
				? new MiniTableDataItem(rowGroup.Name, totalTitleStyle, new FunctionsTooltipTag(rowGroup.Functions.ToArray(), rowGroup.Part, rowGroup.Name))
				: new MiniTableDataItem(rowGroup.Name + " " + ResourceHelper.Get<AuditResources>("GroupTotal_Suffix"), totalTitleStyle);

			// The weight cell stays empty but carries the total style, so the background colour
			// spans the row.
			data[WeightColumnKey, row] = new MiniTableDataItem(null, totalValueStyle);

			data[MpCountColumnKey, row] = new MiniTableDataItem(GetMeasurementPointColumnString(rowGroup.Functions), totalValueStyle);

			return row;
		}

		/// <summary>
		/// The total row sits under a bold divider; outside supplier mode its title is the audit
		/// part name once data is loaded, falling back to the generic suffix text.
		/// </summary>
		private void AddTotalRow(MiniTableData data, List<PatchWorkRowGroup> rowGroups)
		{
			var row = data.CreateRow(BoldDivider, null, true, TotalPrefix);

			var titleStyle = new MiniTableStyle(FontTotalAuditGrade, null, null, TotalBackgroundColor, ContentAlignment.MiddleLeft);

			var title = SupplierMode
				            ? ResourceHelper.Get<AuditResources>("GroupTotal_Suffix")
				            : Data?.AuditPartName ?? ResourceHelper.Get<AuditResources>("GroupTotal_Suffix");
			data[TitleColumnKey, row] = new MiniTableDataItem(title, titleStyle);

			data[WeightColumnKey, row] = new MiniTableDataItem(null, new MiniTableStyle(FontTotalAuditGrade, null, null, TotalBackgroundColor, ContentAlignment.MiddleLeft));

			// Show number of measurement points over all functions groups to add in this total row
			var strMpDisplay = !SupplierMode ? GetMeasurementPointColumnString(rowGroups.SelectMany(g => g.Functions).Distinct(f => f.Name)) : null;
			// Point counts appear in the total row only outside supplier mode, summed over the
			// functions of all groups, de-duplicated by name so a function in several groups
			// counts once.
			data[MpCountColumnKey, row] = new MiniTableDataItem(strMpDisplay, new MiniTableStyle(FontTotalAuditGrade, null, null, TotalBackgroundColor, ContentAlignment.MiddleCenter));
		}

		/// <summary>
		/// Sums, per function name, the largest nominal measurement point count of the first
		/// function with that name: functions x (counts 3 and 5), y (4) and another x (7) give 5 +
		/// 4 = 9. A sum of 0 shows "-". Max expects each function to have at least one nominal
		/// point entry.
		/// </summary>
		private static string GetMeasurementPointColumnString(IEnumerable<AuditFunction> functions)
		{
			var mpCount = functions.GroupBy(k => k.Name, v => v.NominalMeasPoints.Max(mp => mp.Count)).Sum(g => g.FirstOrDefault());
			return mpCount > 0 ? $"{mpCount}" : "-";
		}

		private void FillRows(MiniTableData data, MiniTableColumn column, PatchWorkColumnData columnData,
			List<PatchWorkRowGroup> rowGroups, bool showProdNrRows, bool showGroupItems, bool showGroupTotal, bool showTotal)
		{
			// A monthly average column closes its build phase's block with a bold divider.
			if (columnData.IsMonthlyAverageColumn)
			{
				column.AfterDivider = BoldDivider;
			}

			// Set header value of column
			var headerCellStyle = new MiniTableStyle(FontValuesHeaderCaption, null, null, null, ContentAlignment.MiddleCenter);
			// The header tooltip is only for plain bundle columns: monthly average columns,
			// gap-filled columns and columns without a bundle get none.
			var bundleCellTag = columnData.IsMonthlyAverageColumn || InternalFillGaps || columnData.BundleData is null ? null : new BundleTooltipTag(columnData.BundleData);
			data[column, 0] = new MiniTableDataItem(columnData.ColumnName, headerCellStyle, bundleCellTag);

			foreach (var rowGroup in rowGroups)
			{
				// Get correct audit value based on displayed row
				var auditBundle = columnData.GetBundle(rowGroup.Key);

				// Add display values
				if (showProdNrRows)
				{
					FillProdNrRow(data, column, rowGroup, auditBundle);
				}

				if (showGroupItems)
				{
					FillGroupItemRows(data, column, rowGroup, auditBundle);
				}

				if (showGroupTotal)
				{
					FillGroupTotalRow(data, column, rowGroup, auditBundle);
				}
			}

			// Add display values
			if (showTotal)
			{
				FillTotalRow(data, column, rowGroups, columnData);
			}
		}

		/// <summary>
		/// Writes this column's entry in the group's production-number row; null and monthly
		/// average bundles leave it empty.
		/// </summary>
		private void FillProdNrRow(MiniTableData data, MiniTableColumn column, PatchWorkRowGroup rowGroup, AuditBundleData bundle)
		{
			if (bundle is null || bundle.IsMonthlyAverageBundle)
			{
				return;
			}

			var row = data.GetRow(ProdNrPrefix + rowGroup.Key);
			if (row == null)
			{
				return;
			}

			// By default the text is bundle attribute 16; bundles whose range is not
			// SingleMeasurement show their name instead, with line breaks turned into spaces so it
			// stays on the one line after the leading break.
			var subCaption = Environment.NewLine + bundle.GetAttribute(16);

			if (bundle.Bundle.MeasurementRange != AuditBundleMeasurementRange.SingleMeasurement)
			{
				subCaption = Environment.NewLine + bundle.Bundle.Name.Replace(Environment.NewLine, " ");
			}

			data[column, row.Index] = new MiniTableDataItem(
				subCaption,
				new MiniTableStyle(FontManufacturingNumber, horizontalAlignment: ContentAlignment.MiddleLeft),
				new BundleTooltipTag(bundle, rowGroup.Key));
		}

		/// <summary>
		/// Functions of the row group are resolved by name in the bundle's own build phase, because
		/// rows may be merged from several phases; a function missing there or weighted 0 leaves
		/// its cell empty.
		/// </summary>
		private void FillGroupItemRows(MiniTableData data, MiniTableColumn column, PatchWorkRowGroup rowGroup, AuditBundleData bundle)
		{
			if (bundle is null || bundle.IsMonthlyAverageBundle)
			{
				return;
			}

			foreach (var function in rowGroup.Functions)
			{
				var auditFunction = bundle.BuildPhase.GetAuditFunction(function.Name);

				// Do not add values for functions that have weight 0 in build phase of this bundle
				if (auditFunction == null || auditFunction.Weight.IsEqualTo(0))
				{
					continue;
				}

				FillGroupItemRow(data, column, rowGroup, bundle, auditFunction);
			}
		}

		private void FillGroupItemRow(MiniTableData data, MiniTableColumn column, PatchWorkRowGroup rowGroup, AuditBundleData bundle, AuditFunction function)
		{
			// The row key must match the one AddGroupItemRow composed; without a row nothing is
			// written.
			var row = data.GetRow(FunctionPrefix + rowGroup.Key + "_" + function.Name);
			if (row == null)
			{
				return;
			}

			// For function groups Part is null; for part groups the value is specific to the row's
			// part.
			var value = bundle.GetAuditValueFor(function.Name, rowGroup.Part);
			MiniTableDataItem footnote = null;
			// Part rows always get a footnote cell first, possibly with empty text, so footnotes
			// show even without a value; a non-empty footnote also keeps the value from being
			// drawn below.
			if (rowGroup.IsPartGroup)
			{
				data[column, row.Index] = footnote = CreateFootnoteMiniTableItem(rowGroup.Part, function.Name, bundle, value);
			}

			if (value is null)
			{
				return;
			}

			// If footnote was drawn, then do not draw a value
			if (string.IsNullOrEmpty(footnote?.Text))
			{
				data[column, row.Index] = GetMiniTableItemForValue(value, true, DecimalPlacesCount, FontValues, new ValueTooltipTag(value, bundle, null, rowGroup.Part));
			}

			// check measurement point count as well - fill red, if it doesn't match
			var batchNumber = bundle.GetAttribute(6);
			// When the bundle has attribute 6, the function's nominal point count for that
			// attribute value is compared with the actual count; a mismatch gives the row's point
			// count cell the red-text style, while the value cell keeps its own style.
			if (batchNumber != null)
			{
				var nominalMeasPoint = function.GetNominalMeasPointsFor(batchNumber);
				if (nominalMeasPoint.HasValue
				    && value.ActualMeasPoints != nominalMeasPoint)
				{
					data[MpCountColumnKey, row.Index].Style = RedCellStyle;
				}
			}

			// Register bundle in function tag of the title column
			if (data[TitleColumnKey, row.Index]?.Tag is FunctionsTooltipTag functionTag)
			{
				// Only reached with a value, so the title's tag collects the bundles that produced
				// a value for this row.
				functionTag.AddBundle(bundle);
			}
		}

		/// <summary>
		/// Writes one cell per additional property that has a column in this table and a value for
		/// the part; auditFunction selects the function-level property and is null for the part
		/// total row. A missing column or property leaves the cell empty.
		/// </summary>
		private void FillAdditionalColumnCells(MiniTableData data, int row, PatchWorkRowGroup rowGroup, AuditDataObject auditData, string auditFunction = null, MiniTableStyle style = null)
		{
			foreach (var additionalProperty in AdditionalAuditProperties)
			{
				var column = data.GetColumn(AdditionalColumnKey + additionalProperty.Name);
				if (column is null)
				{
					continue;
				}

				AuditDataObject.AdditionalAuditProperties propertyList = null;
				var property = auditData?.GetPropertyFor(rowGroup.Part, additionalProperty, auditFunction, out propertyList);
				if (property == null)
				{
					continue;
				}

				// The style falls back to centered on the first written property and then stays
				// the same for the remaining ones.
				style = style ?? CenteredStyle;
				data[column, row] = new MiniTableDataItem(property.GetStringValue(), style, new PropertyTooltipTag(propertyList, property));
			}
		}

		private void FillGroupTotalRow(MiniTableData data, MiniTableColumn column, PatchWorkRowGroup rowGroup, AuditBundleData bundle)
		{
			var row = data.GetRow(GroupPrefix + rowGroup.Key);
			if (row == null)
			{
				return;
			}

			AuditValue value = null;
			if (bundle != null)
			{
				// Monthly average bundles already hold a value per group; its status is recomputed
				// against the bundle's build phase.
				if (bundle.IsMonthlyAverageBundle)
				{
					value = bundle.GetAuditValueFor(rowGroup.Key);
					value?.UpdateStatus(bundle.BuildPhase);
				}
				else
				{
					// Only include total weights greater than zero because weight zero functions are not rendered
					var actualBundleFunctions = rowGroup.Functions.Select(f => bundle.BuildPhase.GetAuditFunction(f.Name)).Where(f => f != null && f.IsWeighted);

					// Only functions that exist and are weighted in the bundle's phase count
					// toward the total, matching item rows, which skip weight-zero functions.
					value = rowGroup.IsPartGroup
						? bundle.GetGroupedAuditValueFor(actualBundleFunctions, rowGroup.Part)
						: bundle.GetGroupedAuditValueFor(actualBundleFunctions, rowGroup.FunctionGroup);
				}
			}

			MiniTableDataItem footnote = null;
			if (rowGroup.IsPartGroup)
			{
				// The footnote is looked up with the part name as row name; with a null bundle it
				// is looked up without a bundle name.
				data[column, row.Index] = footnote = CreateFootnoteMiniTableItem(rowGroup.Part, rowGroup.Part.Name, bundle, value);
			}

			if (value == null)
			{
				return;
			}

			// If footnote was drawn, then do not draw a value
			if (string.IsNullOrEmpty(footnote?.Text))
			{
				// Monthly average cells follow ColorMonthlyAverage, other group totals follow
				// ColorGroupAuditGrade.
				var color = bundle.IsMonthlyAverageBundle && ColorMonthlyAverage || !bundle.IsMonthlyAverageBundle && ColorGroupAuditGrade;
				// Part totals get a value tooltip listing their functions, function group totals a
				// bundle tooltip, monthly average totals none.
				object tag = null;
				if (rowGroup.IsPartGroup)
				{
					tag = new ValueTooltipTag(value, bundle, rowGroup.Functions.Select(f => f.Name).ToArray(), rowGroup.Part);
				}
				else if (!bundle.IsMonthlyAverageBundle)
				{
					tag = new BundleTooltipTag(bundle, rowGroup.Key);
				}

				data[column, row.Index] = GetMiniTableItemForValue(value, color, DecimalPlacesCount, FontGroupValues, tag);
			}

			// Register bundle in function tag of title column
			if (data[TitleColumnKey, row.Index]?.Tag is FunctionsTooltipTag functionTag)
			{
				functionTag.AddBundle(bundle);
			}
		}

		/// <summary>
		/// Fills the single total cell of this column; the computation depends on the column kind
		/// and grouping, and in function group mode with gap filling no branch matches, so the cell
		/// stays empty.
		/// </summary>
		private void FillTotalRow(MiniTableData data, MiniTableColumn column, IEnumerable<PatchWorkRowGroup> rowGroups, PatchWorkColumnData columnData)
		{
			var row = data.GetRow(TotalPrefix);
			if (row == null)
			{
				return;
			}

			if (columnData.IsMonthlyAverageColumn)
			{
				// Averages the stored per-group values of the monthly average bundles over all row
				// groups; groups without a bundle or value are dropped by FilterNull, and the
				// column name is passed along with the average.
				var monthlyAverage = AverageAuditValue.CreateFrom(rowGroups.Select(g => columnData.GetBundle(g.FunctionGroup)?.GetAuditValueFor(g.FunctionGroup)).FilterNull(), columnData.ColumnName);
				monthlyAverage?.UpdateStatus(columnData.BuildPhase);

				data[column, row.Index] = GetMiniTableItemForValue(monthlyAverage, ColorTotalAuditGrade, FinalGradeDecimalPlacesCount, FontTotalAuditGrade);
			}
			else
			{
				if (GroupingType == AuditFunctionGroupingType.Part)
				{
					var bundle = columnData.BundleData;
					// Part grouping averages the part totals; the status is then recomputed
					// against the column bundle's build phase.
					var total = AverageAuditValue.CreateFrom(rowGroups.Select(g => bundle?.GetGroupedAuditValueFor(g.Functions, g.Part)).FilterNull());
					total?.UpdateStatus(bundle.BuildPhase);
					data[column, row.Index] = GetMiniTableItemForValue(total, ColorTotalAuditGrade, FinalGradeDecimalPlacesCount, FontTotalAuditGrade);
				}
				else if (GroupingType == AuditFunctionGroupingType.None)
				{
					var bundle = columnData.BundleData;
					// Without grouping, the total averages the values the bundle returns for each
					// row group's function list.
					var total = AverageAuditValue.CreateFrom(rowGroups.Select(g => bundle?.GetAuditValueFor(g.Functions, g.Part)).FilterNull());
					total?.UpdateStatus(bundle.BuildPhase);
					data[column, row.Index] = GetMiniTableItemForValue(total, ColorTotalAuditGrade, FinalGradeDecimalPlacesCount, FontTotalAuditGrade);
				}
				else if (GroupingType == AuditFunctionGroupingType.FunctionGroup && !FillGaps)
				{
					var bundle = columnData.BundleData;
					// Function group mode averages the bundle's per-group averages.
					var groupTotals = bundle.GetFunctionGroupAverages(false);
					var totalAverage = AverageAuditValue.CreateFrom(groupTotals?.Values);
					totalAverage?.UpdateStatus(bundle.BuildPhase);
					data[column, row.Index] = GetMiniTableItemForValue(totalAverage, ColorTotalAuditGrade, FinalGradeDecimalPlacesCount, FontTotalAuditGrade);
				}
			}
		}

		/// <summary>
		/// Turns an audit value into a cell: null gives no item, colouring picks the green, yellow
		/// or red style by status, and any other status keeps the plain centered style.
		/// </summary>
		private MiniTableDataItem GetMiniTableItemForValue(AuditValue value, bool colored, int decimalPlaces, FontStyle font, object tag = null)
		{
			if (value == null)
			{
				return null;
			}

			var itemStyle = new MiniTableStyle(font, null, null, null, ContentAlignment.MiddleCenter);

			if (colored)
			{
				switch (value.Status)
				{
				case AuditValueStatus.Green:
					itemStyle = new MiniTableStyle(font, null, GreenTextColor, GreenBackgroundColor, ContentAlignment.MiddleCenter);
					break;
				case AuditValueStatus.Yellow:
					itemStyle = new MiniTableStyle(font, null, YellowTextColor, YellowBackgroundColor, ContentAlignment.MiddleCenter);
					break;
				case AuditValueStatus.Red:
					itemStyle = new MiniTableStyle(font, null, RedTextColor, RedBackgroundColor, ContentAlignment.MiddleCenter);
					break;
				}
			}
			// Average deviation grades append the out-of-tolerance count, right-aligned in 3
			// characters without decimals, so a text 12.5 with 3 becomes "12.5 |  3"; other grades
			// are capped at MaxAuditValue, so a value of 130 with the default 100 shows ">100", or
			// "<-100" when negative.
			var itemText = AuditValue.ConvertToString(value.DisplayValue, decimalPlaces);

			if (value.AuditGradeType == AuditGradeType.AverageDeviation)
			{
				double outOfTolerance = value.OutOfTolerance;
				// Averaged values carry their own out-of-tolerance figure, which replaces the
				// plain one.
				if (value is AverageAuditValue averageValue)
				{
					outOfTolerance = averageValue.OutOfToleranceValue;
				}

				itemText += string.Format(" |{0,3:0}", outOfTolerance);
			}
			else if (value.Value > MaxAuditValue)
			{
				itemText = (value.IsNegative ? "<-" : ">") + MaxAuditValue;
			}

			return new MiniTableDataItem(itemText, itemStyle, tag);
		}

		/// <summary>
		/// Builds the footnote cell for a part row; null Data gives no item, which the callers
		/// treat like an empty footnote.
		/// </summary>
		private MiniTableDataItem CreateFootnoteMiniTableItem(PathInformation part, string rowName, AuditBundleData bundle, AuditValue value = null)
		{
			if (Data == null)
			{
				return null;
			}

			// Get the footnote property of this row for the processed part
			var footnote = Data.GetFootnoteProperty(part, rowName, bundle?.Name, out var attributes);
			var footnoteValue = footnote.GetStringValue();

			// Replace footnote with internal unicode character matching the footnote 
			if (!string.IsNullOrEmpty(footnoteValue))
			{
				var footnotes = new List<string>();
				// Each comma-separated code gets a symbol once per render: special codes use their
				// fixed symbol, other codes get consecutive characters from FirstFootnoteChar.
				// With "x" and "A" registered, the count is 2 and one entry is special, so a new
				// code "B" gets FirstFootnoteChar + 1 while "A" had + 0.
				foreach (var f in footnoteValue.Split(','))
				{
					if (!_Footnotes.TryGetValue(f, out var converted))
					{
						// First, use the custom key values for the audit
						if (SpecialFootnotes.TryGetValue(f, out var specialFootnote))
						{
							_Footnotes[f] = specialFootnote;
						}
						else
						{
							var manualFootnoteIndex = _Footnotes.Count - SpecialFootnotes.Keys.Intersect(_Footnotes.Keys, StringComparer.OrdinalIgnoreCase).Count();
							_Footnotes[f] = ((char)(FirstFootnoteChar + manualFootnoteIndex)).ToString();
						}

						converted = _Footnotes[f];
					}

					footnotes.Add(converted);
				}

				// The symbols are sorted and joined without separators, so within one render the
				// same codes give the same text regardless of their order in the property.
				footnoteValue = string.Join("", footnotes.OrderBy(f => f));
			}

			var style = new MiniTableStyle(FontFootnotes, null, null, null, ContentAlignment.MiddleCenter);
			// Cells without a value get the footnote property's tooltip, cells with one the value
			// tooltip.
			var tag = (object)(value is null ? new PropertyTooltipTag(attributes, footnote) : new ValueTooltipTag(value, bundle));

			return new MiniTableDataItem(footnoteValue, style, tag);
		}

		/// <summary>
		/// Copies the measured widths of auto-sized columns back into the settings, so switching
		/// automatic width off keeps the width last rendered; additional property columns only
		/// exist in supplier mode.
		/// </summary>
		private void SaveColumnWidths(MiniTableData data)
		{
			if (AutoWidthTitleColumn)
			{
				TitleColumnWidth = data.GetWidth(TitleColumnKey);
			}

			if (!SupplierMode)
			{
				return;
			}

			AdditionalAuditProperties.Where(p => p.AutoColumnWidth)
				.ForEach(p => p.ColumnWidth = data.GetWidth(AdditionalColumnKey + p.Name));
		}

		#region Overrides

		/// <summary>
		/// Resets runtime state, loads the audit data and splits the bundle columns into page
		/// slices; clones skip all of this.
		/// </summary>
		public override void Prepare()
		{
			base.Prepare();

			// No updates for clones are needed, since the parent will do this for us
			if (Page is GeneratedPage)
			{
				return;
			}

			// Marks the data stale, so the next DoUpdateData, on this element or through a clone,
			// reloads it.
			_NeedsDataUpdate = true;
			_PatchWorkColumnData = new MultiDictionary<AuditBuildPhase, PatchWorkColumnData>();
			_CurrentBuildPhases = null;
			Data = AuditHelper.GetAuditDataObject(this, _InspectionPlanService, _SearchCriteriaManager, _RawDataService, _MeasurementService, _SettingsService, false);
			// The page split uses the build phase data from this load, before any column data is
			// stored, and counts columns the same way FillPatchWorkColumnData later stores them.
			GeneratePages(GetBuildPhaseData(Data));
		}

		protected override void DoUpdateData()
		{
			base.DoUpdateData();

			// Draw new pages for generated page clones
			if (Page is GeneratedPage)
			{
				// Clones reload nothing themselves; the handler lets the parent reload if needed
				// and copies its references into the clone.
				_DoUpdateDataHandler?.Invoke(this);

				return;
			}

			// This method will be called sometimes even if we currently don't have to update our data
			// In such cases, the data is not reloaded
			if (DesignMode || _NeedsDataUpdate)
			{
				// Cleared in place rather than replaced, so clones holding the same dictionary see
				// the refilled columns.
				_PatchWorkColumnData.Clear();
				Data = AuditHelper.GetAuditDataObject(this, _InspectionPlanService, _SearchCriteriaManager, _RawDataService, _MeasurementService, _SettingsService, true);
				FillPatchWorkColumnData(GetBuildPhaseData(Data));
				_NeedsDataUpdate = false;
			}

			// In design mode without audits the slice is dropped, so the next render builds rows
			// from the configuration.
			if (DesignMode)
			{
				if (Data == null || Data.Audits.IsEmpty())
				{
					// This could have been set in the last Prepare. But this could be a design mode update between two renders.
					// So keep the audit configuration for now until the first rendering iteration.
					// After the first Prepare, the configuration will not be used any more.
					_CurrentBuildPhases = null;
				}
			}
		}

		/// <summary>
		/// Collects the build phases that have measurements, sorted, and asks the data object for
		/// per-phase bundle data; in design mode without measurements it falls back to the
		/// configured phases and flags the result as not actual data.
		/// </summary>
		private List<AuditBuildPhaseData> GetBuildPhaseData(AuditDataObject data)
		{
			if (data == null)
			{
				return null;
			}

			var buildPhases = new SortedList<AuditBuildPhase>(data.GetBuildPhasesWithMeasurements());
			var actualData = true;

			if (DesignMode && buildPhases.IsEmpty())
			{
				buildPhases = new SortedList<AuditBuildPhase>(data.Configuration);
				actualData = false;
			}

			// Custom is passed on as Month.
			var bundleMeasurementRange = GetAutoBundleRange(SupplierMode, BundleMeasurementRange);

			return data.CreateBuildPhaseData(buildPhases, bundleMeasurementRange, InternalShowMonthlyAverage, UsePreviousMonthlyAverage, actualData);
		}

		/// <summary>
		/// Stores one column per bundle, or per function group bundle when gaps are filled, in
		/// phase order; the weighted function list is computed once per phase and shared by all its
		/// columns.
		/// </summary>
		private void FillPatchWorkColumnData(List<AuditBuildPhaseData> buildPhaseData)
		{
			if (buildPhaseData == null)
			{
				return;
			}

			foreach (var buildPhase in buildPhaseData)
			{
				var auditFunctions = buildPhase.BuildPhase.GetWeightedAuditFunctions(SortMode, GroupingType == AuditFunctionGroupingType.FunctionGroup).ToArray();

				if (InternalFillGaps)
				{
					foreach (var functionGroupBundle in AuditHelper.GetAuditBundlesByFunctionGroupAndFillGaps(buildPhase))
					{
						_PatchWorkColumnData.Add(buildPhase.BuildPhase, PatchWorkColumnData.CreateGroupedColumn(buildPhase, functionGroupBundle, auditFunctions));
					}
				}
				else
				{
					foreach (var bundleData in buildPhase.Bundles)
					{
						_PatchWorkColumnData.Add(buildPhase.BuildPhase, PatchWorkColumnData.CreateColumn(buildPhase, bundleData, auditFunctions));
					}
				}
			}
		}

		/// <summary>
		/// Custom maps to Month and every other range is returned unchanged.
		/// </summary>
		private static AuditBundleMeasurementRange GetAutoBundleRange(bool supplierMode, AuditBundleMeasurementRange bundleMeasurementRange)
		{
			var internalBundleMeasurementRange = AuditBundleMeasurementRange.Month;
			if (bundleMeasurementRange != AuditBundleMeasurementRange.Custom)
			{
				internalBundleMeasurementRange = bundleMeasurementRange;
			}

			return internalBundleMeasurementRange;
		}

		/// <summary>
		/// Publishes the audit system variables to the report, then runs a one-time settings
		/// conversion for files older than 6.4; the conversion branches on SupplierMode, which
		/// reads Page, so it runs here once the element has a parent.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();

			if (Page?.Report != null)
			{
				AuditSystemVars.PublishSystemVars(Page.Report);
			}

			// Nothing to convert for new elements, current files or a repeated call, because the
			// version is cleared at the end.
			if (_DeserializedVersion is null || _DeserializedVersion >= new Version(6, 4))
			{
				return;
			}

			if (SupplierMode)
			{
				GroupFunctions = true;
				ColorGroupAuditGrade = true;

				// Separate part information from group total off
				ShowGroupItems = false;

				// Total audit grade across parts/functions is no longer interesting
				ShowTotal = false;

				// Make value styles copies of Font
				FontGroupValues = FontValues;
				// Order matters: the group total font takes the old Font before Font and
				// FontValues are reset to the table default.
				FontTotalGroupAuditGrade = Font;
				FontValues = Font = MiniTable.DefaultFont;

				// Somehow widen the columns
				SortMode = AuditFunctionSortType.Name;
				ShowWeightColumn = false;

				// Disable background for total line
				GroupTotalBackgroundColor = Colors.Transparent;
			}
			else
			{
				// Outside supplier mode group totals are switched on, and with function grouping
				// the sort becomes custom and the weight column is hidden.
				ShowGroupTotal = true;

				if (GroupFunctions)
				{
					SortMode = AuditFunctionSortType.Custom;
					ShowWeightColumn = false;
				}
			}

			// Clear version to indicate that all conversion code has been run
			_DeserializedVersion = null;
		}

		protected override void OnChanged([CallerMemberName] string propertyName = null)
		{
			// Keeps the table's size limit in step with the element size.
			base.OnChanged(propertyName);

			if (propertyName == "Size")
			{
				_Table.MaximumTableSize = Transform.Size;
			}
		}

		internal void RaiseChangeEvent()
		{
			OnChanged();
		}

		/// <summary>
		/// Writes every setting as a named child element; Deserialize reads them back by the same
		/// names, and additional properties are nested as "Property" nodes.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);
			node.WriteEnumElement(nameof(SortMode), SortMode);
			node.WriteIntegerElement(nameof(ColumnCount), ColumnCount);
			node.PushNode(nameof(Font));
			Font.Serialize(node);
			node.PopNode();
			node.WriteBooleanElement(nameof(ShowWarning), ShowWarning);
			node.WriteBooleanElement(nameof(ShowMPCountColumn), ShowMPCountColumn);
			node.WriteBooleanElement(nameof(ShowMonthlyAverage), ShowMonthlyAverage);
			node.WriteBooleanElement(nameof(GroupFunctions), GroupFunctions);
			node.WriteBooleanElement(nameof(ShowWeightColumn), ShowWeightColumn);
			node.WriteBooleanElement(nameof(ShowGroupItems), ShowGroupItems);
			node.WriteBooleanElement(nameof(ShowGroupTotal), ShowGroupTotal);
			node.WriteBooleanElement(nameof(ShowTotal), ShowTotal);
			node.WriteBooleanElement(nameof(AutoWidthTitleColumn), AutoWidthTitleColumn);
			node.WriteSerializableElement(nameof(TitleColumnWidth), TitleColumnWidth);
			node.WriteBooleanElement(nameof(FillGaps), FillGaps);
			node.WriteIntegerElement(nameof(DecimalPlacesCount), DecimalPlacesCount);
			node.WriteIntegerElement(nameof(FinalGradeDecimalPlacesCount), FinalGradeDecimalPlacesCount);
			node.WriteBooleanElement(nameof(UsePreviousMonthlyAverage), UsePreviousMonthlyAverage);
			node.WriteIntegerElement(nameof(MaxAuditValue), MaxAuditValue);
			node.PushNode(nameof(Font));
			Font.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontValues));
			FontValues.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontFootnotes));
			FontFootnotes.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontTotalAuditGrade));
			FontTotalAuditGrade.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontTotalGroupAuditGrade));
			FontTotalGroupAuditGrade.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontGroupValues));
			FontGroupValues.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontManufacturingNumber));
			FontManufacturingNumber.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontHeaderCaption));
			FontHeaderCaption.Serialize(node);
			node.PopNode();
			node.PushNode(nameof(FontValuesHeaderCaption));
			FontValuesHeaderCaption.Serialize(node);
			node.PopNode();
			node.WriteSerializableElement(nameof(Padding), Padding);
			node.WriteBooleanElement(nameof(ColorTotalAuditGrade), ColorTotalAuditGrade);
			node.WriteBooleanElement(nameof(ColorGroupAuditGrade), ColorGroupAuditGrade);
			node.WriteBooleanElement(nameof(ColorMonthlyAverage), ColorMonthlyAverage);
			node.WriteColorElement(nameof(GroupTotalBackgroundColor), GroupTotalBackgroundColor);
			node.WriteColorElement(nameof(TotalBackgroundColor), TotalBackgroundColor);
			node.WriteColorElement(nameof(RedBackgroundColor), RedBackgroundColor);
			node.WriteColorElement(nameof(YellowBackgroundColor), YellowBackgroundColor);
			node.WriteColorElement(nameof(GreenBackgroundColor), GreenBackgroundColor);
			node.WriteColorElement(nameof(RedTextColor), RedTextColor);
			node.WriteColorElement(nameof(YellowTextColor), YellowTextColor);
			node.WriteColorElement(nameof(GreenTextColor), GreenTextColor);
			node.WriteBooleanElement(nameof(OneBuildPhasePerPage), OneBuildPhasePerPage);
			node.PushNode("AdditionalAuditProperties");
			foreach (var p in AdditionalAuditProperties)
			{
				node.PushNode("Property");
				p.Serialize(node);
				node.PopNode();
			}

			node.PopNode();

			node.WriteEnumElement(nameof(BundleMeasurementRange), BundleMeasurementRange);
		}

		/// <summary>
		/// Handles one child node per call and returns false for unknown names. Cases that assign
		/// the backing field skip the setter and its change notification; the others go through the
		/// public setters.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
			case nameof(UsePreviousMonthlyAverage):
				_UsePreviousMonthlyAverage = node.ReadBooleanElement();
				return true;
			case nameof(SortMode):
				_SortMode = node.ReadEnumElement<AuditFunctionSortType>();
				return true;
			case nameof(ColumnCount):
				_ColumnCount = node.ReadIntegerElement();
				return true;
			case nameof(DecimalPlacesCount):
				_DecimalPlacesCount = node.ReadIntegerElement();
				return true;
			case nameof(FinalGradeDecimalPlacesCount):
				_FinalGradeDecimalPlacesCount = node.ReadIntegerElement();
				return true;
			case nameof(MaxAuditValue):
				_MaxAuditValue = node.ReadIntegerElement();
				return true;
			case nameof(ShowWarning):
				_ShowWarning = node.ReadBooleanElement();
				return true;
			case nameof(ShowMonthlyAverage):
				_ShowMonthlyAverage = node.ReadBooleanElement();
				return true;
			case nameof(ShowMPCountColumn):
				_ShowMpCountColumn = node.ReadBooleanElement();
				return true;
			case nameof(GroupFunctions):
				GroupFunctions = node.ReadBooleanElement();
				return true;
			case nameof(ShowWeightColumn):
				_ShowWeightColumn = node.ReadBooleanElement();
				return true;
			case nameof(ShowGroupItems):
				ShowGroupItems = node.ReadBooleanElement();
				return true;
			case nameof(ShowGroupTotal):
				ShowGroupTotal = node.ReadBooleanElement();
				return true;
			case nameof(ShowTotal):
				ShowTotal = node.ReadBooleanElement();
				return true;
			case nameof(AutoWidthTitleColumn):
				_AutoWidthTitleColumn = node.ReadBooleanElement();
				return true;
			case nameof(TitleColumnWidth):
				_TitleColumnWidth = node.ReadSerializableElement<UnitValue>();
				return true;
			case nameof(FillGaps):
				FillGaps = node.ReadBooleanElement();
				return true;
			case nameof(Font):
				Font = FontStyle.Deserialize(node);
				return true;
			case nameof(FontValues):
				FontValues = FontStyle.Deserialize(node);
				return true;
			case nameof(FontFootnotes):
				FontFootnotes = FontStyle.Deserialize(node);
				return true;
			// "LargeFont", "SmallFont" and "FontHeaderCaptionSmall" are read as aliases of the
			// current font names.
			case "LargeFont":
			case nameof(FontTotalAuditGrade):
				FontTotalAuditGrade = FontStyle.Deserialize(node);
				return true;
			case nameof(FontTotalGroupAuditGrade):
				FontTotalGroupAuditGrade = FontStyle.Deserialize(node);
				return true;
			case nameof(FontGroupValues):
				FontGroupValues = FontStyle.Deserialize(node);
				return true;
			case "SmallFont":
			case nameof(FontManufacturingNumber):
				FontManufacturingNumber = FontStyle.Deserialize(node);
				return true;
			case nameof(FontHeaderCaption):
				FontHeaderCaption = FontStyle.Deserialize(node);
				return true;
			case "FontHeaderCaptionSmall":
			case nameof(FontValuesHeaderCaption):
				FontValuesHeaderCaption = FontStyle.Deserialize(node);
				return true;
			case nameof(Padding):
				Padding = node.ReadSerializableElement<UnitSize>();
				return true;
			case nameof(ColorTotalAuditGrade):
				ColorTotalAuditGrade = node.ReadBooleanElement();
				return true;
			case nameof(ColorMonthlyAverage):
				ColorMonthlyAverage = node.ReadBooleanElement();
				return true;
			case nameof(ColorGroupAuditGrade):
				ColorGroupAuditGrade = node.ReadBooleanElement();
				return true;
			case nameof(GroupTotalBackgroundColor):
				GroupTotalBackgroundColor = node.ReadColorElement();
				return true;
			case nameof(TotalBackgroundColor):
				TotalBackgroundColor = node.ReadColorElement();
				return true;
			case nameof(GreenBackgroundColor):
				GreenBackgroundColor = node.ReadColorElement();
				return true;
			case nameof(YellowBackgroundColor):
				YellowBackgroundColor = node.ReadColorElement();
				return true;
			case nameof(RedBackgroundColor):
				RedBackgroundColor = node.ReadColorElement();
				return true;
			case nameof(GreenTextColor):
				GreenTextColor = node.ReadColorElement();
				return true;
			case nameof(YellowTextColor):
				YellowTextColor = node.ReadColorElement();
				return true;
			case nameof(RedTextColor):
				RedTextColor = node.ReadColorElement();
				return true;
			case nameof(OneBuildPhasePerPage):
				OneBuildPhasePerPage = node.ReadBooleanElement();
				return true;
			case "AdditionalAuditProperties":
				// Each child node is deserialised as one property, and the resulting list replaces
				// the current one.
				var properties = node.ReadNodes().Select(
					propertyNode => propertyNode.Deserialize<AdditionalAuditPatchWorkProperty>());
				AdditionalAuditProperties = new AdditionalAuditPatchWorkPropertyList(properties);
				return true;
			case nameof(BundleMeasurementRange):
				_BundleMeasurementRange = node.ReadEnumElement<AuditBundleMeasurementRange>();
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Keeps the version for OnParentSet and applies the upgrades that do not need the page, in
		/// ascending threshold order.
		/// </summary>
		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);
			_DeserializedVersion = version;

			if (version < new Version(3, 8))
			{
				// Files before 3.8 get the multi-characteristic binding type also named in the
				// class's DataBindingCondition attribute.
				DataBinding.MultiType = MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics;
			}

			// Upgrade of old layout to seperate value and title fonts
			if (version < new Version(5, 8))
			{
				// Files before 5.8 take the monthly average flag from ShowGroupItems and the value
				// font from the general font.
				ShowMonthlyAverage = ShowGroupItems;
				FontValues = Font;
			}

			// Upgrade of old layout to seperate group totals from group fonts
			if (version < new Version(6, 4))
			{
				// Files before 6.4 copy the group total font into the separate group value font.
				FontGroupValues = FontTotalGroupAuditGrade;
			}
		}

		/// <summary>
		/// Arranges the property grid: composite groups and explicit positions for the General
		/// category, then the Appearance groups, and finally removes editors that do not apply to
		/// the current mode.
		/// </summary>
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);
			// Supplier mode is read from the page only, without loaded data.
			var IsSupplierMode = AuditHelper.GetSupplierMode(null, Page);
			propertyDescriptors["BundleMeasurementRange"].EditorProperties.Position = 1;
			// Positions count up from here, so the first group gets 10; the counter is later reset
			// to 19 and 29 to place the Appearance groups at 20 to 23 and Padding at 30.
			var position = 9;

			// new categories created to group related properties//
			var funcCat = new PropertyDescriptor("AuditFunctions_Group")
			{
				Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.AuditFunctions_Group"),
				Description = ResourceHelper.Get<AuditPatchWorkElement>("ShowGroupItems"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute("ShowGroupItems", "SortMode", "Font", "FontValues")
				{
					Position = ++position,
					GroupProperty = "ShowGroupItems",
					CollapseChildrenByDefault = true,
					SortChildren = false
				}
			};

			var monthAvgCat = new PropertyDescriptor("MonthlyAverage_Group")
			{
				Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.MonthlyAverage_Group"),
				Description = ResourceHelper.Get<AuditPatchWorkElement>("ShowMonthlyAverage"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute("ShowMonthlyAverage", "ColorMonthlyAverage", "UsePreviousMonthlyAverage")
				{
					Position = ++position,
					GroupProperty = "ShowMonthlyAverage",
					CollapseChildrenByDefault = true, SortChildren = false
				}
			};

			propertyDescriptors.Add(funcCat);
			propertyDescriptors.Add(monthAvgCat);

			if (IsSupplierMode)
			{
				var groupCat = new PropertyDescriptor("GroupFunctions_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.GroupByPart_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("GroupByPart_Group"),
					Category = WellKnownCategories.General,
					EditorProperties = new CompositeEditorPropertyAttribute("ShowGroupTotal", "GroupTotalBackgroundColor", "FontTotalGroupAuditGrade", "FontGroupValues", "ColorGroupAuditGrade")
					{
						Position = ++position,
						GroupProperty = "ShowGroupTotal",
						CollapseChildrenByDefault = true,
						SortChildren = false

					}
				};
				propertyDescriptors.Add(groupCat);
			}
			else
			{
				var groupCat = new PropertyDescriptor("GroupFunctions_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.GroupByFunctionGroup_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("GroupByFunctionGroup_Group"),
					Category = WellKnownCategories.General,
					EditorProperties = new CompositeEditorPropertyAttribute("GroupFunctions", "GroupTotalBackgroundColor", "FontTotalGroupAuditGrade", "FontGroupValues", "ColorGroupAuditGrade", monthAvgCat.PropertyName, "FillGaps")
					{
						Position = ++position,
						GroupProperty = "GroupFunctions",
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				};
				propertyDescriptors.Add(groupCat);
			}

			// The descriptions switch to part wording in supplier mode.
			propertyDescriptors["GroupTotalBackgroundColor"].Description = IsSupplierMode ? ResourceHelper.Get<AuditPatchWorkElement>("GroupTotalBackgroundColorForPart") : ResourceHelper.Get<AuditPatchWorkElement>("GroupTotalBackgroundColor");
			propertyDescriptors["FontTotalGroupAuditGrade"].Description = IsSupplierMode ? ResourceHelper.Get<AuditPatchWorkElement>("FontTotalGroupAuditGradeForPart") : ResourceHelper.Get<AuditPatchWorkElement>("FontTotalGroupAuditGrade");

			var totalCat = new PropertyDescriptor("Total_Group")
			{
				Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.Total_Group"),
				Description = ResourceHelper.Get<AuditPatchWorkElement>("ShowTotal"),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute("ShowTotal", "TotalBackgroundColor", "FontTotalAuditGrade", "ColorTotalAuditGrade")
				{
					Position = ++position,
					GroupProperty = "ShowTotal",
					CollapseChildrenByDefault = true,
					SortChildren = false
				}
			};
			propertyDescriptors.Add(totalCat);

			propertyDescriptors["ColumnCount"].EditorProperties.Position = ++position;
			propertyDescriptors["ShowMPCountColumn"].EditorProperties.Position = ++position;
			propertyDescriptors["ShowWeightColumn"].EditorProperties.Position = ++position;
			propertyDescriptors["AdditionalAuditProperties"].EditorProperties.Position = ++position;
			propertyDescriptors["OneBuildPhasePerPage"].EditorProperties.Position = ++position;
			propertyDescriptors["ShowWarning"].EditorProperties.Position = ++position;
			propertyDescriptors["MaxAuditValue"].EditorProperties.Position = ++position;

			propertyDescriptors.Add(
				new PropertyDescriptor("DecimalPlaces_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.DecimalPlacesCount"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("DecimalPlacesCount"),
					Category = WellKnownCategories.General,
					EditorProperties = new CompositeEditorPropertyAttribute("DecimalPlacesCount", "FinalGradeDecimalPlacesCount")
					{
						Position = ++position,
						GroupProperty = "DecimalPlacesCount",
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				});

			propertyDescriptors.Add(
				new PropertyDescriptor("TitleColumnWidth_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.TitleColumnWidth_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("AutoWidthTitleColumn"),
					Category = propertyDescriptors["TitleColumnWidth"].Category,
					EditorProperties = new CompositeEditorPropertyAttribute("AutoWidthTitleColumn", "TitleColumnWidth")
					{
						Position = ++position,
						CollapseChildrenByDefault = false,
						SortChildren = false
					}
				});

			position = 19;

			propertyDescriptors.Add(
				new PropertyDescriptor("Font_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.Font"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("Font"),
					Category = WellKnownCategories.Appearance,
					EditorProperties = new CompositeEditorPropertyAttribute("FontHeaderCaption", "FontValuesHeaderCaption", "FontManufacturingNumber", "FontFootnotes")
					{
						Position = ++position,
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				});

			propertyDescriptors.Add(
				new PropertyDescriptor("GreenRange_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.GreenRange_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("GreenBackgroundColor"),
					Category = WellKnownCategories.Appearance,
					EditorProperties = new CompositeEditorPropertyAttribute("GreenBackgroundColor", "GreenTextColor")
					{
						Position = ++position,
						GroupProperty = "GreenBackgroundColor",
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				});

			propertyDescriptors.Add(
				new PropertyDescriptor("YellowRange_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.YellowRange_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("YellowBackgroundColor"),
					Category = WellKnownCategories.Appearance,
					EditorProperties = new CompositeEditorPropertyAttribute("YellowBackgroundColor", "YellowTextColor")
					{
						Position = ++position,
						GroupProperty = "YellowBackgroundColor",
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				});

			propertyDescriptors.Add(
				new PropertyDescriptor("RedRange_Group")
				{
					Name = ResourceHelper.Get<AuditPatchWorkElement>("Prop.RedRange_Group"),
					Description = ResourceHelper.Get<AuditPatchWorkElement>("RedBackgroundColor"),
					Category = WellKnownCategories.Appearance,
					EditorProperties = new CompositeEditorPropertyAttribute("RedBackgroundColor", "RedTextColor")
					{
						Position = ++position,
						GroupProperty = "RedBackgroundColor",
						CollapseChildrenByDefault = true,
						SortChildren = false
					}
				});

			position = 29;
			propertyDescriptors["Padding"].EditorProperties.Position = ++position;

			// In supplier mode function grouping, gap filling and the monthly average group have
			// no effect, so their editors go.
			if (IsSupplierMode)
			{
				propertyDescriptors.Remove("GroupFunctions");
				monthAvgCat.IsVisible = false;
				propertyDescriptors.Remove("FillGaps");
			}

			// Outside supplier mode ShowGroupTotal is not consulted, additional property columns
			// and footnotes are never built, and one phase per page is always on, so these editors
			// go.
			if (!IsSupplierMode)
			{
				propertyDescriptors.Remove("ShowGroupTotal");
				propertyDescriptors.Remove("AdditionalAuditProperties");
				propertyDescriptors.Remove("FontFootnotes");
				propertyDescriptors.Remove("OneBuildPhasePerPage");
			}

			// Production-number rows need gap filling with function grouping outside supplier
			// mode, so their font editor is shown only then.
			if (IsSupplierMode || !GroupFunctions || !FillGaps)
			{
				propertyDescriptors.Remove("FontManufacturingNumber");
			}

			// With automatic width the fixed width editor is hidden; SaveColumnWidths keeps the
			// stored value current.
			if (AutoWidthTitleColumn)
			{
				propertyDescriptors.Remove("TitleColumnWidth");
			}
		}

		#endregion

		#region Static stuff

		/// <summary>
		/// Manual footnote codes map to consecutive characters starting at this code, in the order
		/// they are first met during a render.
		/// </summary>
		private const int FirstFootnoteChar = 10102;

		/// <summary>
		/// These static styles are created in the static constructor and shared by all instances.
		/// </summary>
		private static readonly MiniTableDivider BoldDivider;

		private static readonly MiniTableStyle RedCellStyle;

		private static readonly MiniTableStyle CenteredStyle;

		#endregion
	}
}
