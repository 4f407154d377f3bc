/*
 * Draws a two-dimensional line plot of form measurement deviations. The plot can be split into
 * several subplots, stacked or side by side, and its layout options are exposed as editable,
 * serializable properties. Each property change goes through OnChanged, which rebuilds or updates
 * the shared MultiLineplotData, rebuilds the shared PlotContext through InitializeContext, and
 * recomputes Scaling from the error scaling factor and the paper length of the local Y unit.
 * RenderPlot then draws the background, axes and overlays, and DrawPlot loops over the subplots to
 * draw tolerances, peaks, extreme markers, evaluation limits and the value curve through that same
 * PlotContext, moving its viewport from partition to partition. Serialize and Deserialize handle
 * the same twelve entries, and EndDeserialization rebuilds the context after the fields were
 * restored directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using LineGeometry = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.LineGeometry;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Line plot element built on GenericFormplotBase over straightness plots of LinePoint values.
    /// The points it draws come from the sub plots of MultiLineplotData, while CreatePlotPoints
    /// returns an empty array.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(LineplotElement))]
    [I18NTooltip("Tooltip", typeof(LineplotElement))]
    [I18NDescription("Description", typeof(LineplotElement))]
    [TooltipHandler(typeof(LinePlotElementTooltipProvider))]
    public class LineplotElement : GenericFormplotBase<StraightnessPlot, LinePoint, LineGeometry>
    {
        /// <summary>
        /// Key under which the extreme line pen is registered in PenMagazine. AdjustProperties also
        /// builds the editor path PenMagazine.ExtremeLinePen from this string, so the drawing code
        /// and the property group both depend on it.
        /// </summary>
        private const string ExtremeLinePen = "ExtremeLinePen"; //Pen for Extreme Lines

        /// <summary>
        /// Key of the evaluation limit pen. It is used for creation, legend text, drawing and the
        /// property group path, so all four places must use this same string.
        /// </summary>
        private const string EvaluationLimitLinePen = "EvaluationLimitLinePen"; //Pen for Evaluation Limit Lines

        /// <summary>
        /// Default styles handed to PenMagazine.CreatePen in InitializePenMagazine. The width is in
        /// the pen's own units, and both defaults are dashed.
        /// </summary>
        private static readonly PenStyle DefaultExtremeLinePen = new PenStyle(Brushes.CornflowerBlue, 0.1, DashStyle.Dash);
        private static readonly PenStyle DefaultEvaluationLimitLinePen = new PenStyle(Brushes.DarkSeaGreen, 0.3, DashStyle.Dash);
        /// <summary>
        /// Anchor at the local origin that InitializeContext passes to each PlotContext it creates.
        /// </summary>
        private static readonly PlotAnchor DefaultAnchor = new PlotAnchor(new Point3D(0, 0, 0), true, true);

        /// <summary>
        /// The empty MultiLineplotData must exist before InitializeContext, because
        /// InitializeContext reads its PlotArea and its sub plot count. The position formatter
        /// starts in millimetres, and InitializeValueFormatter may later switch it to degrees once
        /// rotational data arrives.
        /// </summary>
        public LineplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
            : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            _MultiLinePlotData = new MultiLineplotData(IsSegmentVisible, null);
            // The base class is told not to manage error scaling, projection scaling or the scene.
            // OnChanged computes Scaling itself, and InitializeContext builds the plot context.
            ManageErrorScaling = false;
            ManageProjectionScaling = false;
            ManageScene = false;
            // Starts from the default padding; EndDeserialization may replace it with a size-based
            // padding for older files.
            _Padding = _DefaultPadding;

            InitializeContext();
            PositionFormatter = ValueRepresentationFormatter.CreateConverterForMillimeterValues(true);
        }

        /// <summary>
        /// Selects how AlignPlotArea stretches the vertical data range. MinToMax keeps it,
        /// CenterZero makes it symmetric about zero, ZeroToMax starts it at zero, and any other
        /// value makes AlignPlotArea throw.
        /// </summary>
        protected PlotAreaMode PlotAreaMode { get; set; }

        /// <summary>
        /// Backing fields of the editor properties below. Deserialize writes most of them directly,
        /// without Set, and EndDeserialization then rebuilds the plot context once.
        /// </summary>
        private bool _SpreadPointsEvenly;
        private bool _Rotate;
        private bool _FlipX;
        private bool _FlipY;
        private bool _ShowExtremeLines;
        private bool _ShowEvaluationLimits;
        private bool _ShowXAxisHelperLines;
        private bool _ShowYAxisHelperLines;

        /// <summary>
        /// Default padding in millimetres, passed in the same argument order that
        /// EndDeserialization uses for its vertical, horizontal, horizontal, vertical padding.
        /// </summary>
        private readonly Padding _DefaultPadding = new Padding(new UnitValue(7, PageUnit.Mm),
                                                               new UnitValue(10, PageUnit.Mm),
                                                               new UnitValue(10, PageUnit.Mm),
                                                               new UnitValue(7, PageUnit.Mm));

        private Padding _Padding;

        /// <summary>
        /// Gap between neighbouring subplots in viewport units. GetViewPortPartition drops it to
        /// zero when the gaps alone would fill the viewport.
        /// </summary>
        private double _SubPlotPadding = 5;
        /// <summary>
        /// Middle matches the EnumPropertyMetadata default declared on XAxisPosition.
        /// </summary>
        private XAxisPositionLocation _XAxisPosition = XAxisPositionLocation.Middle;

        /// <summary>
        ///     Contains the plot context for the current plot.
        /// </summary>
        private PlotContext _PlotContext;

        /// <summary>
        ///     Contains the data to be plotted grouped in plot frames.
        /// </summary>
        private MultiLineplotData _MultiLinePlotData;

        /// <summary>
        /// True matches the PropertyMetadata default of ShowEvaluationLimitsText. The text is still
        /// only drawn while ShowEvaluationLimits is set.
        /// </summary>
        private bool _ShowEvaluationLimitsText = true;
        private PlotSeparation _PlotSeparation;

        [I18NName("Prop.Padding", typeof(LineplotElement))]
        [I18NDescription("Padding", typeof(LineplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public Padding Padding
        {
            get => _Padding;
            // A null assignment is stored as Padding.Empty, so Serialize and other readers of
            // Padding never see null.
            set => Set(ref _Padding, value ?? Padding.Empty);
        }

        /// <summary>
        /// Reports support for colored visualization. The styles then steer DrawValues, DrawPeaks,
        /// DrawExtremePoints, DrawExtremeLines, DrawTolerances and DrawNominalValue between their
        /// branches.
        /// </summary>
        protected override bool SupportsColoredVisualization
        {
            get { return true; }
        }

        /// <summary>
        /// Reports support for the OnPeak style, which DrawPeakAsToleranceDeviation handles by
        /// coloring each peak by its tolerance state.
        /// </summary>
        protected override bool SupportsColoredVisualizationStyleOnPeak
        {
            get { return true; }
        }

        /// <summary>
        /// With Middle, DrawPlot draws the X axis through the origin of each subplot. With Top or
        /// Bottom, RenderPlot draws it once behind everything, and DrawEvaluationLimitsText places
        /// its labels at the opposite end of the limit lines.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.XAxisPosition", typeof(LineplotElement))]
        [I18NDescription("XAxisPosition", typeof(LineplotElement))]
        [I18NCategory("Axis", typeof(WellKnownCategories))]
        [EditorProperty]
        [EnumPropertyMetadata(Default = XAxisPositionLocation.Middle, ResourceType = typeof(LineplotElement))]
        public XAxisPositionLocation XAxisPosition
        {
            get { return _XAxisPosition; }
            set { Set(ref _XAxisPosition, value); }
        }

        /// <summary>
        /// When set, OnChanged tells the data to space points evenly. The X axis then uses integer
        /// tick bounding, GetXAxisUnitText shows a point label instead of a length unit, and
        /// ConvertXAxisScaleLabel prints raw numbers.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.SpreadPointsEvenly", typeof(LineplotElement))]
        [I18NDescription("SpreadPointsEvenly", typeof(LineplotElement))]
        [I18NCategory("Axis", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool SpreadPointsEvenly
        {
            get { return _SpreadPointsEvenly; }
            set { Set(ref _SpreadPointsEvenly, value); }
        }

        /// <summary>
        /// Feeds the two stacking flags of MultiLineplotData. The first is true only for None and
        /// the second is false only for BySegment, so None gives (true, true), BySegment gives
        /// (false, false) and any other value gives (false, true).
        /// </summary>
        [Style(false)]
        [I18NName("Prop.PlotSeparation", typeof(LineplotElement))]
        [I18NDescription("PlotSeparation", typeof(LineplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [EnumPropertyMetadata(Default = Formplots.PlotSeparation.None, ResourceType = typeof(PlotSeparation))]
        public PlotSeparation PlotSeparation
        {
            get { return _PlotSeparation; }
            set { Set(ref _PlotSeparation, value); }
        }

        /// <summary>
        /// Turns the plot a quarter turn in CreateLinePlotContext and partitions subplots
        /// horizontally instead of vertically. It also swaps which paper coordinate the axes,
        /// tolerance lines, extreme lines and evaluation limits span.
        /// </summary>
        [I18NName("Prop.Rotate", typeof(LineplotElement))]
        [I18NDescription("Rotate", typeof(LineplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool Rotate
        {
            get { return _Rotate; }
            set { Set(ref _Rotate, value); }
        }

        /// <summary>
        /// Mirrors the X direction by a half turn about the local Y axis. DrawTolerancesText then
        /// takes its reference point from the last visible point instead of the first.
        /// </summary>
        [I18NName("Prop.FlipX", typeof(LineplotElement))]
        [I18NDescription("FlipX", typeof(LineplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool FlipX
        {
            get { return _FlipX; }
            set { Set(ref _FlipX, value); }
        }

        /// <summary>
        /// Mirrors the Y direction by a half turn about the local X axis, which turns positive
        /// deviations toward the other side of the nominal line.
        /// </summary>
        [I18NName("Prop.FlipY", typeof(LineplotElement))]
        [I18NDescription("FlipY", typeof(LineplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool FlipY
        {
            get { return _FlipY; }
            set { Set(ref _FlipY, value); }
        }

        /// <summary>
        /// Gates DrawExtremeLines. The pen it uses is grouped with this flag in AdjustProperties.
        /// </summary>
        [I18NName("Prop.ShowExtremeLines", typeof(LineplotElement))]
        [I18NDescription("ShowExtremeLines", typeof(LineplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ShowExtremeLines
        {
            get { return _ShowExtremeLines; }
            set { Set(ref _ShowExtremeLines, value); }
        }

        /// <summary>
        /// Gates both DrawEvaluationLimits and DrawEvaluationLimitsText. ShowEvaluationLimitsText
        /// only adds a second condition for the labels.
        /// </summary>
        [I18NName("Prop.ShowEvaluationLimits", typeof(LineplotElement))]
        [I18NDescription("ShowEvaluationLimits", typeof(LineplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ShowEvaluationLimits
        {
            get { return _ShowEvaluationLimits; }
            set { Set(ref _ShowEvaluationLimits, value); }
        }

        [Style(false)]
        [I18NName("Prop.ShowEvaluationLimitsText", typeof(LineplotElement))]
        [I18NDescription("ShowEvaluationLimitsText", typeof(LineplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = true)]
        public bool ShowEvaluationLimitsText
        {
            get { return _ShowEvaluationLimitsText; }
            set { Set(ref _ShowEvaluationLimitsText, value); }
        }

        /// <summary>
        /// Helper lines are only drawn when AxisTextVisible is set as well, because DrawXAxis
        /// checks this flag inside that branch.
        /// </summary>
        [I18NName("Prop.ShowXAxisHelperLines", typeof(LineplotElement))]
        [I18NDescription("ShowXAxisHelperLines", typeof(LineplotElement))]
        [I18NCategory("Axis", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ShowXAxisHelperLines
        {
            get { return _ShowXAxisHelperLines; }
            set { Set(ref _ShowXAxisHelperLines, value); }
        }

        /// <summary>
        /// As for the X axis, DrawYAxis draws Y helper lines only when AxisTextVisible is also set.
        /// </summary>
        [I18NName("Prop.ShowYAxisHelperLines", typeof(LineplotElement))]
        [I18NDescription("ShowYAxisHelperLines", typeof(LineplotElement))]
        [I18NCategory("Axis", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ShowYAxisHelperLines
        {
            get { return _ShowYAxisHelperLines; }
            set { Set(ref _ShowYAxisHelperLines, value); }
        }

        public override bool SupportsMultiPlots
        {
            get { return true; }
        }

        /// <summary>
        /// Evenly spread points are numbered, so their ticks are bounded to integers. Otherwise
        /// ticks follow the global length unit: inch for anything other than millimetres.
        /// </summary>
        protected virtual ScaleTickBoundingUnit BoundingUnitXAxis
        {
            get
            {
                if (SpreadPointsEvenly)
                {
                    return ScaleTickBoundingUnit.Integer;
                }

                if (GlobalSettings.Settings.UnitOfLengths != TypeOfMeasureUnit.LengthAsMm)
                {
                    return ScaleTickBoundingUnit.Inch;
                }

                return ScaleTickBoundingUnit.Mm;
            }
        }

        /// <summary>
        /// Deviations are always lengths, so the Y axis bounds ticks to inch or millimetre
        /// according to the global unit, with no integer case.
        /// </summary>
        protected virtual ScaleTickBoundingUnit BoundingUnitYAxis
        {
            get
            {
                if (GlobalSettings.Settings.UnitOfLengths != TypeOfMeasureUnit.LengthAsMm)
                {
                    return ScaleTickBoundingUnit.Inch;
                }

                return ScaleTickBoundingUnit.Mm;
            }
        }

        /// <summary>
        /// Formats X positions for axis labels, evaluation limit labels and the X unit text.
        /// InitializeValueFormatter switches it between millimetres and degrees, and
        /// SetValueFormatterData picks its prefix from the visible points.
        /// </summary>
        protected internal ValueRepresentationFormatter PositionFormatter { get; set; }

        /// <inheritdoc />
        [Browsable(false)]
        public override Vector3D Rotation
        {
            get { return new Vector3D(); }
        }

        /// <summary>
        /// Rebuilds _PlotContext from the aligned plot area and partition 0 of the viewport. It
        /// runs in the constructor, at the end of each OnChanged call and in EndDeserialization, so
        /// Rotate and the Flip flags take effect only through it. DrawPlot later moves the viewport
        /// to each partition in turn.
        /// </summary>
        private void InitializeContext()
        {
            var rotatedPlotArea = AlignPlotArea(_MultiLinePlotData.PlotArea);
            var viewPort = GetViewPortPartition(GetViewportArea(),
                GetPartitioningDirection(), GetNumberOfSubplots(),
                _SubPlotPadding, 0);
            _PlotContext = CreateLinePlotContext(rotatedPlotArea, viewPort, DefaultAnchor, Rotate, FlipX, FlipY);
        }

        public override FormplotDetailModel CreateDetailModel()
        {
            return new LineplotElementDetailModel(this);
        }

        /// <summary>
        /// Returns the vertical range the view is fitted to. An empty area means there is no data
        /// yet, and then a placeholder the size of the viewport, centered on zero, is used.
        /// Otherwise PlotAreaMode reshapes the data range.
        /// </summary>
        private Rect AlignPlotArea(Rect plotArea)
        {
            if (plotArea == Rect.Empty)
            {
                var viewPort = GetViewportArea();
                // For a 100 x 60 viewport the placeholder is Rect(0, -30, 100, 60): the nominal
                // line sits in the middle and the aspect ratio matches the viewport.
                plotArea = new Rect(0, -0.5 * viewPort.Height, viewPort.Width, viewPort.Height);
            }
            else
            {
                switch (PlotAreaMode)
                {
                    case PlotAreaMode.MinToMax:
                        break;
                    case PlotAreaMode.CenterZero:
                        // Example: a range from Top -0.2 to Bottom 0.5 gives maxAbsValue 0.5 and a
                        // rectangle from -0.5 to 0.5, so zero lands in the vertical middle.
                        var maxAbsValue = Math.Max(Math.Abs(plotArea.Top), Math.Abs(plotArea.Bottom));
                        return new Rect(plotArea.Left, -maxAbsValue, plotArea.Width, 2 * maxAbsValue);
                    case PlotAreaMode.ZeroToMax:
                        // The new height is the old Bottom, so with Top -0.2 and Bottom 0.5 the
                        // range becomes 0 to 0.5 and values below zero fall outside the fitted
                        // volume.
                        return new Rect(plotArea.Left, 0, plotArea.Width, plotArea.Bottom);
                    default:
                        throw new ArgumentException($"Unknown {nameof(PlotAreaMode)}: {PlotAreaMode}.");
                }
            }

            return plotArea;
        }

        /// <summary>
        /// Splits the viewport into numberOfPartitions equal slices separated by padding and
        /// returns the slice at partitionIndex. Slices are stacked top to bottom for Vertical and
        /// left to right for Horizontal. The guards reject zero partitions and indices outside 0 to
        /// numberOfPartitions - 1.
        /// </summary>
        private static Rect GetViewPortPartition(Rect viewPort, PartitionDirection dir, int numberOfPartitions, double padding, int partitionIndex)
        {
            if (numberOfPartitions <= 0)
            {
                throw new ArgumentException("Argument numberOfPartitions must be greater than 0.");
            }

            if (partitionIndex < 0)
            {
                throw new ArgumentException("Argument partitionIndex must be not be less than 0.");
            }

            if (partitionIndex >= numberOfPartitions)
            {
                throw new ArgumentException(@"Argument partitionIndex must be be less than the number of partitions.");
            }

            // Only the partitioned dimension is divided; the other dimension keeps the full
            // viewport extent.
            var partitionDimension = (dir == PartitionDirection.Vertical) ? viewPort.Height : viewPort.Width;
            var partitionOffset = (dir == PartitionDirection.Vertical) ? viewPort.Top : viewPort.Left;

            // validate padding
            var totalPadding = (numberOfPartitions - 1) * padding;
            if (totalPadding.IsGreaterThanOrEqualTo(partitionDimension))
            {
                // padding is larger or equal to available space, so we alleviate the issue by decreasing the padding to 0.
                padding = 0;
                totalPadding = 0;
            }

            // calculate partition
            var partitionSize = (partitionDimension - totalPadding) / numberOfPartitions;
            var partitionPosition = partitionOffset + partitionIndex * (partitionSize + padding);

            return (dir == PartitionDirection.Vertical)
                ? new Rect(viewPort.Left, partitionPosition, viewPort.Width, partitionSize)
                : new Rect(partitionPosition, viewPort.Top, partitionSize, viewPort.Height);
        }

        /// <summary>
        /// Builds a fresh context in which the orientation rotations are mounted into the view
        /// before the view volume is fitted. The fitted volume, aspect ratio and viewport therefore
        /// act on the already rotated and mirrored plot.
        /// </summary>
        private static PlotContext CreateLinePlotContext(Rect plotArea, Rect viewPortArea, PlotAnchor plotAnchor, bool rotate, bool flipX, bool flipY)
        {
            var plotContext = new PlotContext();

            // The identity pushed here is what the following Combine calls accumulate onto; the
            // matching Pop follows MountView.
            plotContext.Transformation.Push(new IdentityTransformation());
            if (rotate)
            {
                // A rotation of -π/2 about Z maps local (1, 0) to (0, -1) and (0, 1) to (1, 0), so
                // positions run along the former Y direction and deviations along X.
                plotContext.Transformation.Combine(new RotationXYZTransformation(0, 0, -Math.PI / 2.0));
            }

            if (flipX)
            {
                // A half turn about Y maps (x, y, z) to (-x, y, -z), which mirrors only the
                // in-plane X direction.
                plotContext.Transformation.Combine(new RotationXYZTransformation(0, Math.PI, 0));
            }

            if (flipY)
            {
                // A half turn about X maps (x, y, z) to (x, -y, -z), which mirrors only the
                // in-plane Y direction. Combined with FlipX, the two give a half turn in the
                // plane.
                plotContext.Transformation.Combine(new RotationXYZTransformation(Math.PI, 0, 0));
            }

            // MountView is called while the combined orientation is on top of the transformation
            // stack. The stack is popped afterwards, so later pushes on this context start again
            // from the entry below.
            plotContext.MountView();
            plotContext.Transformation.Pop();

            // The view volume is fitted before aspect ratio preservation and the viewport are set,
            // and the anchor is applied last to the finished view.
            plotContext.FitViewVolumeTo(plotArea);
            plotContext.View.SetAspectRatioPreservation(true);

            plotContext.View.SetViewPort(viewPortArea);
            plotContext.SetAnchor(plotAnchor);

            return plotContext;
        }

        /// <summary>
        /// Returns the reciprocal of the paper length of one local Y unit. OnChanged multiplies it
        /// by ErrorScaling.Factor. Example: if one Y unit is 4 mm on paper the correction is 0.25,
        /// and with factor 100 Scaling is 25, so a deviation of 0.01 becomes 0.25 units, which is 1
        /// mm on paper, or 0.01 × 100.
        /// </summary>
        private double CalculateProjectionCorrection()
        {
            var axisO = _PlotContext.TransformLocalToPaper(new Vector3D(0.0, 1.0, 0.0));
            return 1 / axisO.Length;
        }

        /// <inheritdoc />
        protected override void InitializePenMagazine()
        {
            // The base plane is hidden but takes the axis pen style. The nominal line pen defaults
            // to transparent, so DrawNominalValue draws nothing visible unless a user gives that
            // pen a color.
            base.InitializePenMagazine();
            PenMagazine.SetVisibility(BasePlanePen, false);
            PenMagazine.UpdatePen(BasePlanePen, PenMagazine.GetPenStyle(AxisPen));

            PenMagazine.UpdatePen(NominalValuePen, new PenStyle(Brushes.Transparent, 0.3));
            // Both new pens are registered under this class for the Appearance category and the
            // GdtElement legend. Only the evaluation limit pen gets an explicit legend text.
            PenMagazine.CreatePen(ExtremeLinePen, DefaultExtremeLinePen, typeof(LineplotElement), WellKnownCategories.Appearance, true, PenLegendCategory.GdtElement);
            PenMagazine.CreatePen(EvaluationLimitLinePen, DefaultEvaluationLimitLinePen, typeof(LineplotElement), WellKnownCategories.Appearance, true, PenLegendCategory.GdtElement);
            PenMagazine.SetLegendText(EvaluationLimitLinePen, ResourceHelper.Get<LineplotElement>("EvaluationLimitLinePen_LegendText"));
        }

        /// <summary>
        /// Tries the base auto scale first. If that gives NaN, it falls back to fitting the aligned
        /// plot height into the viewport: width when rotated, because deviations then run
        /// horizontally, otherwise height. Example: viewport height 80 mm and plot height 0.4 give
        /// 200 before PlotBaseHelper.RoundValue.
        /// </summary>
        private double CalculateAutoScale()
        {
            var autoScale = CalculateAutoScale(0);
            if (!double.IsNaN(autoScale))
            {
                return autoScale;
            }

            var size = AlignPlotArea(_MultiLinePlotData.PlotArea).Height; // plot space size
            var port = _PlotContext.View.ViewPort; // viewport size in mm
            var autoCalculatedScale = Rotate ? port.Width / size : port.Height / size;
            return PlotBaseHelper.RoundValue(autoCalculatedScale);
        }

        protected override DirPoint<LinePoint, LineGeometry>[] CreatePlotPoints(int filterStatus)
        {
            // Not needed
            return new DirPoint<LinePoint, LineGeometry>[0];
        }

        /// <inheritdoc />
        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // The base runs first, so Data, Filter and the other inherited values read below
            // already hold their new state.
            base.OnChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Data):
                    // A new data set replaces the whole MultiLineplotData with the current
                    // visibility callback, stacking flags, spreading, filter and segment
                    // connection. The formatters and the info table are then rebuilt, because
                    // their values depend on the points.
                    _MultiLinePlotData = new MultiLineplotData(
                        IsSegmentVisible, Data, PlotSeparation == PlotSeparation.None,
                        PlotSeparation != PlotSeparation.BySegment,
                        SpreadPointsEvenly, Filter, ConnectSegments);
                    InitializeValueFormatter();
                    SetValueFormatterData();

                    InitializeInfoTable();
                    break;
                case nameof(SpreadPointsEvenly):
                    // The other option changes update the existing data object in place instead of
                    // rebuilding it. Filter also reinitializes the formatters, because the set of
                    // visible points changed.
                    _MultiLinePlotData.SetEvenPointSpreading(SpreadPointsEvenly);
                    break;
                case nameof(Filter):
                    _MultiLinePlotData.SetPointFilter(Filter);
                    InitializeValueFormatter();
                    SetValueFormatterData();
                    break;
                case nameof(ConnectSegments):
                    _MultiLinePlotData.SetSegmentConnecting(ConnectSegments);
                    break;
                case nameof(PlotSeparation):
                    // Uses the same flag mapping as the Data case, so both paths give the same
                    // stacking for a given PlotSeparation.
                    _MultiLinePlotData.SetDataStacking(
                        PlotSeparation == PlotSeparation.None,
                        PlotSeparation != PlotSeparation.BySegment);
                    break;
                case nameof(SegmentSelection):
                    _MultiLinePlotData.UpdatedSegmentSelection();
                    break;
            }

            // Runs for every property name, including ones not handled above, so orientation flags
            // and padding take effect here.
            InitializeContext();

            if (ErrorScaling.Auto)
            {
                // The handler is detached while Factor is assigned, so this assignment does not
                // raise ErrorScalingChanged and start another round of updates. A NaN auto scale
                // falls back to a factor of 1.
                ErrorScaling.Changed -= ErrorScalingChanged;
                var autoScale = CalculateAutoScale();
                ErrorScaling.Factor = !double.IsNaN(autoScale) ? autoScale : 1;
                ErrorScaling.Changed += ErrorScalingChanged;
            }

            // With both scale length and error scaling fixed, the two are linked by factor = scale
            // length / error length. Example: a 10 mm scale length and a 0.01 mm error length give
            // a factor of 1000.
            if (propertyName == nameof(ErrorLength) && !FormplotScale.ScaleLength.Auto && !ErrorScaling.Auto)
            {
                ErrorScaling.Factor = FormplotScale.ScaleLength.Length.AsMm / ErrorLength.AsMm;
            }
            else if (propertyName == "Scale.ScaleLength" || propertyName == nameof(ErrorScaling))
            {
                if (!FormplotScale.ScaleLength.Auto && !ErrorScaling.Auto)
                {
                    ErrorLength = FormplotScale.ScaleLength.Length / ErrorScaling.Factor;
                }
            }

            // Recomputed on every call from the freshly built context, so Rotate or viewport
            // changes are reflected in the deviation scale that every drawing method uses.
            Scaling = CalculateProjectionCorrection() * ErrorScaling.Factor;
        }

        /// <inheritdoc />
        protected override void InitializeValueFormatter()
        {
            base.InitializeValueFormatter();
            // If any data set is rotational, positions are formatted in degrees, mixed data
            // included. GetXAxisUnitText later clears the unit text for the mixed case.
            var (_, isRotational) = GetCharacteristicTypes();
            PositionFormatter = isRotational
                ? ValueRepresentationFormatter.CreateConverterForDegreeValues(true)
                : ValueRepresentationFormatter.CreateConverterForMillimeterValues(true);
        }

        /// <summary>
        /// Chooses the display prefixes from the actual magnitudes of the visible deviations (Y)
        /// and positions (X). With several subplots the formatters keep whatever prefix they
        /// already had.
        /// </summary>
        private void SetValueFormatterData()
        {
            if (GetNumberOfSubplots() == 1)
            {
                var ordinateValues = _MultiLinePlotData.SubLineplots[0]
                    .GetVisiblePoints()
                    .Select(v => v.Direction.Y).ToList();
                DeviationValueFormatter.SetBestDestinationPrefixForValues(ordinateValues);

                var abscissaValues = _MultiLinePlotData.SubLineplots[0]
                    .GetVisiblePoints()
                    .Select(v => v.Position.X).ToList();
                PositionFormatter.SetBestDestinationPrefixForValues(abscissaValues);
            }
        }

        /// <inheritdoc />
        protected override void RenderPlot(DrawingContext dc)
        {
            // Drawing order sets the stacking: background first, then axes and overlays, then the
            // per-subplot plot content on top.
            DrawBackground(dc);
            // Position X-Axis behind plot to have control over the drawing order.
            if (XAxisPosition != XAxisPositionLocation.Middle)
            {
                DrawXAxis(_PlotContext, dc);
            }

            // The Y axis is drawn once with the viewport currently set on _PlotContext, not once
            // per subplot.
            DrawYAxis(_PlotContext, dc);

            DrawDescription(dc);
            DrawScaleOverlay(dc);
            DrawCoordinateSystemOverlay(dc);

            DrawPlot(_PlotContext, dc);
        }

        /// <summary>
        /// Draws the scale bar only when it is visible, and writes the length it actually drew back
        /// to FormplotScale.ActualScaleLength.
        /// </summary>
        private void DrawScaleOverlay(DrawingContext dc)
        {
            if (!FormplotScale.ScaleVisible)
            {
                return;
            }

            // ScaleLocation is a fraction of the element size. Example: (0.1, 0.9) on a 100 x 60
            // mm element places the scale at (10, 54) mm. One plot unit is ErrorScaling.Factor
            // millimetres on paper.
            var scaleRenderer = new ScaleRenderer
            {
                Position = new Point(Transform.Size.Width.AsMm * FormplotScale.ScaleLocation.X, Transform.Size.Height.AsMm * FormplotScale.ScaleLocation.Y),
                OnePlotUnitOnPaperInMm = ErrorScaling.Factor,
                PrintUnit = GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? PageUnit.Mm : PageUnit.Inch,
                RotationAngleOfScale = FormplotScale.RotationAngle,
                ShowScalingFactor = FormplotScale.ShowActualScalingFactor,
                ShowScalingLength = FormplotScale.ShowActualScaleLength,
                ScaleDeltaFactor = 0.0
            };
            // The auto length is computed from the renderer's own settings and the element width,
            // so all other renderer properties must be assigned before this line.
            scaleRenderer.LengthOnPaperInMm = FormplotScale.ScaleLength.Auto
                ? ScaleHelper.ComputeAutoScaleLengthInMm(scaleRenderer, Transform.Size.Width.AsMm)
                : FormplotScale.ScaleLength.Length.AsMm;
            scaleRenderer.DrawScale(dc, new Pen(Brushes.Black, 0.1), AxisTextFont);

            FormplotScale.ActualScaleLength = scaleRenderer.LengthOnPaperInMm;
        }

        /// <summary>
        /// Draws a small X/Y/Z axis cross showing how the measurement coordinate system appears
        /// under the current plot transformation. It is placed at CoordinateSystemLocation as a
        /// fraction of the element size.
        /// </summary>
        private void DrawCoordinateSystemOverlay(DrawingContext dc)
        {
            if (!ShowCoordinateSystem)
            {
                return;
            }

            var csMatrix = Matrix3D.Identity;
            // A temporary entry is pushed so the permutation below affects only this overlay. The
            // Pop follows once the three axis vectors have been projected.
            _PlotContext.Transformation.CombineAndPush(new IdentityTransformation());

            if (_MultiLinePlotData.HasCharacteristics())
            {
                // Only the first raw data entry supplies the coordinate system. Its matrix columns
                // (M11..M31, M12..M32, M13..M33) are the X, Y and Z axis directions.
                var plotData = _MultiLinePlotData.RawPlotData.Data[0].Formplot.Data;
                csMatrix = plotData.Actual.CoordinateSystem.ToMatrix();

                if (plotData.OriginalFormplotType == FormplotTypes.Straightness
                    || plotData.OriginalFormplotType == FormplotTypes.Flatness)
                {
                    // Straightness and flatness data get their Y and Z coordinates swapped before
                    // projection.
                    _PlotContext.Transformation.Combine(new PermutationTransformation(CoordIdx.X, CoordIdx.Z, CoordIdx.Y));
                }
            }

            var xAxisVector = GetAxisVectorOnPaper(_PlotContext, new Vector3D(csMatrix.M11, csMatrix.M21, csMatrix.M31));
            var yAxisVector = GetAxisVectorOnPaper(_PlotContext, new Vector3D(csMatrix.M12, csMatrix.M22, csMatrix.M32));
            var zAxisVector = GetAxisVectorOnPaper(_PlotContext, new Vector3D(csMatrix.M13, csMatrix.M23, csMatrix.M33));
            _PlotContext.Transformation.Pop();

            // Adding each projected vector to the origin yields the three axis tip points that
            // CoordinateSystem.DrawAxis receives by index 0, 1 and 2.
            var start = new Point3D() + xAxisVector;
            var direction = new Point3D() + yAxisVector;
            var startZ = new Point3D() + zAxisVector;

            var axisArray = new[] { start, direction, startZ };

            // Moves the drawing origin to the overlay location; the matching dc.Pop follows the
            // three DrawAxis calls.
            dc.PushTransform(new TranslateTransform(CoordinateSystemLocation.X * Transform.Size.Width.AsMm, CoordinateSystemLocation.Y * Transform.Size.Height.AsMm));
            var pen = new Pen(Brushes.Black, 0.1);
            CoordinateSystem.DrawAxis(dc, axisArray, 0, pen, "X", AxisTextFont, LineCap.NoLineCap);
            CoordinateSystem.DrawAxis(dc, axisArray, 1, pen, "Y", AxisTextFont, LineCap.NoLineCap);
            CoordinateSystem.DrawAxis(dc, axisArray, 2, pen, "Z", AxisTextFont, LineCap.NoLineCap);
            dc.Pop();
        }

        /// <summary>
        /// Rebuilds the info table from its setup: one fill-width column per configured column,
        /// each cell holding the resolved system variable text of its setup item. The result
        /// replaces InfoTable.TableData whenever Data changes.
        /// </summary>
        private void InitializeInfoTable()
        {
            var data = new MiniTableData(InfoTableSetup.RowCount);
            var style = new MiniTableStyle();

            for (var col = 0; col < InfoTableSetup.ColumnCount; col++)
            {
                var column = data.CreateColumn(MiniTableColumnSizeBehavior.FillWidth);
                for (var row = 0; row < InfoTableSetup.RowCount; row++)
                {
                    data[column, row] = new MiniTableDataItem(ResolveSystemVariable(InfoTableSetup.GetItem(col, row)), style);
                }
            }

            InfoTable.TableData = data;
        }

        /// <summary>
        /// Projects a coordinate axis onto paper and scales it to a fixed drawn length, or to zero
        /// if it points nearly out of the paper plane. The norm uses only the paper X and Y
        /// components.
        /// </summary>
        private Vector3D GetAxisVectorOnPaper(PlotContext plotContext, Vector3D elementSystemVector)
        {
            var elementSystemVectorOnPaper = plotContext.TransformLocalToPaper3D(elementSystemVector);
            var norm = Math.Sqrt(elementSystemVectorOnPaper.X * elementSystemVectorOnPaper.X + elementSystemVectorOnPaper.Y * elementSystemVectorOnPaper.Y);
            // The target length is a tenth of the smaller element side, capped at 10 mm by the
            // normalization below. Example: a 60 x 80 mm element gives 6 mm, so the vector is
            // scaled by 0.6 and then by 10/norm, which gives 6 mm.
            var lengthInMm = 0.1 * Math.Min(Transform.Size.Height.AsMm, Transform.Size.Width.AsMm);
            if (lengthInMm.IsLessThan(10))
            {
                // CS-Plot is neat small for small plots
                elementSystemVectorOnPaper = elementSystemVectorOnPaper * lengthInMm / 10;
            }

            // An axis with almost no in-plane component, such as one looking straight out of the
            // paper, is dropped to zero length, so no arrow is drawn in a direction made up only
            // of rounding noise.
            return norm.IsGreaterThan(0.01) // numeric deviations of transformed initial vector are usually 10^-15 ... 10^-16
                ? elementSystemVectorOnPaper * 10 / norm
                : elementSystemVectorOnPaper * 0;
        }

        private void DrawBackground(DrawingContext dc)
        {
            // A solid transparent background is skipped entirely. Otherwise the whole element
            // rectangle is filled, padding included.
            if (!BackgroundBrush.IsSolidTransparentBrush())
            {
                var size = Transform.Size.AsMm;
                dc.DrawGeometry(BackgroundBrush.CreateBrush(), null, WpfTools.CreatePolygonGeometry(true, false, new Point(0, 0), new Point(size.Width, 0), new Point(size.Width, size.Height), new Point(0, size.Height)));
            }
        }

        /// <summary>
        /// Draws each subplot into its own viewport slice. Each pass overwrites the viewport of the
        /// shared _PlotContext, which is the same object as plotContext here, so everything drawn
        /// inside the loop is placed in the current slice.
        /// </summary>
        private void DrawPlot(PlotContext plotContext, DrawingContext dc)
        {
            var subPlots = GetNumberOfSubplots();

            for (var index = 0; index < subPlots; ++index)
            {
                // Uses the same direction, gap and count as InitializeContext, so slice 0 here
                // matches the slice the context was built with.
                _PlotContext.View.SetViewPort(GetViewPortPartition(GetViewportArea(), GetPartitioningDirection(), subPlots, _SubPlotPadding, index));

                if (XAxisPosition == XAxisPositionLocation.Middle)
                {
                    DrawXAxis(_PlotContext, dc);
                }

                // The clip is the whole element, not the viewport slice, so curves may run into
                // the padding but not past the element edge. Texts and page positions are handled
                // after dc.Pop, outside the clip.
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, Transform.Size.AsMm.Width, Transform.Size.AsMm.Height)));
                DrawTolerances(plotContext, dc, _MultiLinePlotData.SubLineplots[index]);
                DrawPeaks(plotContext, dc, _MultiLinePlotData.SubLineplots[index].GetVisiblePoints());
                DrawNominalValue(plotContext, dc);
                // GetExtremePoints builds a fresh list for each call, so the markers and the lines
                // read the same extremes computed twice.
                DrawExtremePoints(plotContext, dc, GetExtremePoints(_MultiLinePlotData.SubLineplots[index]));
                DrawExtremeLines(plotContext, dc, GetExtremePoints(_MultiLinePlotData.SubLineplots[index]));
                DrawEvaluationLimits(plotContext, dc, _MultiLinePlotData.SubLineplots[index].GetEvaluationLimits());
                DrawValues(plotContext, dc, _MultiLinePlotData.SubLineplots[index].GetVisiblePoints(), _MultiLinePlotData.CharacteristicDictionary);
                dc.Pop();

                DrawEvaluationLimitsText(plotContext, dc, _MultiLinePlotData.SubLineplots[index].GetEvaluationLimits());
                DrawTolerancesText(plotContext, dc, _MultiLinePlotData.SubLineplots[index].GetVisiblePoints());

                // Registers the paper positions of this subplot's points through AddPagePosition
                // after drawing, using the same viewport slice the points were drawn in.
                GeneratePagePositions(plotContext, _MultiLinePlotData.SubLineplots[index].GetVisiblePoints());
            }
        }

        private void DrawValues(PlotContext plotContext, DrawingContext dc, DirPoint<LinePoint, LineGeometry>[] plotPoints, IDictionary<Formplot<LinePoint, LineGeometry>, CharacteristicInfo> characteristicDictionary)
        {
            // None and OnPeak keep the plain connection line, because their coloring happens on
            // the peaks. The line-based styles replace it with a tolerance-usage gradient.
            if (ColoredVisualizationStyle == ColoredVisualizationStyle.None
                || ColoredVisualizationStyle == ColoredVisualizationStyle.OnPeak)
            {
                DrawConnectionLines(plotContext, dc, plotPoints, characteristicDictionary);
            }
            else
            {
                DrawColoredVisualization(plotContext, dc, plotPoints, ColoredVisualizationStyle);
            }
        }

        private PartitionDirection GetPartitioningDirection()
        {
            // Rotating swaps which direction the plot runs, so subplots sit side by side when
            // rotated and stacked otherwise.
            return Rotate ? PartitionDirection.Horizontal : PartitionDirection.Vertical;
        }

        /// <summary>
        /// The subplot count comes from the data grouping; GetViewPortPartition rejects a count of
        /// zero.
        /// </summary>
        private int GetNumberOfSubplots()
        {
            return _MultiLinePlotData.SubLineplots.Count;
        }

        /// <summary>
        /// Empty DirPoints in the list separate runs. Each run is collected as paper coordinates
        /// and drawn as one polyline with the pen of its last point. A run is also split early when
        /// the tolerance state changes between neighbours, or, with PerSegment colors, when the
        /// color index changes.
        /// </summary>
        private void DrawConnectionLines(PlotContext plotContext, DrawingContext dc, IList<DirPoint<LinePoint, LineGeometry>> plotPoints, IDictionary<Formplot<LinePoint, LineGeometry>, CharacteristicInfo> characteristicDictionary)
        {
            if (plotPoints.IsEmpty())
            {
                return;
            }

            string connectionLinePenName = null;
            var lastColorSchemeIndex = -1;
            var coordinates = new List<Point>(plotPoints.Count);
            for (var i = 0; i < plotPoints.Count; i++)
            {
                var currentPlotpoint = plotPoints[i];
                var nextPlotPoint = DirPoint<LinePoint, LineGeometry>.Empty;
                if (i < plotPoints.Count - 1)
                {
                    nextPlotPoint = plotPoints[i + 1];
                }

                if (currentPlotpoint != DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    // The pen is chosen from the current point. A run that ends at a separator is
                    // therefore drawn with the pen of its last non-empty point.
                    connectionLinePenName = SelectConnectionLinePen(currentPlotpoint);
                }

                if (ColorScheme != ColorSchemeStyle.None && currentPlotpoint != DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    var schemeIndex = CalculateColorSchemeIndex(currentPlotpoint, characteristicDictionary);
                    // Multi-color pens are updated only when the scheme index changes and is
                    // valid, so long runs of one segment do not update the pens for each point.
                    if (lastColorSchemeIndex != schemeIndex && schemeIndex >= 0)
                    {
                        PenMagazine.UpdateMultiColorPens(CalculateColorSchemeName(currentPlotpoint), schemeIndex);
                        lastColorSchemeIndex = schemeIndex;
                    }
                }

                var nextColorSchemeIndex = -1;
                // The next point's color index is only needed for PerSegment, where a color change
                // between neighbours splits the run.
                if (ColorScheme == ColorSchemeStyle.PerSegment && nextPlotPoint != DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    nextColorSchemeIndex = CalculateColorSchemeIndex(nextPlotPoint, characteristicDictionary);
                }

                if (currentPlotpoint == DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    // A separator flushes the run only when it holds at least two coordinates,
                    // because a single point cannot form a line.
                    if (coordinates.IsMultiple())
                    {
                        var connectionPen = PenMagazine.GetPen(connectionLinePenName);
                        if (!connectionPen.Brush.IsTransparentBrush())
                        {
                            // Note: Don't use Pen.DashCap = PenLineCap.Round to get round lines, because it results in lines with
                            // performance bottle-necks during rendering in comparison to drawing multiple small lines.
                            WpfTools.DrawPolygonAsConnectedLines(dc, connectionPen, coordinates);
                        }

                        coordinates.Clear();
                    }
                }
                else
                {
                    // Splits when exactly one of the two points has PointState.None, or when the
                    // PerSegment color differs. Example: A at (0, 0) in state None and B at (2, 4)
                    // flagged: mid (1, 2); A to mid is drawn with A's pen, and the next run starts
                    // at mid, so B's pen colors the rest.
                    if (nextPlotPoint != DirPoint<LinePoint, LineGeometry>.Empty
                        && ((currentPlotpoint.Status == (int)PointState.None)
                            != (nextPlotPoint.Status == (int)PointState.None)
                            || (ColorScheme == ColorSchemeStyle.PerSegment && lastColorSchemeIndex != nextColorSchemeIndex)))
                    {
                        // Use virtual point in the middle between two plot points having different state or different color
                        // for proper connection line visualization and better performance. Think of plot with 5.000 points of
                        // which only one in a very visible distance is colored.
                        var currentPos = plotContext.TransformLocalToPaper(currentPlotpoint.PerformErrorScaling(Scaling));
                        var nextPos = plotContext.TransformLocalToPaper(nextPlotPoint.PerformErrorScaling(Scaling));
                        var midPos = new Point(0.5 * (currentPos.X + nextPos.X), 0.5 * (currentPos.Y + nextPos.Y));

                        coordinates.Add(currentPos);
                        coordinates.Add(midPos);

                        var connectionPen = PenMagazine.GetPen(connectionLinePenName);
                        if (!connectionPen.Brush.IsTransparentBrush())
                        {
                            // Note: Don't use Pen.DashCap = PenLineCap.Round to get round lines, because it results in lines with
                            // performance bottle-necks during rendering in comparison to drawing multiple small lines.
                            WpfTools.DrawPolygonAsConnectedLines(dc, connectionPen, coordinates);
                        }

                        coordinates.Clear();
                        coordinates.Add(midPos);
                    }
                    else
                    {
                        // Ordinary points are appended with error scaling applied, so the curve
                        // shows deviations scaled by Scaling around the nominal positions.
                        coordinates.Add(plotContext.TransformLocalToPaper(currentPlotpoint.PerformErrorScaling(Scaling)));
                    }
                }
            }

            // Flushes the last run, which is not followed by a separator.
            if (coordinates.IsMultiple())
            {
                var connectionPen = PenMagazine.GetPen(connectionLinePenName);
                if (!connectionPen.Brush.IsTransparentBrush())
                {
                    // Note: Don't use Pen.DashCap = PenLineCap.Round to get round lines, because it results in lines with
                    // performance bottle-necks during rendering in comparison to drawing multiple small lines.
                    WpfTools.DrawPolygonAsConnectedLines(dc, connectionPen, coordinates);
                }
            }
        }

        /// <summary>
        /// Returns the color slot of a point for the active ColorScheme, or -1 when the point is
        /// empty, there is no data or the point has no segment. PerSegment gives the segment's
        /// index within its formplot, clamped to at least 0. PerCharacteristic takes the index from
        /// the dictionary. PerFormplotData gives the position of the matching raw data entry by
        /// Guid.
        /// </summary>
        private int CalculateColorSchemeIndex(DirPoint<LinePoint, LineGeometry> dirPt, IDictionary<Formplot<LinePoint, LineGeometry>, CharacteristicInfo> characteristicDictionary)
        {
            if (dirPt == DirPoint<LinePoint, LineGeometry>.Empty || !_MultiLinePlotData.HasData())
            {
                return -1;
            }

            var p = GetPoint(dirPt);
            var segment = p?.Segment;
            if (segment == null)
            {
                return -1;
            }

            switch (ColorScheme)
            {
                case ColorSchemeStyle.PerSegment:
                    return Math.Max(0, segment.Formplot.Segments.IndexOf(p.Segment));
                case ColorSchemeStyle.PerCharacteristic:
                    if (!characteristicDictionary.TryGetValue(segment.Formplot, out var chinfo))
                    {
                        return -1;
                    }
                    return chinfo.Index;
                case ColorSchemeStyle.PerFormplotData:
                    if (!SegmentCharacteristicMap.TryGetValue(segment, out var formplot))
                    {
                        return -1;
                    }

                    return _MultiLinePlotData.RawPlotData.Data.IndexOf(ld => ld.Formplot.Guid.Equals(formplot.Guid));
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Builds the legend name for a point's color: the segment name by default, prefixed or
        /// replaced by the formplot name only when the data holds more than one distinct formplot
        /// name. Returns an empty string in the same cases where the index method returns -1, and
        /// also when the segment has no mapped formplot.
        /// </summary>
        protected sealed override string CalculateColorSchemeName(DirPoint<LinePoint, LineGeometry> dirPt)
        {
            if (dirPt == DirPoint<LinePoint, LineGeometry>.Empty || !_MultiLinePlotData.HasData())
            {
                return "";
            }

            var p = GetPoint(dirPt);
            var segment = p?.Segment;
            if (segment == null)
            {
                return "";
            }

            if (!SegmentCharacteristicMap.TryGetValue(segment, out var formplot))
            {
                return "";
            }

            var colorSchemeName = segment.Name;
            switch (ColorScheme)
            {
                case ColorSchemeStyle.PerSegment:
                    var formplotName = string.Empty;
                    if (Data.Data.Select(ld => ld.Formplot.Name).Distinct().ToArray().Length > 1)
                    {
                        formplotName = formplot.Name;
                    }

                    if (!string.IsNullOrWhiteSpace(formplotName))
                    {
                        // Example: formplots "A" and "B" with segment "S1" give "A - S1". A
                        // segment with a null name gives just "A".
                        colorSchemeName = formplotName + (colorSchemeName != null ? (" - " + colorSchemeName) : "");
                    }

                    break;
                case ColorSchemeStyle.PerCharacteristic:
                    var nameOfCharacteristic = string.Empty;
                    if (Data.Data.Select(ld => ld.Formplot.Name).Distinct().ToArray().Length > 1)
                    {
                        // Per characteristic, the formplot name replaces the segment name, but
                        // only when several formplot names exist; with a single name the segment
                        // name stays.
                        nameOfCharacteristic = formplot.Name;
                    }

                    if (!string.IsNullOrWhiteSpace(nameOfCharacteristic))
                    {
                        colorSchemeName = nameOfCharacteristic;
                    }
                    break;
                case ColorSchemeStyle.PerFormplotData:
                    var prefix = string.Empty;
                    if (Data.Data.Select(ld => ld.Formplot.Name).Distinct().ToArray().Length > 1)
                    {
                        prefix = formplot.Name;
                    }

                    // Per formplot data, the measurement time of the raw data entry with the same
                    // Guid names the color. It is prefixed with the formplot name when several
                    // names exist, for example "A - " followed by the time.
                    var time = _MultiLinePlotData.RawPlotData.Data.First(ld => ld.Formplot.Guid.Equals(formplot.Guid)).MeasurementTime;
                    colorSchemeName = !string.IsNullOrWhiteSpace(prefix) ? $"{prefix} - {time}" : $"{time}";
                    break;
            }

            return colorSchemeName;
        }

        /// <summary>
        /// Draws each pair of neighbouring points as a round-capped gradient line between their
        /// tolerance usages. Pairs touching an empty point are skipped, so separators leave gaps.
        /// </summary>
        private void DrawColoredVisualization(PlotContext plotContext, DrawingContext dc, DirPoint<LinePoint, LineGeometry>[] points, ColoredVisualizationStyle coloredVisualizationStyle)
        {
            for (var i = 1; i < points.Length; i++)
            {
                var lastPt = points[i - 1];
                var pt = points[i];

                if (lastPt == DirPoint<LinePoint, LineGeometry>.Empty || pt == DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    continue;
                }

                Point start, stop;
                switch (coloredVisualizationStyle)
                {
                    // OnConnectionLine follows the error-scaled curve, and OnNominalLine draws
                    // along the nominal positions without deviation. Any other style returns at
                    // the first drawable pair.
                    case ColoredVisualizationStyle.OnConnectionLine:
                        start = plotContext.TransformLocalToPaper(lastPt.PerformErrorScaling(Scaling));
                        stop = plotContext.TransformLocalToPaper(pt.PerformErrorScaling(Scaling));
                        break;

                    case ColoredVisualizationStyle.OnNominalLine:
                        start = plotContext.TransformLocalToPaper(lastPt.Position);
                        stop = plotContext.TransformLocalToPaper(pt.Position);
                        break;

                    default:
                        return;
                }

                var colorScale = new Pen(CreateToleranceUsageGradient(lastPt.ToleranceUsage, pt.ToleranceUsage, start, stop), ColoredVisualizationThickness)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round
                };
                dc.DrawLine(colorScale, start, stop);
            }
        }

        private void DrawDescription(DrawingContext dc)
        {
            // Skipped when the description is hidden or has no text.
            if (PlotDescription.Visible && !string.IsNullOrEmpty(PlotDescription.Description))
            {
                DrawPlotDescriptionTextInternal(dc);
            }
        }

        /// <summary>
        /// Ticks, labels, unit label and helper lines appear only with AxisTextVisible. The axis
        /// line is drawn in every case and last, so it lies above its ticks.
        /// </summary>
        private void DrawXAxis(PlotContext plotContext, DrawingContext dc)
        {
            var axisPen = PenMagazine.GetPen(AxisPen);
            var xAxis = CreateXAxis(plotContext);

            if (AxisTextVisible)
            {
                var helperLinesPen = PenMagazine.GetPen(AuxiliaryLinesPen);
                xAxis.DrawTicks(dc, axisPen);
                xAxis.DrawLabels(dc, AxisTextFont);
                xAxis.DrawUnitLabel(dc, AxisTextFont);
                if (ShowXAxisHelperLines)
                {
                    xAxis.DrawHelperLines(dc, helperLinesPen);
                }
            }

            xAxis.DrawAxis(dc, axisPen);
        }

        /// <summary>
        /// True when value lies above Upper or below Lower; a missing bound counts as unbounded and
        /// a null limit is never exceeded. Example: limits -0.05 and 0.05 with value 0.07 give
        /// true, and 0.03 gives false. The comparison helpers decide the exact behaviour on the
        /// boundary.
        /// </summary>
        internal static bool IsOutOfLimit(double value, Tolerance limit)
        {
            return limit != null && ((limit.Upper.HasValue && limit.Lower.HasValue && (value.IsGreaterThan(limit.Upper.Value) || value.IsLessThan(limit.Lower.Value))) || (limit.Upper.HasValue && limit.Upper.Value.IsLessThan(value)) || (limit.Lower.HasValue && limit.Lower.Value.IsGreaterThan(value)));
        }

        private void DrawYAxis(PlotContext plotContext, DrawingContext dc)
        {
            var axisPen = PenMagazine.GetPen(AxisPen);
            var yAxis = CreateYAxis(plotContext);

            if (AxisTextVisible)
            {
                var helperLinesPen = PenMagazine.GetPen(AuxiliaryLinesPen);

                // With several subplots one Y axis cannot label each slice. Only the unit label is
                // drawn here, and DrawTolerancesText labels each subplot's tolerance levels
                // instead.
                if (GetNumberOfSubplots() == 1)
                {
                    yAxis.DrawTicks(dc, axisPen);
                    yAxis.DrawLabels(dc, AxisTextFont);
                }

                yAxis.DrawUnitLabel(dc, AxisTextFont);
                if (ShowYAxisHelperLines)
                {
                    yAxis.DrawHelperLines(dc, helperLinesPen);
                }
            }

            yAxis.DrawAxis(dc, axisPen);
        }

        private void DrawPeaks(PlotContext plotContext, DrawingContext dc, IEnumerable<DirPoint<LinePoint, LineGeometry>> plotPoints)
        {
            // Peaks are drawn only for None and OnPeak, and only when PeaksVisible. None uses pens
            // by point type, while OnPeak colors each peak by its tolerance state.
            if (ColoredVisualizationStyle != ColoredVisualizationStyle.None
                && ColoredVisualizationStyle != ColoredVisualizationStyle.OnPeak)
            {
                return;
            }

            if (!PeaksVisible)
            {
                return;
            }

            switch (ColoredVisualizationStyle)
            {
                case ColoredVisualizationStyle.None:
                    DrawPeakAsDeviation(plotContext, dc, plotPoints);
                    break;
                case ColoredVisualizationStyle.OnPeak:
                    DrawPeakAsToleranceDeviation(plotContext, dc, plotPoints);
                    break;
            }
        }

        /// <summary>
        /// Draws each peak as a line from the nominal position to the error-scaled point. The pen
        /// is looked up again only when the point type changes.
        /// </summary>
        private void DrawPeakAsDeviation(PlotContext plotContext, DrawingContext dc, IEnumerable<DirPoint<LinePoint, LineGeometry>> plotPoints)
        {
            Point? lastPeakPos = null;
            Pen pen = null;
            var lastDirPointType = DirPointType.None;

            foreach (var plotPt in plotPoints)
            {
                if (plotPt == DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    continue;
                }

                if (pen == null || lastDirPointType != plotPt.Type)
                {
                    pen = GetPlotPointPen(plotPt.Type);
                    lastDirPointType = plotPt.Type;
                }

                var peakPos = plotContext.TransformLocalToPaper(plotPt.Position);
                if (lastPeakPos != null)
                {
                    var adjacent = (peakPos - lastPeakPos.Value).Length;
                    // Example: a pen 0.1 mm thick skips every peak within 0.4 mm of the last drawn
                    // one on paper, which thins dense data. The distance is measured from the last
                    // peak drawn, not from the last point seen.
                    if (!adjacent.IsGreaterThan(pen.Thickness * 4))
                    {
                        // Don't draw peaks for neighboring points. Only the first one in range is visible.
                        continue;
                    }
                }

                var scaledPt = plotPt.PerformErrorScaling(Scaling);
                var scaledPeakPos = plotContext.TransformLocalToPaper(scaledPt);
                dc.DrawLine(pen, peakPos, scaledPeakPos);
                lastPeakPos = peakPos;
            }
        }

        /// <summary>
        /// Like DrawPeakAsDeviation, but the pen is chosen from the point's tolerance state. Out of
        /// tolerance takes priority over out of warning, and the pen is reset to in-tolerance after
        /// each peak.
        /// </summary>
        private void DrawPeakAsToleranceDeviation(PlotContext plotContext, DrawingContext dc, IEnumerable<DirPoint<LinePoint, LineGeometry>> plotPoints)
        {
            Point? lastPeakPos = null;
            // any valid pen (to avoid case of null ref exceptions)
            var pen = PenMagazine.GetPen(InTolerancePen);
            // The skip distance is fixed once from the in-tolerance pen, so it does not change as
            // the pen switches between tolerance states.
            var ignoreRadius = pen.Thickness * 2;

            foreach (var plotPt in plotPoints)
            {
                if (plotPt == DirPoint<LinePoint, LineGeometry>.Empty)
                {
                    continue;
                }

                // Points whose value is not a LinePoint carry no deviation or limits and are
                // skipped.
                if (plotPt.Value is not LinePoint fp)
                {
                    continue;
                }

                var peakPos = plotContext.TransformLocalToPaper(plotPt.Position);
                if (lastPeakPos != null)
                {
                    var adjacent = (peakPos - lastPeakPos.Value).Length;
                    if (!adjacent.IsGreaterThan(ignoreRadius))
                    {
                        continue; // Don't draw peaks for neighboring points. Only the first one in range is visible.
                    }
                }

                var deviation = fp.Deviation;
                var toleranceLimit = fp.GetTolerance();
                var warningLimit = fp.GetWarningLimit();
                if (IsOutOfLimit(deviation, toleranceLimit))
                {
                    pen = PenMagazine.GetPen(OutOfTolerancePen);
                }
                else if (IsOutOfLimit(deviation, warningLimit))
                {
                    pen = PenMagazine.GetPen(OutOfWarnPen);
                }

                var scaledPt = plotPt.PerformErrorScaling(Scaling);
                var scaledPeakPos = plotContext.TransformLocalToPaper(scaledPt);
                dc.DrawLine(pen, peakPos, scaledPeakPos);

                lastPeakPos = peakPos;
                pen = PenMagazine.GetPen(InTolerancePen);
            }
        }

        /// <summary>
        /// Collects the minimum and maximum extreme points in that order. Missing extremes are left
        /// out, so the list holds zero to two entries.
        /// </summary>
        private static List<DirPoint<LinePoint, LineGeometry>> GetExtremePoints(LineplotData linePlotData)
        {
            var extremeMaxPoint = linePlotData.GetExtremeMaxPoint();
            var extremeMinPoint = linePlotData.GetExtremeMinPoint();
            var extremePoints = new List<DirPoint<LinePoint, LineGeometry>>();

            if (extremeMinPoint != DirPoint<LinePoint, LineGeometry>.Empty)
            {
                extremePoints.Add(extremeMinPoint);
            }

            if (extremeMaxPoint != DirPoint<LinePoint, LineGeometry>.Empty)
            {
                extremePoints.Add(extremeMaxPoint);
            }

            return extremePoints;
        }

        /// <summary>
        /// Marks each extreme point with the extreme peak symbol at its error-scaled position. This
        /// is drawn only for None or OnPeak styles and only when ShowExtremePoints is set.
        /// </summary>
        private void DrawExtremePoints(PlotContext plotContext, DrawingContext dc, List<DirPoint<LinePoint, LineGeometry>> extremePoints)
        {
            if (ColoredVisualizationStyle != ColoredVisualizationStyle.None
                && ColoredVisualizationStyle != ColoredVisualizationStyle.OnPeak)
            {
                return;
            }

            if (!ShowExtremePoints || extremePoints.IsEmpty())
            {
                return;
            }

            var peak = PenMagazine.GetPeak(ExtremePointPeak, true);
            var pen = PenMagazine.GetPen(ExtremePointPeakPen);
            foreach (var extremePoint in extremePoints)
            {
                var scaledExPt = extremePoint.PerformErrorScaling(Scaling);
                peak.DrawPeak(pen, dc, plotContext.TransformLocalToPaper(scaledExPt));
            }
        }

        /// <summary>
        /// Draws one line per extreme point across the full width of the current viewport slice, at
        /// that point's scaled deviation level.
        /// </summary>
        private void DrawExtremeLines(PlotContext plotContext, DrawingContext dc, List<DirPoint<LinePoint, LineGeometry>> extremePoints)
        {
            if (ColoredVisualizationStyle != ColoredVisualizationStyle.None
                && ColoredVisualizationStyle != ColoredVisualizationStyle.OnPeak)
            {
                return;
            }

            if (!ShowExtremeLines || extremePoints.IsEmpty())
            {
                return;
            }

            var pen = PenMagazine.GetPen(ExtremeLinePen);
            var portArea = _PlotContext.View.ViewPort;
            foreach (var extremePoint in extremePoints)
            {
                var scaledExPt = extremePoint.PerformErrorScaling(Scaling);
                var transformedStart = plotContext.TransformLocalToPaper(scaledExPt);
                var transformedEnd = transformedStart;

                // Not rotated, the line keeps its paper Y and spans from the viewport's right edge
                // to its left edge. Rotated, it keeps its paper X and spans from top to bottom.
                if (!Rotate)
                {
                    transformedStart.X = portArea.Right;
                    transformedEnd.X = portArea.Left;
                }
                else
                {
                    transformedStart.Y = portArea.Top;
                    transformedEnd.Y = portArea.Bottom;
                }
                dc.DrawLine(pen, transformedStart, transformedEnd);
            }
        }

        private void GeneratePagePositions(PlotContext plotContext, DirPoint<LinePoint, LineGeometry>[] plotPoints)
        {
            // With OnNominalLine the values are drawn on the nominal positions, so page positions
            // use the unscaled positions there to line up with what is drawn.
            var scalePositions = !(ColoredVisualizationStyle == ColoredVisualizationStyle.OnNominalLine);

            // Only points with a Value get a page position.
            foreach (var plotPt in plotPoints.Where(pt => pt.Value != null))
            {
                var scaledPt = scalePositions ? plotPt.PerformErrorScaling(Scaling) : plotPt.Position;
                var pos = plotContext.TransformLocalToPaper(scaledPt);
                AddPagePosition(pos, plotPt);
            }
        }

        /// <summary>
        /// Classifies the loaded data: roundness and circle-in-profile count as rotational, every
        /// other type as linear. The tuple order is (linear, rotational), and without data both
        /// stay false.
        /// </summary>
        private (bool, bool) GetCharacteristicTypes()
        {
            var anyRotational = false;
            var anyLinear = false;
            if (_MultiLinePlotData?.HasData() ?? false)
            {
                foreach (var data in _MultiLinePlotData.RawPlotData.Data.Select(data => data.Formplot.Data))
                {
                    if (data.OriginalFormplotType == FormplotTypes.Roundness
                        || data.OriginalFormplotType == FormplotTypes.CircleInProfile)
                    {
                        anyRotational = true;
                    }
                    else
                    {
                        anyLinear = true;
                    }
                }
            }

            return (anyLinear, anyRotational);
        }

        /// <summary>
        /// Evenly spread points are numbered, so the unit is a point label instead of a length.
        /// Otherwise it is the formatter's unit; it is cleared when linear and rotational data are
        /// mixed and becomes a degree sign when all data is rotational. A non-empty Abscissa
        /// overrides the result in both branches.
        /// </summary>
        protected virtual string GetXAxisUnitText()
        {
            var xUnitText = string.Empty;
            if (SpreadPointsEvenly)
            {
                // a point is a number, there is no number if points are spread evenly.
                xUnitText = ResourceHelper.Get(typeof(LineplotElement), "Text.Point");
                if (!string.IsNullOrEmpty(Abscissa))
                {
                    xUnitText = ResolveSystemVariable(Abscissa);
                }
            }
            else
            {
                xUnitText = PositionFormatter.DestinationDescription;
                if (_MultiLinePlotData.HasData())
                {
                    var (anyLinear, anyRotational) = GetCharacteristicTypes();
                    if (anyLinear && anyRotational)
                    {
                        xUnitText = string.Empty;
                    }
                    else if (anyRotational)
                    {
                        xUnitText = "°";
                    }
                }

                if (!string.IsNullOrEmpty(Abscissa))
                {
                    xUnitText = ResolveSystemVariable(Abscissa);
                }
            }

            return xUnitText;
        }

        private string GetYAxisUnitText()
        {
            // The deviation formatter's unit is used unless Ordinate is set, in which case its
            // resolved text replaces the unit.
            var yUnitText = DeviationValueFormatter.DestinationDescription;
            if (!string.IsNullOrEmpty(Ordinate))
            {
                yUnitText = ResolveSystemVariable(Ordinate);
            }

            return yUnitText;
        }

        /// <summary>
        /// Draws the zero-deviation line across the aligned plot area. It is skipped for
        /// OnNominalLine, which draws its own colored line there.
        /// </summary>
        private void DrawNominalValue(PlotContext plotContext, DrawingContext dc)
        {
            if (ColoredVisualizationStyle == ColoredVisualizationStyle.OnNominalLine)
            {
                return;
            }

            var pen = PenMagazine.GetPen(NominalValuePen);
            dc.DrawLine(pen, plotContext.TransformLocalToPaper(new Point3D(AlignPlotArea(_MultiLinePlotData.PlotArea).Left, 0, 0)), plotContext.TransformLocalToPaper(new Point3D(AlignPlotArea(_MultiLinePlotData.PlotArea).Right, 0, 0)));
        }

        /// <summary>
        /// With at least two visible points, the upper and lower limits are traced point by point
        /// as stepped lines, with gaps where the data is separated or has no tolerance. With fewer
        /// points, a single unambiguous global tolerance, if there is one, is drawn across the
        /// viewport instead.
        /// </summary>
        private void DrawTolerances(PlotContext plotContext, DrawingContext dc, LineplotData linePlotData)
        {
            if (ColoredVisualizationStyle == ColoredVisualizationStyle.OnNominalLine)
            {
                return;
            }

            if (!_MultiLinePlotData.HasData())
            {
                return;
            }

            var plotPoints = linePlotData.GetVisiblePoints();
            var pen = PenMagazine.GetPen(TolerancesPen);

            if (plotPoints.IsMultiple())
            {
                // Builder 0 collects upper limits and builder 1 lower limits, and the drawing loop
                // below handles both alike.
                var segmentBuilder = new List<LeveledToleranceLineBuilder> { new(), new() };

                foreach (var plotPoint in plotPoints)
                {
                    var tolerance = plotPoint.Value?.GetTolerance();
                    if (plotPoint == DirPoint<LinePoint, LineGeometry>.Empty)
                    {
                        // A separator ends the current tolerance segment in both builders, so no
                        // tolerance line bridges a data gap.
                        segmentBuilder.ForEach(builder => builder.FinishLineSegment());
                    }
                    else if (tolerance == null)
                    {
                        // A point without tolerance only moves the builders' X position, which
                        // leaves a gap over that point.
                        segmentBuilder.ForEach(builder => builder.MoveTo(plotPoint.Position.X));
                    }
                    else
                    {
                        segmentBuilder[0].AddPoint(new Point(plotPoint.Position.X, tolerance.Upper.GetValueOrDefault()));
                        segmentBuilder[1].AddPoint(new Point(plotPoint.Position.X, tolerance.Lower.GetValueOrDefault()));
                    }
                }

                foreach (var builder in segmentBuilder)
                {
                    builder.FinishLineSegment();
                    foreach (var segment in builder.GetSegments())
                    {
                        // Only Y is multiplied by Scaling, so the limits use the same deviation
                        // scale as the curve while X positions stay nominal.
                        var start = plotContext.TransformLocalToPaper(new Point3D(segment.Start.X, Scaling * segment.Start.Y, 0));
                        var stop = plotContext.TransformLocalToPaper(new Point3D(segment.Stop.X, Scaling * segment.Stop.Y, 0));
                        dc.DrawLine(pen, start, stop);
                    }
                }
            }
            else
            {
                // With fewer than two points, a global tolerance is drawn only when the data gives
                // an unambiguous one. A null result draws nothing.
                var globalTolerance = linePlotData.GetUnambiguousGlobalTolerance();
                if (globalTolerance == null)
                {
                    return;
                }

                var portArea = _PlotContext.View.ViewPort;
                foreach (var limit in new[] { globalTolerance.Upper, globalTolerance.Lower })
                {
                    if (!limit.HasValue)
                    {
                        continue;
                    }

                    // Only the limit level matters; X is overwritten below with the viewport
                    // edges.
                    var start = plotContext.TransformLocalToPaper(new Point3D(0, Scaling * limit.Value, 0));
                    var end = start;
                    if (!Rotate)
                    {
                        start.X = portArea.Left;
                        end.X = portArea.Right;
                    }
                    else
                    {
                        start.Y = portArea.Top;
                        end.Y = portArea.Bottom;
                    }

                    dc.DrawLine(pen, start, end);
                }
            }
        }

        /// <summary>
        /// Labels the upper and lower tolerance values of a subplot on its left edge, or on its
        /// bottom edge when rotated. This is drawn only with several subplots and at least two
        /// points; with a single subplot, DrawYAxis draws ticks and labels instead.
        /// </summary>
        private void DrawTolerancesText(PlotContext plotContext, DrawingContext dc, DirPoint<LinePoint, LineGeometry>[] plotPoints)
        {
            if (GetNumberOfSubplots() <= 1 || !plotPoints.IsMultiple())
            {
                return;
            }

            // The tolerance of the first point in list order is used, or the last one when FlipX
            // is set.
            var referencePoint = FlipX ? plotPoints[plotPoints.Length - 1] : plotPoints[0];
            var tolerance = referencePoint.Value?.GetTolerance();
            if (tolerance == null)
            {
                return;
            }

            var pen = PenMagazine.GetPen(AxisPen);
            foreach (var limit in new[] { tolerance.Upper.GetValueOrDefault(), tolerance.Lower.GetValueOrDefault() })
            {
                var text = DeviationValueFormatter.FormatValue(limit, false, UnitValue.DecimalPrecision, true);
                var formattedText = AxisTextFont.CreateFormattedText(text, Size.Empty, false);
                var position = plotContext.TransformLocalToPaper(new Point3D(referencePoint.Position.X, Scaling * limit, 0));

                // Rotated: a 1.5 mm tick below the viewport bottom, with the text centered on it
                // 2.5 mm below the tick start. Not rotated: the tick points left from the viewport
                // edge, and the text is right-aligned 2.5 mm left of the edge and centered
                // vertically.
                if (Rotate)
                {
                    var tickStart = new Point(position.X, plotContext.View.ViewPort.Bottom);
                    dc.DrawLine(pen, tickStart, tickStart - new Vector(0, -1.5));
                    dc.DrawText(formattedText, tickStart + new Vector(-formattedText.Width / 2, 2.5));
                }
                else
                {
                    var tickStart = new Point(plotContext.View.ViewPort.Left, position.Y);
                    dc.DrawLine(pen, tickStart, tickStart - new Vector(1.5, 0));
                    dc.DrawText(formattedText, tickStart - new Vector(formattedText.Width + 2.5, formattedText.Height / 2));
                }
            }
        }

        /// <summary>
        /// Draws each evaluation limit, an X position, as a line across the full viewport slice:
        /// vertical normally, horizontal when rotated.
        /// </summary>
        private void DrawEvaluationLimits(PlotContext plotContext, DrawingContext dc, double[] evaluationLimits)
        {
            if (!ShowEvaluationLimits)
            {
                return;
            }

            var pen = PenMagazine.GetPen(EvaluationLimitLinePen);
            var portArea = _PlotContext.View.ViewPort;
            foreach (var limit in evaluationLimits)
            {
                // Y is 0 because only the paper coordinate of the position along X is used.
                var position = plotContext.TransformLocalToPaper(new Point3D(limit, 0, 0));
                Point start, end;
                if (Rotate)
                {
                    start = new Point(portArea.Left, position.Y);
                    end = new Point(portArea.Right, position.Y);
                }
                else
                {
                    start = new Point(position.X, portArea.Top);
                    end = new Point(position.X, portArea.Bottom);
                }

                dc.DrawLine(pen, start, end);
            }
        }

        /// <summary>
        /// Labels each evaluation limit with the X axis label format, with precision at least 0.
        /// The labels are placed outside the clip, after the lines.
        /// </summary>
        private void DrawEvaluationLimitsText(PlotContext plotContext, DrawingContext dc, double[] evaluationLimits)
        {
            if (!ShowEvaluationLimits)
            {
                return;
            }

            var portArea = _PlotContext.View.ViewPort;
            foreach (var limit in evaluationLimits)
            {
                var text = ConvertXAxisScaleLabel(limit, Math.Max(UnitValue.DecimalPrecision, 0), true);
                var formattedText = AxisTextFont.CreateFormattedText(text, Size.Empty, false);
                var start = plotContext.TransformLocalToPaper(new Point3D(limit, 0, 0));
                var end = start;
                Vector offset;
                if (Rotate)
                {
                    start.X = portArea.Left;
                    end.X = portArea.Right;
                    // Middle axis: labels sit beyond the far end of the line, to the right when
                    // rotated, centered below when not. Top or Bottom axis: they sit before the
                    // near end, to the left or centered above, each 1 mm away.
                    offset = XAxisPosition == XAxisPositionLocation.Middle
                        ? new Vector(1, -formattedText.Height / 2)
                        : new Vector(-1 - formattedText.Width, -formattedText.Height / 2);
                }
                else
                {
                    start.Y = portArea.Top;
                    end.Y = portArea.Bottom;
                    offset = XAxisPosition == XAxisPositionLocation.Middle
                        ? new Vector(-formattedText.Width / 2, 1)
                        : new Vector(-formattedText.Width / 2, -1 - formattedText.Height);
                }

                // Picks the line end that matches the offsets above. The label visibility is
                // checked here, so the position is computed even when the text is hidden.
                var anchor = XAxisPosition == XAxisPositionLocation.Middle ? end : start;
                if (ShowEvaluationLimitsText)
                {
                    dc.DrawText(formattedText, anchor + offset);
                }
            }
        }

        /// <summary>
        /// Builds the X axis renderer. Its placement follows XAxisPosition, swapped to the left or
        /// right side when rotated. An unknown position value throws.
        /// </summary>
        private AxisRenderer CreateXAxis(PlotContext plotContext)
        {
            AxisPlacement placement;
            switch (XAxisPosition)
            {
                case XAxisPositionLocation.Middle:
                    placement = Rotate ? AxisPlacement.VerticalThroughOrigin : AxisPlacement.HorizontalThroughOrigin;
                    break;
                case XAxisPositionLocation.Top:
                    placement = Rotate ? AxisPlacement.Left : AxisPlacement.Top;
                    break;
                case XAxisPositionLocation.Bottom:
                    placement = Rotate ? AxisPlacement.Right : AxisPlacement.Bottom;
                    break;
                default:
                    throw new InvalidOperationException($"Unknown XAxisPosition value: {XAxisPosition}");
            }

            // The tick distance swaps between the two values with Rotate, mirroring CreateYAxis,
            // so the horizontal paper axis gets the same distance in both orientations.
            var tickDistance = Rotate ? 10 : 20;
            // The paper length of the local X unit, in the direction the axis runs, tells the
            // label provider how plot values map to paper.
            var unitVector = plotContext.TransformLocalToPaper(new Vector3D(1, 0, 0));
            var labelProvider = new ScaleLabelProvider(
                new Axis3DAlignment(1, Rotate ? unitVector.Y : unitVector.X),
                tickDistance,
                BoundingUnitXAxis,
                (val, p) => ConvertXAxisScaleLabel(val, p, false));

            // Epsilon is a tenth of a device pixel in mm: 25.4 mm per inch divided by ten times
            // the DPI. At 96 DPI this is 25.4 / 960 ≈ 0.026 mm. Rotated, the X axis runs
            // vertically and uses DpiY.
            return new AxisRenderer(new FormplotAxis
            {
                Origin = plotContext.TransformLocalToPaper(new Point3D(0, 0, 0)),
                AxisBounds = GetViewportArea(),
                Placement = placement,
                LabelProvider = labelProvider,
                UnitLabel = new AxisUnitLabel(GetXAxisUnitText()),
                Epsilon = 25.4 / ((Rotate ? Globals.Globals.DpiY : Globals.Globals.DpiX) * 10f)
            });
        }

        /// <summary>
        /// Builds the Y axis renderer from the error-scaled unit. Its ticks and labels read
        /// deviation values instead of raw plot units.
        /// </summary>
        private AxisRenderer CreateYAxis(PlotContext plotContext)
        {
            var origin = new Point3D(0, 0, 0);
            var unitPoint = new Point3D(0, 1, 0);
            // Both the origin and the point one unit along Y go through PerformErrorScaling with
            // the current Scaling. Their difference is the paper vector of one deviation unit, and
            // its X component is used when rotated, its Y component otherwise.
            var originOnPaper = plotContext.TransformLocalToPaper(new DirPoint<LinePoint, LineGeometry>(origin, new Vector3D(0, 0, 0)).PerformErrorScaling(Scaling));
            var unitVector = plotContext.TransformLocalToPaper(new DirPoint<LinePoint, LineGeometry>(origin, unitPoint - origin).PerformErrorScaling(Scaling)) - originOnPaper;
            var alignment = Rotate ? unitVector.X : unitVector.Y;
            var tickDistance = Rotate ? 20 : 10;
            var labelProvider = new ScaleLabelProvider(
                new Axis3DAlignment(1, alignment),
                tickDistance,
                BoundingUnitYAxis,
                (val, p) => ConvertYAxisScaleLabel(val, p, false));

            var unitLabelPosition = AxisUnitLabelPosition.PositiveEnd;
            // The unit label goes to the negative end when rotated with the X axis at Bottom, or
            // when not rotated with the X axis at Middle or Top. Otherwise it stays at the
            // positive end.
            if ((Rotate && XAxisPosition == XAxisPositionLocation.Bottom) || (!Rotate && XAxisPosition != XAxisPositionLocation.Bottom))
            {
                unitLabelPosition = AxisUnitLabelPosition.NegativeEnd;
            }

            var unitLabel = new AxisUnitLabel(GetYAxisUnitText(), unitLabelPosition);

            return new AxisRenderer(new FormplotAxis
            {
                Origin = originOnPaper,
                AxisBounds = GetViewportArea(),
                Placement = Rotate ? AxisPlacement.Bottom : AxisPlacement.Left,
                UnitLabel = unitLabel,
                LabelProvider = labelProvider,
                Epsilon = 25.4 / ((Rotate ? Globals.Globals.DpiX : Globals.Globals.DpiY) * 10f)
            });
        }

        /// <summary>
        /// Evenly spread points are numbered, so labels are plain current-culture numbers.
        /// Otherwise PositionFormatter applies its unit prefix and precision.
        /// </summary>
        protected virtual string ConvertXAxisScaleLabel(double value, int minimalPrecision, bool correctPrecision)
        {
            if (SpreadPointsEvenly)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            return PositionFormatter.FormatValue(value, false, minimalPrecision, correctPrecision);
        }

        private string ConvertYAxisScaleLabel(double value, int minimalPrecision, bool correctPrecision)
        {
            return DeviationValueFormatter.FormatValue(value, false, minimalPrecision, correctPrecision);
        }

        /// <summary>
        /// Writes the element-specific options after the base state. Padding goes into its own
        /// child node, and Deserialize reads it back through the matching name.
        /// </summary>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            node.WriteBooleanElement(nameof(SpreadPointsEvenly), SpreadPointsEvenly);
            node.WriteEnumElement(nameof(PlotSeparation), PlotSeparation);
            node.WriteBooleanElement(nameof(Rotate), Rotate);
            node.WriteBooleanElement(nameof(FlipX), FlipX);
            node.WriteBooleanElement(nameof(FlipY), FlipY);
            node.WriteBooleanElement(nameof(ShowExtremeLines), ShowExtremeLines);
            node.WriteEnumElement(nameof(XAxisPosition), XAxisPosition);
            node.WriteBooleanElement(nameof(ShowEvaluationLimits), ShowEvaluationLimits);
            node.WriteBooleanElement(nameof(ShowEvaluationLimitsText), ShowEvaluationLimitsText);
            node.WriteBooleanElement(nameof(ShowXAxisHelperLines), ShowXAxisHelperLines);
            node.WriteBooleanElement(nameof(ShowYAxisHelperLines), ShowYAxisHelperLines);
            node.PushNode(nameof(Padding));
            Padding.Serialize(node);
            node.PopNode();
        }

        public override bool Deserialize(IReadableNode node)
        {
            // The base class gets the first chance at each node. A true result from either means
            // the node was consumed.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case nameof(SpreadPointsEvenly):
                    // Most cases assign backing fields directly, so no change handling runs while
                    // reading. EndDeserialization rebuilds the context afterwards.
                    _SpreadPointsEvenly = node.ReadBooleanElement();
                    return true;
                case nameof(PlotSeparation):
                    PlotSeparation = node.ReadEnumElement<PlotSeparation>();
                    return true;
                case nameof(Rotate):
                    _Rotate = node.ReadBooleanElement();
                    return true;
                case nameof(FlipX):
                    _FlipX = node.ReadBooleanElement();
                    return true;
                case nameof(FlipY):
                    _FlipY = node.ReadBooleanElement();
                    return true;
                case nameof(ShowExtremeLines):
                    _ShowExtremeLines = node.ReadBooleanElement();
                    return true;
                case nameof(XAxisPosition):
                    _XAxisPosition = node.ReadEnumElement<XAxisPositionLocation>();
                    return true;
                case nameof(ShowEvaluationLimits):
                    _ShowEvaluationLimits = node.ReadBooleanElement();
                    return true;
                case nameof(ShowEvaluationLimitsText):
                    _ShowEvaluationLimitsText = node.ReadBooleanElement();
                    return true;
                case nameof(Padding):
                    _Padding = Padding.Deserialize(node);
                    return true;
                case nameof(ShowXAxisHelperLines):
                    _ShowXAxisHelperLines = node.ReadBooleanElement();
                    return true;
                case nameof(ShowYAxisHelperLines):
                    _ShowYAxisHelperLines = node.ReadBooleanElement();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Files older than the version checked here get a padding derived from the element size
        /// instead of the stored value. The context is then rebuilt from the restored fields.
        /// </summary>
        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            if (version < new Version(6, 0))
            {
                // Example: a 120 x 80 mm element gets 6 mm horizontal and 2 mm vertical padding,
                // that is 5% of the width and 2.5% of the height.
                var horizontalPadding = new UnitValue(Transform.Size.Width.AsMm * 0.05, PageUnit.Mm);
                var verticalPadding = new UnitValue(Transform.Size.Height.AsMm * 0.025, PageUnit.Mm);
                _Padding = new Padding(verticalPadding, horizontalPadding, horizontalPadding, verticalPadding);
            }

            InitializeContext();
        }

        /// <summary>
        /// Groups related options in the property editor and sets the order of the Appearance and
        /// Axis entries. It also hides the 3D rotation and the base grid group, which do not apply
        /// to a flat line plot.
        /// </summary>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // The group toggles with ShowExtremeLines and holds the extreme line pen through its
            // PenMagazine path, which must match the key registered in InitializePenMagazine.
            var extremeLinesGroup = new PropertyDescriptor("ExtremLines_Group")
            {
                Name = ResourceHelper.Get<LineplotElement>("Prop.ExtremLines_Group"),
                Description = ResourceHelper.Get<LineplotElement>(nameof(ShowExtremeLines)),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowExtremeLines), $"{nameof(PenMagazine)}.{ExtremeLinePen}")
                {
                    Position = 41,
                    GroupProperty = nameof(ShowExtremeLines),
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(extremeLinesGroup);

            //Changes the display name of the extreme line pen to the name of the pen
            PenMagazine.SetI18nName(ExtremeLinePen, ResourceHelper.Get<FormplotBase>("Prop.Pen"));

            // Combines the X axis position and point spreading into one collapsed Axis group at
            // position 2.
            var xAxisGroup = new PropertyDescriptor("XAxis_Group")
            {
                Name = ResourceHelper.Get<LineplotElement>("Prop.XAxis_Group"),
                Description = ResourceHelper.Get<LineplotElement>("XAxis_Group"),
                Category = WellKnownCategories.Axis,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(XAxisPosition), nameof(SpreadPointsEvenly))
                {
                    Position = 2,
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(xAxisGroup);

            //Groups the helper lines
            var pos = 50;
            // Groups both helper line flags with the auxiliary line pen. Unlike the other groups,
            // its group property is the pen name rather than a flag.
            var helperLinesGroup = new PropertyDescriptor("HelperLines_Group")
            {
                Name = ResourceHelper.Get<LineplotElement>("Prop.HelperLines_Group"),
                Description = ResourceHelper.Get<LineplotElement>("HelperLines_Group"),
                Category = WellKnownCategories.Axis,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowXAxisHelperLines), nameof(ShowYAxisHelperLines), $"{nameof(PenMagazine)}.{AuxiliaryLinesPen}")
                {
                    Position = pos++,
                    GroupProperty = AuxiliaryLinesPen,
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(helperLinesGroup);

            // Moves Padding to position 9 within its category.
            propertyDescriptors[nameof(Padding)].EditorProperties.Position = 9;

            //Add EvaluationLimits elements to the group
            pos = 100;
            // The evaluation limit group takes position 100. The positions after it are handed out
            // by pos++ in the following lines, so inserting an entry here shifts everything after
            // it.
            var evaluationLimitLinesGroup = new PropertyDescriptor("EvaluationLimitLines_Group")
            {
                Name = ResourceHelper.Get<LineplotElement>("Prop.EvaluationLimitLines_Group"),
                Description = ResourceHelper.Get<LineplotElement>(nameof(ShowEvaluationLimits)),
                Category = WellKnownCategories.Appearance,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowEvaluationLimits), $"{nameof(PenMagazine)}.{EvaluationLimitLinePen}", nameof(ShowEvaluationLimitsText))
                {
                    Position = pos++,
                    GroupProperty = nameof(ShowEvaluationLimits),
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(evaluationLimitLinesGroup);

            // Reorder the position property descriptors for the Appearance category
            propertyDescriptors[nameof(PlotSeparation)].EditorProperties.Position = pos++;
            // Rotate, FlipX and FlipY follow PlotSeparation in consecutive positions.
            propertyDescriptors[nameof(Rotate)].EditorProperties.Position = pos++;
            propertyDescriptors[nameof(FlipX)].EditorProperties.Position = pos++;
            propertyDescriptors[nameof(FlipY)].EditorProperties.Position = pos++;

            // Hide Rotation property when in LinePlotElement
            ((Dictionary<string, PropertyDescriptor>)propertyDescriptors).Remove(nameof(Rotation));
            // Hides the base grid group, which this element does not use.
            propertyDescriptors[BaseGridGroup].IsVisible = false;
        }
    }
}
