using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Api.DataService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
#if false // second copies: the own files MeasurementsCadVisualizationMode.cs, InteractiveSelritraImageColorMode.cs and ValueFillMode.cs are built (fuller: localized names, ValueFillMode.None)
    public enum MeasurementsCadVisualizationMode
    {
        Sphere,
        Cylinder,
        Line,
        Tube,
    }

    public enum InteractiveSelritraImageColorMode
    {
        /// <summary>
        /// Red to Green to Blue scaling, indicate the usage of
        /// the nominals range.
        ///
        /// The brigter the color is, the more of the range is used,
        /// the more red/blue it is, the nearer it is to the limits
        /// </summary>
        ToleranceUsage_RedGreenBlue,

        /// <summary>
        /// Red to Green to Red scaling, indicate the usage of
        /// the nominals range.
        ///
        /// The brigter the color is, the more of the range is used,
        /// the more red it is, the nearer it is to the limits
        /// </summary>
        ToleranceUsage_RedGreenRed,

        TrafficLight,
    }

    public enum ValueFillMode
    {
        /// <summary>
        /// Represents that colors used must be determined by tolerance usage
        /// </summary>
        ToleranceUsage,

        Colored
    }
#endif

    [IconAttribute( typeof(InteractiveSelritraImageElement) )]
    [I18NTooltipAttribute( "Tooltip", typeof(InteractiveSelritraImageElement) )]
    [I18NDescriptionAttribute( "Description", typeof(InteractiveSelritraImageElement) )]
    [TooltipHandlerAttribute( typeof(InteractiveSelritraImageElementTooltipProvider) )]
	[DataBindingCondition( MultiCharacteristicType.AllCharacteristicsWithCommonMeasurementSelection, true )]
    [InteractivePresentation(typeof(InteractiveSelritraImageViewModel))]
    [RuntimeModifier(typeof(PlotDataViewModel))]
    public class InteractiveSelritraImageElement : InteractiveCadElementBase, IPenMagazine
    {
        public const string NominalValuePen = nameof(NominalValuePen);

        public const string RedRangeLimitPen = nameof(RedRangeLimitPen);

        public const string YellowRangeLimitPen = nameof(YellowRangeLimitPen);

        public const string ToleranceBandBrush = "TolerancesBrush";

        public const string ToleranceBandPeakLinePen = "ToleranceBarPen";

        public const string DefaultPeakPen = nameof(DefaultPeakPen);

        public const string YellowRangePeakPen = nameof( YellowRangePeakPen );

        public const string RedRangePeakPen = nameof( RedRangePeakPen );

        public const string ConnectionLinePen = nameof(ConnectionLinePen);

        public const string MeanValuePen = nameof(MeanValuePen);

        public const string ValuesBrush = nameof(ValuesBrush);

        /// <summary>
        /// Pixels per millimetre at 96 dpi, which is 96 / 25.4. A 100 mm edge becomes about 377.95
        /// px.
        /// </summary>
        private const double ScreenResolutionFactor = 3.7795275590551185;

        internal MultiDictionary<Point3D, TooltipInformation> Tooltips { get; } = new MultiDictionary<Point3D, TooltipInformation>();

        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly ISettingsService _SettingsService;
        private readonly IPlotDataService _PlotDataService;
        private PlotData _Data;
        private MeasurementsCadVisualizationMode _VisualizationMode = MeasurementsCadVisualizationMode.Sphere;
        private InteractiveSelritraImageColorMode _ColorMode = InteractiveSelritraImageColorMode.ToleranceUsage_RedGreenBlue;
        private bool _ShowColorRangeBar = true;
        private QualityTrafficLightClassificationSettings _QualityTrafficLightClassificationSettings;
        private PenMagazine _PenMagazine;
        private bool _ShowMeasurementData;
        private AutoValue _HeightScaling = new AutoValue { Auto = true, Factor = 1 };
        private double _Radius = 3.0;
        private bool _ShowGlassTubes = true;
        private bool _AutoFlipCylinders;
        private bool _ShowRedRangeLimit = true;
        private bool _ShowYellowRangeLimit;
        private bool _PeaksVisible = true;
        private bool _LegendVisible;
        private ValueFillMode _ValueFillMode = ValueFillMode.ToleranceUsage;
        private double _ErrorScaling = 10.0;
        private bool _Smoothen = true;
        private double _Tension = 0.4;

        public InteractiveSelritraImageElement(
            [NotNull] IInspectionPlanLookupService inspectionPlanLookupService,
            [NotNull] ISettingsService settingsService,
            [NotNull] IRawDataAssetProvider<RawDataItem> rawDataProvider,
            [NotNull] IRawDataService rawDataService,
            [NotNull] IPlotDataService plotDataService)
            : base(rawDataProvider, rawDataService)
        {
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _PlotDataService = plotDataService ?? throw new ArgumentNullException(nameof(plotDataService));

            InitializePenMagazine();
        }

        /// <summary>
        /// RedGreenBlue or RedGreenRed tolerance-usage scale. It is null for TrafficLight, and an
        /// undefined enum value throws.
        /// </summary>
        public ColorScale ColorScale
        {
            get
            {
                switch (ColorMode)
                {
                    case InteractiveSelritraImageColorMode.ToleranceUsage_RedGreenBlue:
                        return Zenlelio.WELVIREL.Controls.Wpf.ToleranceColorBar.RedGreenBlueScale;
                    case InteractiveSelritraImageColorMode.ToleranceUsage_RedGreenRed:
                        return Zenlelio.WELVIREL.Controls.Wpf.ToleranceColorBar.RedGreenRedScale;
                    case InteractiveSelritraImageColorMode.TrafficLight:
                        return null;
                    default:
                        throw new InvalidOperationException($"Unknown color mode for interactive selritra image: {ColorMode}");
                }
            }
        }

        [I18NName( "Prop.ShowMeasurementData", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ShowMeasurementData ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
        public bool ShowMeasurementData
        {
            get => _ShowMeasurementData;
            set => Set(ref _ShowMeasurementData, value, nameof(ShowMeasurementData));
        }

        [I18NName( "Prop.Radius", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( Radius ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        [NumericPropertyMetadata(MinValue = 0.1, Step = 0.1)]
        public double Radius
        {
            get => _Radius;
            set => Set(ref _Radius, value, nameof(Radius));
        }

        [I18NName( "Prop.LegendVisible", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( LegendVisible ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [EditorProperty]
        public bool LegendVisible
        {
            get => _LegendVisible;
            set => Set(ref _LegendVisible, value, nameof(LegendVisible));
        }

        [I18NName( "Prop.ShowGlassTubes", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ShowGlassTubes ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        public bool ShowGlassTubes
        {
            get => _ShowGlassTubes;
            set => Set(ref _ShowGlassTubes, value, nameof(ShowGlassTubes));
        }

        [I18NName( "Prop.AutoFlipCylinders", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( AutoFlipCylinders ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        public bool AutoFlipCylinders
        {
            get => _AutoFlipCylinders;
            set => Set(ref _AutoFlipCylinders, value, nameof(AutoFlipCylinders));
        }

        [I18NName( "Prop.ShowColorRangeBar", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ShowColorRangeBar ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        public bool ShowColorRangeBar
        {
            get => _ShowColorRangeBar;
            set => Set(ref _ShowColorRangeBar, value, nameof(ShowColorRangeBar));
        }

        [I18NName( "Prop.VisualizationMode", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( VisualizationMode ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public MeasurementsCadVisualizationMode VisualizationMode
        {
            get => _VisualizationMode;
            set => Set( ref _VisualizationMode, value, nameof( VisualizationMode ) );
        }

        [I18NName( "Prop.ColorMode", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ColorMode ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public InteractiveSelritraImageColorMode ColorMode
        {
            get => _ColorMode;
            set
            {
                // ColorScale depends on ColorMode, so it is notified only when the mode actually
                // changed.
                if (Set(ref _ColorMode, value, nameof(ColorMode)))
                {
                    OnChanged(nameof(ColorScale));
                }
            }
        }

        [I18NName("Prop.Description", typeof(QualityTrafficLightClassificationSettings))]
        [I18NDescription("Description", typeof(QualityTrafficLightClassificationSettings))]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public QualityTrafficLightClassificationSettings QualityTrafficLightClassificationSettings
        {
            // Created lazily, with its Changed handler attached, so the getter never returns null.
            get
            {
                if (_QualityTrafficLightClassificationSettings != null)
                    return _QualityTrafficLightClassificationSettings;

                _QualityTrafficLightClassificationSettings = new QualityTrafficLightClassificationSettings(false, false);
                _QualityTrafficLightClassificationSettings.Changed += QualityTrafficLightClassificationSettings_Changed;

                return _QualityTrafficLightClassificationSettings;
            }
            set
            {
                // The old instance is unsubscribed before the new one is stored, so a replaced
                // settings object no longer raises change notifications on this element.
                if (Equals(value, _QualityTrafficLightClassificationSettings))
                    return;

                if (_QualityTrafficLightClassificationSettings != null)
                {
                    _QualityTrafficLightClassificationSettings.Changed -= QualityTrafficLightClassificationSettings_Changed;
                }

                _QualityTrafficLightClassificationSettings = value;

                if (value != null)
                {
                    _QualityTrafficLightClassificationSettings.Changed += QualityTrafficLightClassificationSettings_Changed;
                }

                OnChanged(nameof(QualityTrafficLightClassificationSettings));
            }
        }

        [I18NName( "Prop.HeightScaling", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( HeightScaling ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = "Auto")]
        public AutoValue HeightScaling
        {
            get => _HeightScaling;
            // A null value keeps the current AutoValue, so HeightScaling is never null through the
            // setter.
            set => Set( ref _HeightScaling, value ?? _HeightScaling, nameof( HeightScaling ) );
        }

		[EditorProperty(RefreshEditorOnChange = true)]
        [I18NName( "Prop.ShowRedRangeLimit", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ShowRedRangeLimit ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        public bool ShowRedRangeLimit
        {
            get => _ShowRedRangeLimit;
            set => Set( ref _ShowRedRangeLimit, value, nameof( ShowRedRangeLimit ) );
        }

        [I18NName( "Prop.ShowYellowRangeLimit", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ShowYellowRangeLimit ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public bool ShowYellowRangeLimit
        {
            get => _ShowYellowRangeLimit;
            set => Set(ref _ShowYellowRangeLimit, value, nameof(ShowYellowRangeLimit));
        }

        [I18NName( "Prop.ValueFillMode", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ValueFillMode ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public ValueFillMode ValueFillMode
        {
            get => _ValueFillMode;
            set => Set( ref _ValueFillMode, value, nameof( ValueFillMode ) );
        }

        [Style(false)]
        [I18NName( "Prop.PeaksVisible", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( PeaksVisible ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        [PropertyMetadata(Default = true)]
        public bool PeaksVisible
        {
            get => _PeaksVisible;
            set => Set( ref _PeaksVisible, value, nameof( PeaksVisible ) );
        }

        [I18NName( "Prop.ErrorScaling", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( ErrorScaling ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        public double ErrorScaling
        {
            get => _ErrorScaling;
            set => Set( ref _ErrorScaling, value, nameof( ErrorScaling ) );
        }

        [I18NName("Prop.Smoothen", typeof(InteractiveSelritraImageElement))]
        [I18NDescription(nameof(Smoothen), typeof(InteractiveSelritraImageElement))]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public bool Smoothen
        {
            get => _Smoothen;
            set => Set(ref _Smoothen, value, nameof(Smoothen));
        }

        [I18NName("Prop.Tension", typeof(InteractiveSelritraImageElement))]
        [I18NDescription(nameof(Tension), typeof(InteractiveSelritraImageElement))]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        [NumericPropertyMetadata(MinValue = 0.01, MaxValue = 0.5, Step = 0.01)]
        public double Tension
        {
            get => _Tension;
            set => Set(ref _Tension, value, nameof(Tension));
        }

        [Browsable(false)]
        public PlotData Data
        {
            get => _Data;
            set
            {
                // Reference comparison means an equal but new PlotData instance still counts as a
                // change.
                if (ReferenceEquals(_Data, value))
                    return;

                _Data = value;

                // The CAD configuration is cleared only when both the data and the CAD data are
                // gone.
                if (!CadData.HasCadData && value == null)
                {
                    ClearCadConfiguration();
                }

                OnChanged(nameof(Data));
            }
        }

        internal CadPlotDataHelper CreateCadPlotDataHelper()
        {
            return new CadPlotDataHelper(_InspectionPlanLookupService, _SettingsService, Data);
        }

        /// <summary>
        /// The key mappings send older pen keys to the current ones: "TolerancesPen" goes to
        /// RedRangeLimitPen, and the negative and positive peak pens go to RedRangePeakPen and
        /// DefaultPeakPen.
        /// </summary>
        private void InitializePenMagazine()
        {
            PenMagazine.AddKeyMapping("TolerancesPen", RedRangeLimitPen);

            PenMagazine.AddKeyMapping("NegativePeakPen", RedRangePeakPen);
            PenMagazine.AddKeyMapping("PositivePeakPen", DefaultPeakPen);

            PenMagazine.CreatePen(RedRangeLimitPen, new PenStyle(Brushes.Red, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Line, 0);
            PenMagazine.CreatePen(YellowRangeLimitPen, new PenStyle(Brushes.Orange, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Line, 0);
            PenMagazine.CreatePen(ToleranceBandPeakLinePen, new PenStyle(Brushes.Gray, 1), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.None, 0);
            PenMagazine.CreateBrush(ToleranceBandBrush, new BrushStyle(Colors.Gray, 0.2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.None, 0);
            PenMagazine.CreatePen(DefaultPeakPen, new PenStyle(Brushes.Green, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Peak, 0);
            PenMagazine.CreatePen(RedRangePeakPen, new PenStyle(Brushes.Red, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Peak, 0);
            PenMagazine.CreatePen(YellowRangePeakPen, new PenStyle(Brushes.Orange, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Peak, 0);
            PenMagazine.CreatePen(NominalValuePen, new PenStyle(Brushes.Black, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Line, 0);
            PenMagazine.CreatePen(ConnectionLinePen, new PenStyle(Brushes.Black, 3), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.Peak, 0);
            PenMagazine.CreatePen(MeanValuePen, new PenStyle(Brushes.Black, 2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.None, 0);
            PenMagazine.CreateBrush(ValuesBrush, new BrushStyle(Colors.Black, 0.2), typeof(InteractiveSelritraImageElement), WellKnownCategories.Appearance, true, PenLegendCategory.None, 0);
        }

        private void QualityTrafficLightClassificationSettings_Changed(object sender, EventArgs e)
        {
            OnChanged(nameof(QualityTrafficLightClassificationSettings));
        }

        /// <summary>
        /// The base update runs first, then plot data is fetched for the current DataSource.
        /// </summary>
        protected override void DoUpdateData()
        {
            base.DoUpdateData();
            Data = _PlotDataService.GetPlotData(this, DataSource);
        }

        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // The icon is drawn only in design mode when there is no CAD data. Otherwise nothing
            // is drawn here.
            if (DesignMode && !CadData.HasCadData)
            {
                RenderIcon(dc, IconAttribute.GetIconFor(typeof(InteractiveSelritraImageElement)).IconWpf32);
            }
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteEnumElement("VisualizationMode", _VisualizationMode);
            node.WriteEnumElement("ColorMode", _ColorMode);
            node.WriteBooleanElement("ShowColorRangeBar", _ShowColorRangeBar);
            node.WriteDoubleElement("Radius", _Radius);
            node.WriteBooleanElement("ShowMeasurementData", _ShowMeasurementData);
            node.WriteBooleanElement("LegendVisible", _LegendVisible);
            node.WriteBooleanElement("ShowGlassTubes", _ShowGlassTubes);
            node.WriteBooleanElement("AutoFlipCylinders", _AutoFlipCylinders);
            // Stored under the name "ShowToleranceBand", not the property name. Deserialize reads
            // that name.
            node.WriteBooleanElement("ShowToleranceBand", _ShowRedRangeLimit);
            node.WriteBooleanElement("ShowYellowRangeLimit", _ShowYellowRangeLimit);
            // Written as "ErrorScaling3D" because "ErrorScaling" is read as the HeightScaling
            // factor.
            node.WriteDoubleElement("ErrorScaling3D", _ErrorScaling);
            node.WriteEnumElement("ValueFillMode", _ValueFillMode);
            node.WriteBooleanElement("PeaksVisible", PeaksVisible);
            node.WriteBooleanElement(nameof(Smoothen), _Smoothen);
            node.WriteDoubleElement(nameof(Tension), _Tension);

            // The settings are written only when they differ from Default. A load without this
            // node keeps the fresh instance created in BeginDeserialization.
            if (!Equals(QualityTrafficLightClassificationSettings, QualityTrafficLightClassificationSettings.Default))
            {
                node.PushNode(nameof(QualityTrafficLightClassificationSettings));
                QualityTrafficLightClassificationSettings.Serialize(node);
                node.PopNode();
            }

            if (_HeightScaling != null)
            {
                node.PushNode("HeightScaling");
                _HeightScaling.Serialize(node);
                node.PopNode();
            }
        }

        /// <summary>
        /// Returns true only for elements this class or the base consumed. Unknown names return
        /// false so the caller can handle or skip them.
        /// </summary>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                case "VisualizationMode":

                    // Before Version74 enums were stored as plain strings. An unparseable string
                    // falls back to the field's default instead of failing the load.
                    if (node.Version >= Version74)
                        _VisualizationMode = node.ReadEnumElement<MeasurementsCadVisualizationMode>();
                    else if (!EnumParser<MeasurementsCadVisualizationMode>.TryParse(node.ReadStringElement(), out _VisualizationMode))
                        _VisualizationMode = MeasurementsCadVisualizationMode.Sphere;

                    return true;

                case "ColorMode":
                    if (node.Version >= Version74)
                        _ColorMode = node.ReadEnumElement<InteractiveSelritraImageColorMode>();
                    else if (!EnumParser<InteractiveSelritraImageColorMode>.TryParse(node.ReadStringElement(), out _ColorMode))
                        _ColorMode = InteractiveSelritraImageColorMode.ToleranceUsage_RedGreenBlue;

                    return true;

                case "ShowColorRangeBar":
                    _ShowColorRangeBar = node.ReadBooleanElement();
                    return true;

                // "ShowTolerance" and "ShowToleranceBand" both feed ShowRedRangeLimit. Serialize
                // writes the "ShowToleranceBand" name, so that stored name must stay.
                case "ShowTolerance":
                case "ShowToleranceBand":
                    _ShowRedRangeLimit = node.ReadBooleanElement();
                    return true;

                case "ShowYellowRangeLimit":
                    _ShowYellowRangeLimit = node.ReadBooleanElement();
                    return true;

                case "ValueFillMode":
                    if (node.Version >= Version74)
                        _ValueFillMode = node.ReadEnumElement<ValueFillMode>();
                    else if (!EnumParser<ValueFillMode>.TryParse(node.ReadStringElement(), out _ValueFillMode))
                        _ValueFillMode = ValueFillMode.ToleranceUsage;

                    return true;

                case "PeaksVisible":
                    _PeaksVisible = node.ReadBooleanElement();
                    return true;

                case "ErrorScaling3D":
                    _ErrorScaling = node.ReadDoubleElement();
                    return true;

                // This fills the instance created in BeginDeserialization, so BeginDeserialization
                // must run before any element is read.
                case "QualityTrafficLightClassificationSettings":
                    node.Deserialize(_QualityTrafficLightClassificationSettings);
                    return true;

                case "Radius":
                    _Radius = node.ReadDoubleElement();
                    return true;

                case "HeightScaling":
                    // Reads into the existing AutoValue instance. Its defaults are Auto = true,
                    // Factor = 1.
                    node.Deserialize(_HeightScaling);
                    return true;

                case "ShowMeasurementData":
                    _ShowMeasurementData = node.ReadBooleanElement();
                    return true;

                case "LegendVisible":
                    _LegendVisible = node.ReadBooleanElement();
                    return true;
                case "ShowGlassTubes":
                    _ShowGlassTubes = node.ReadBooleanElement();
                    return true;
                case "AutoFlipCylinders":
                    _AutoFlipCylinders = node.ReadBooleanElement();
                    return true;
                // "ErrorScaling" is the integer factor for HeightScaling. It is different from
                // "ErrorScaling3D", which is the ErrorScaling property. Reading it switches
                // HeightScaling to manual.
                case "ErrorScaling":
                    _HeightScaling.Factor = node.ReadIntegerElement();
                    _HeightScaling.Auto = false;
                    return true;
                // No property is stored for this element. A false value is kept by making the
                // nominal value pen transparent, while its other pen settings stay as they are.
                case "DisplayCharacteristicsConnectionLine":
                    if (!node.ReadBooleanElement())
                    {
                        PenMagazine.UpdatePen(NominalValuePen, new PenStyle(PenMagazine.GetPenStyle(NominalValuePen), Colors.Transparent));
                    }

                    return true;

                case nameof(Smoothen):
                    _Smoothen = node.ReadBooleanElement();
                    return true;

                case nameof(Tension):
                    _Tension = node.ReadDoubleElement();
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces the settings without the property setter, so no handler is attached and no
        /// change event is raised while loading. EndDeserialization attaches the handler.
        /// </summary>
        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            _QualityTrafficLightClassificationSettings = new QualityTrafficLightClassificationSettings(false, false);
        }

        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            // Attached only after loading, so filling the settings during Deserialize raises no
            // Changed events.
            _QualityTrafficLightClassificationSettings.Changed += QualityTrafficLightClassificationSettings_Changed;
        }

        /// <summary>
        /// Sets editor order and hides properties that do not apply to the current visualization,
        /// fill, color and data-source modes. Several properties are removed by more than one
        /// branch, and removing one that is already gone is expected to be harmless.
        /// </summary>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors["CadPath"].Metadata = new PathPropertyMetadataAttribute { AutoGrow = true, Filter = ImagePopupMenu.CadDialogFilter };

            // sorted:
            propertyDescriptors["DynamicType"].EditorProperties.Position = 1;
            propertyDescriptors["DataSource"].EditorProperties.Position = 2;
            propertyDescriptors["CadPath"].EditorProperties.Position = 3;
            propertyDescriptors["RawDataName"].EditorProperties.Position = 4;
            propertyDescriptors["FetchMultipleCadFiles"].EditorProperties.Position = 5;
            propertyDescriptors["ShowMeasurementData"].EditorProperties.Position = 6;
            propertyDescriptors["VisualizationMode"].EditorProperties.Position = 7;

            // The later assignment wins, so DataSource ends up at position 20.
            propertyDescriptors["DataSource"].EditorProperties.Position = 20;

            propertyDescriptors["ValueFillMode"].EditorProperties.Position = 25;

            propertyDescriptors["ColorMode"].EditorProperties.Position = 30;
            propertyDescriptors["QualityTrafficLightClassificationSettings"].EditorProperties.Position = 40;
            propertyDescriptors["ShowColorRangeBar"].EditorProperties.Position = 1;

            propertyDescriptors["Radius"].EditorProperties.Position = 5;
            propertyDescriptors["HeightScaling"].EditorProperties.Position = 10;
            propertyDescriptors["ShowGlassTubes"].EditorProperties.Position = 11;
            propertyDescriptors["AutoFlipCylinders"].EditorProperties.Position = 12;

            PenMagazine.SetPosition(ValuesBrush, 19);

            propertyDescriptors["ErrorScaling"].EditorProperties.Position = 20;
            propertyDescriptors["PeaksVisible"].EditorProperties.Position = 25;

            PenMagazine.SetPosition(DefaultPeakPen, 26);

            PenMagazine.SetPosition(ConnectionLinePen, 30);
            PenMagazine.SetPosition(NominalValuePen, 31);
            PenMagazine.SetPosition(MeanValuePen, 32);

            propertyDescriptors[nameof(Smoothen)].EditorProperties.Position = 34;
            propertyDescriptors[nameof(Tension)].EditorProperties.Position = 35;

            // The limit groups are added only when a tolerance limits configuration exists.
            var limitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;

            if (null != limitsConfiguration)
            {
                var properties = new List<string>
                {
                    "PenMagazine." + ToleranceBandBrush,
                    "PenMagazine." + ToleranceBandPeakLinePen
                };

                AppendLimitsGroup(propertyDescriptors, limitsConfiguration[limitsConfiguration.RedRangeLimit], nameof(ShowRedRangeLimit), RedRangeLimitPen, RedRangePeakPen, properties, 40);
                // The list is shared. Clearing it keeps the red group's pen names out of the
                // yellow group, and the yellow group gets only its own limit and peak pens.
                properties.Clear();
                AppendLimitsGroup(propertyDescriptors, limitsConfiguration[limitsConfiguration.YellowRangeLimit], nameof(ShowYellowRangeLimit), YellowRangeLimitPen, YellowRangePeakPen, properties, 41);
            }

            propertyDescriptors["Border"].EditorProperties.Position = 100;
            propertyDescriptors.Remove("BackgroundBrush");

            // Height scaling, glass tubes and auto-flip only apply to cylinders. Smoothing and
            // tension below only apply to tubes.
            if (VisualizationMode != MeasurementsCadVisualizationMode.Cylinder)
            {
                propertyDescriptors.Remove("AutoFlipCylinders");
                propertyDescriptors.Remove("ShowGlassTubes");
                propertyDescriptors.Remove("HeightScaling");
            }

            if (VisualizationMode != MeasurementsCadVisualizationMode.Tube)
            {
                propertyDescriptors.Remove(nameof(Smoothen));
                propertyDescriptors.Remove(nameof(Tension));
            }

            // Line mode uses pens for the limits and peaks. The yellow limit is only offered while
            // the red limit is shown.
            if (VisualizationMode == MeasurementsCadVisualizationMode.Line)
            {
                propertyDescriptors.Remove("AutoFlipCylinders");
                propertyDescriptors.Remove("ShowGlassTubes");
                propertyDescriptors.Remove("Radius");
                propertyDescriptors.Remove("ShowGlassTubes");
                propertyDescriptors.Remove("AutoFlipCylinders");

                if (ValueFillMode != ValueFillMode.ToleranceUsage)
                {
                    propertyDescriptors.Remove("ShowColorRangeBar");
                    propertyDescriptors.Remove("ColorMode");
                    propertyDescriptors.Remove("QualityTrafficLightClassificationSettings");
                }

                if (!ShowRedRangeLimit)
                {
                    propertyDescriptors.Remove(nameof(ShowYellowRangeLimit));
                }

                PenMagazine.SetI18nName(RedRangeLimitPen, ResourceHelper.Get(typeof(ToleranceLimitsPlotHelper), "Prop.LimitPen"));
                PenMagazine.SetI18nName(YellowRangeLimitPen, ResourceHelper.Get(typeof(ToleranceLimitsPlotHelper), "Prop.LimitPen"));
                PenMagazine.SetI18nName(RedRangePeakPen, ResourceHelper.Get(typeof(InteractiveSelritraImageElement), "Prop.DefaultPeakPen" ) );
                PenMagazine.SetI18nName(YellowRangePeakPen, ResourceHelper.Get(typeof(InteractiveSelritraImageElement), "Prop.DefaultPeakPen" ) );

                if (limitsConfiguration != null)
                {
                    PenMagazine.SetDescription(RedRangeLimitPen, ResourceHelper.Format(typeof(ToleranceLimitsPlotHelper), "LimitPen", limitsConfiguration[limitsConfiguration.RedRangeLimit].Name));
                    PenMagazine.SetDescription(YellowRangeLimitPen, ResourceHelper.Format(typeof(ToleranceLimitsPlotHelper), "LimitPen", limitsConfiguration[limitsConfiguration.YellowRangeLimit].Name));
                    PenMagazine.SetDescription(RedRangePeakPen, ResourceHelper.Format(typeof(InteractiveSelritraImageElement), "OutOfLimitsPen", limitsConfiguration[limitsConfiguration.RedRangeLimit].Name));
                    PenMagazine.SetDescription(YellowRangePeakPen, ResourceHelper.Format(typeof(InteractiveSelritraImageElement), "OutOfLimitsPen", limitsConfiguration[limitsConfiguration.YellowRangeLimit].Name));
                }
            }
            else
            {
                // Limit, peak, error-scaling and fill settings only apply to Line mode.
                propertyDescriptors.Remove(nameof(ShowRedRangeLimit));
                propertyDescriptors.Remove("ErrorScaling");
                propertyDescriptors.Remove("ValueFillMode");
                propertyDescriptors.Remove("PeaksVisible");
                propertyDescriptors.Remove(nameof(ShowYellowRangeLimit));
            }

            // Pens are visible only with measurement data in Line mode. Yellow limit and peak pens
            // also need the red limit shown, and peak pens also need PeaksVisible.
            PenMagazine.SetVisibility(RedRangeLimitPen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowRedRangeLimit);
            PenMagazine.SetVisibility(YellowRangeLimitPen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowYellowRangeLimit && ShowRedRangeLimit);
            PenMagazine.SetVisibility(ToleranceBandBrush, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowRedRangeLimit);
            PenMagazine.SetVisibility(ToleranceBandPeakLinePen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowRedRangeLimit);
            PenMagazine.SetVisibility(DefaultPeakPen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && PeaksVisible);
            PenMagazine.SetVisibility(RedRangePeakPen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowRedRangeLimit && PeaksVisible);
            PenMagazine.SetVisibility(YellowRangePeakPen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ShowRedRangeLimit && ShowYellowRangeLimit && PeaksVisible);
            PenMagazine.SetVisibility(NominalValuePen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line);
            PenMagazine.SetVisibility(ConnectionLinePen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line);
            PenMagazine.SetVisibility(ValuesBrush, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line && ValueFillMode == ValueFillMode.Colored);
            PenMagazine.SetVisibility(MeanValuePen, ShowMeasurementData == true && VisualizationMode == MeasurementsCadVisualizationMode.Line);

            propertyDescriptors.Remove("LabelText");

            // With measurement data the legend option is hidden. Without it all
            // measurement-related settings, including DataSource and pens, are hidden.
            if (ShowMeasurementData)
            {
                propertyDescriptors.Remove("LegendVisible");
            }
            else
            {
                propertyDescriptors.Remove("ShowColorRangeBar");
                propertyDescriptors.Remove("ColorMode");
                propertyDescriptors.Remove("QualityTrafficLightClassificationSettings");
                propertyDescriptors.Remove("VisualizationMode");
                propertyDescriptors.Remove("Radius");
                propertyDescriptors.Remove("HeightScaling");
                propertyDescriptors.Remove("ShowGlassTubes");
                propertyDescriptors.Remove("AutoFlipCylinders");
                propertyDescriptors.Remove("PeaksVisible");
                propertyDescriptors.Remove("ShowRedRangeLimit");
                propertyDescriptors.Remove("ShowYellowRangeLimit");
                propertyDescriptors.Remove("ValueFillMode");
                propertyDescriptors.Remove("HeightScaling");
                propertyDescriptors.Remove("PenMagazine");
                propertyDescriptors.Remove("ErrorScaling");
                propertyDescriptors.Remove("DataSource");
                propertyDescriptors.Remove(nameof(Smoothen));
                propertyDescriptors.Remove(nameof(Tension));
            }

            // Only the source setting for the chosen kind is kept: CadPath for CAD files, and the
            // raw-data name and multi-file fetch for raw data.
            if (DynamicType == DynamicImageKind.NoData)
            {
                propertyDescriptors.Remove("CadPath");
                propertyDescriptors.Remove("RawDataName");
                propertyDescriptors.Remove("FetchMultipleCadFiles");
            }
            else if (DynamicType == DynamicImageKind.FromCadModel)
            {
                propertyDescriptors.Remove("RawDataName");
                propertyDescriptors.Remove("FetchMultipleCadFiles");
            }
            else if (DynamicImageKindHelper.IsRawData(DynamicType))
            {
                propertyDescriptors.Remove("CadPath");
            }

            // The range bar is for tolerance-usage scales only. The traffic-light settings are for
            // TrafficLight only.
            if (ColorMode == InteractiveSelritraImageColorMode.TrafficLight)
            {
                propertyDescriptors.Remove("ShowColorRangeBar");
            }

            if (ColorMode != InteractiveSelritraImageColorMode.TrafficLight)
            {
                propertyDescriptors.Remove("QualityTrafficLightClassificationSettings");
            }
        }

        /// <summary>
        /// Adds the pen names for one limit to the shared list, then adds the group property and
        /// its member properties at the given position.
        /// </summary>
        private void AppendLimitsGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, ToleranceLimits limit, string showLimitName, string limitPenName, string peakPenName, ICollection<string> properties, int position)
        {
            properties.Add("PenMagazine." + limitPenName);
            properties.Add("PenMagazine." + peakPenName);
            // Only the last property produced by the helper is added as the group.
            var limitGroup = ToleranceLimitsPlotHelper.CreateLimitGroupProperty(limit, WellKnownCategories.Appearance, position, showLimitName).Last();
            propertyDescriptors.Add(limitGroup);
            ToleranceLimitsPropertyHelper.AppendGroupProperties(propertyDescriptors, limit.WellKnownLimitKey, properties);
        }

        /// <summary>
        /// Returns one point shape at the global position of the characteristic's CAD location. It
        /// returns an empty sequence when there is no data, the path is not a characteristic, it
        /// has no CAD location, or its projection falls outside the element.
        /// </summary>
        public override IEnumerable<TooltipShape> FindElementsConnectedTo(PathInformation path)
        {
            if (Data?.Characteristics[path] is { } characteristic && characteristic.GetCadLocation() is { } characteristicLocation)
            {
                if (SelritraTransform(characteristicLocation) is { } point)
                {
                    var globalTransform = GlobalRenderTransform;
                    // The point is in element-local millimetres, so GlobalRenderTransform is
                    // applied to place it on the page.
                    return new[] { new TooltipPointShape<object>(new UnitPoint(globalTransform.Transform(point.AsMm), PageUnit.Mm), null, _ => null), };
                }
            }

            return Enumerable.Empty<TooltipShape>();
        }

        /// <summary>
        /// Yields the page position of every stored tooltip that projects inside the element.
        /// Points outside the normalized range [0, 1] on either axis are skipped, not clamped.
        /// </summary>
        internal IEnumerable<(UnitPoint point, TooltipInformation info)> GetAllTooltips()
        {
            //SELRITRA does not have zoom resolutions and the resolution of the rendertarget is given in the aspect ratio of the element.

            if (Transform.Size.Width.AsMm * ScreenResolutionFactor is var width &&
                Transform.Size.Height.AsMm * ScreenResolutionFactor is var height)
            {
                var viewPort = new Zenlelio.DortaRa.SimpleX.ViewPort((uint)(width), (uint)(height));

                var view = new Zenlelio.DortaRa.SimpleX.View(CadCameraState, viewPort);
                var modelToView = TransformToMatrix(view.ModelToViewTransform);

                foreach (var x in this.Tooltips)
                {
                    var projectedPoint = modelToView.Transform(x.Key);

                    var xNorm = 0.5 * (projectedPoint.X + 1.0);
                    var yNorm = 0.5 * (-projectedPoint.Y + 1.0);

                    //in case of it is rendered we need the control location: resolution is in 96 dpi
                    if (xNorm.IsGreaterThanOrEqualTo(0.0) && xNorm.IsLessThanOrEqualTo(1.0) && yNorm.IsGreaterThanOrEqualTo(0.0) && yNorm.IsLessThanOrEqualTo(1.0))
                    {
                        // xNorm * width gives pixels, and dividing by 96 gives inches at 96 dpi.
                        // The point is then mapped from element to global coordinates.
                        var absPoint = Element2Global(new UnitPoint(xNorm * width / 96.0, yNorm * height / 96.0, PageUnit.Inch));
                        yield return (absPoint, x.Value);
                    }
                }
            }

            yield break;
        }
        /// <summary>
        /// Element-local millimetre position of a model point, or null when it projects outside the
        /// element.
        /// </summary>
        public UnitPoint? SelritraTransform(Point3D position)
        {
            //There is no zoom logic here. The element is rendered with a fixed aspect ratio
            //and therefore we have the zoomfactor == 1 always. The control rect is always the whole transform rect.
            return SelritraTransform(position, new Rect(Transform.Location.AsMm, Transform.Size.AsMm), false);
        }

        /// <summary>
        /// Same as the one-argument overload, except ignoreVisibilityCheck = true also returns
        /// points that project outside the element.
        /// </summary>
        public UnitPoint? SelritraTransform(Point3D position, bool ignoreVisibilityCheck)
        {
            //There is no zoom logic here. The element is rendered with a fixed aspect ratio
            //and therefore we have the zoomfactor == 1 always. The control rect is always the whole transform rect.
            return SelritraTransform(position, new Rect(Transform.Location.AsMm, Transform.Size.AsMm), ignoreVisibilityCheck);
        }

        private UnitPoint? SelritraTransform(Point3D position, Rect rect, bool ignoreVisibilityCheck)
        {
            return SelritraTransform(position, null, rect, ignoreVisibilityCheck).Item1;
        }

        /// <summary>
        /// Projects a model point and/or direction through the current CAD camera into
        /// element-local millimetres. Item1 is null when no position is given, or when the point
        /// falls outside the element rectangle and the check is not skipped. Item2 is null when no
        /// direction is given.
        /// </summary>
        private Tuple<UnitPoint?, Vector?> SelritraTransform(Point3D? position, Vector3D? direction, Rect rect, bool ignoreVisibilityCheck)
        {
            //There is no zoom logic here. The element is rendered with a fixed aspect ratio
            //and therefore we have the zoomfactor == 1 always. The control rect is always the whole transform rect.
            UnitPoint? returnPoint = null;
            Vector? normalizedDirection = null;

            if (position != null || direction != null)
            {
                // transformation 3D-Model --> normalized CAD window (x,y in [-1; 1])
                var width = Transform.Size.Width.AsMm * ScreenResolutionFactor;
                var height = Transform.Size.Height.AsMm * ScreenResolutionFactor;

                // The casts truncate the fractional pixel, so 100 mm wide gives about 377.95 px
                // and a viewport width of 377.
                var viewPort = new Zenlelio.DortaRa.SimpleX.ViewPort((uint)width, (uint)height);

                var view = new Zenlelio.DortaRa.SimpleX.View(CadCameraState, viewPort);
                var modelToView = TransformToMatrix(view.ModelToViewTransform);

                if (direction != null)
                {
                    // The direction goes through the same offset and scale as a point, so the
                    // result is a position inside the element rather than a length-only vector.
                    var projectedVector = modelToView.Transform(direction.Value);
                    normalizedDirection = new Vector(
                        0.5 * (projectedVector.X + 1.0) * width / 96.0 * 25.4,
                        0.5 * (-projectedVector.Y + 1.0) * height / 96.0 * 25.4
                    );
                }

                if (position != null)
                {
                    // Normalized view coordinates lie in [-1, 1]. The factor 0.5 * (v + 1) maps
                    // them to [0, 1], with Y negated because view Y points up and page Y points
                    // down. Multiplying by pixels / 96 * 25.4 turns the result back into
                    // millimetres. For example, X = 0 on a 377 px viewport gives 0.5 * 377 / 96 *
                    // 25.4, about 49.9 mm.
                    var projectedPoint = modelToView.Transform(position.Value);
                    returnPoint = new UnitPoint(
                        0.5 * (projectedPoint.X + 1.0) * width / 96.0 * 25.4,
                        0.5 * (-projectedPoint.Y + 1.0) * height / 96.0 * 25.4,
                        PageUnit.Mm
                    );

                    if (!ignoreVisibilityCheck)
                    {
                        // The test uses a rect at the origin with the element's size, because
                        // returnPoint is relative to the element and not to the page location held
                        // in rect.
                        var clientSize = new Rect(rect.Size);
                        if (!clientSize.Contains(returnPoint.Value.AsMm))
                        {
                            returnPoint = null;
                        }
                    }
                }
            }

            return Tuple.Create(returnPoint, normalizedDirection);
        }

        [Style(true)]
        [I18NName( "Prop.PenMagazine", typeof( InteractiveSelritraImageElement ) )]
        [I18NDescription( nameof( PenMagazine ), typeof( InteractiveSelritraImageElement ) )]
        [I18NCategory(WellKnownCategories.Appearance)]
        [EditorProperty]
        public PenMagazine PenMagazine => _PenMagazine ?? (_PenMagazine = new PenMagazine((sender, e) => OnChanged(nameof(PenMagazine))));
    }
}
