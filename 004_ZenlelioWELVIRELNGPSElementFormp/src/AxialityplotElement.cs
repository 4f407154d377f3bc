/*
 * Renders cylinder measurement points as a plot along the cylinder axis. Each point sits on the
 * axis at a height mapped to the range -1 to 1, and its deviation is drawn as a horizontal vector
 * from there. A cached projection rectangle and the min, max and span altitude fields are
 * refreshed together in the ProjectionRect getter, and every property change clears that cache.
 * Point creation, bounding-rect, auto-scale, circle and tolerance drawing all reuse the same
 * height mapping. Extreme points are cached when the base class computes them and then fill a
 * small minimum/maximum data table. The element also adds its own property-grid groups and pens,
 * and persists three settings as XML elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Vector = System.Windows.Vector;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Plot element over cylinder points and geometry. The attributes attach a rotatable-plot
    /// runtime modifier, a tooltip provider and localized tooltip and description texts.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(AxialityplotElement))]
    [RuntimeModifier(typeof(RotatablePlotViewModel))]
    [I18NTooltip("Tooltip", typeof(AxialityplotElement))]
    [I18NDescription("Description", typeof(AxialityplotElement))]
    [TooltipHandler(typeof(AxialityPlotElementTooltipProvider))]
    public sealed class AxialityplotElement : GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>
    {
        #region Const

        /// <summary>
        /// Number of straight segments used to approximate each deviation or tolerance circle: 40
        /// segments, so each step covers 2π/40 = 9 degrees.
        /// </summary>
        private const int NominalCircleResolution = 40;
        /// <summary>
        /// Key under which the pen for the axis, its circle sections and ticks is registered in the
        /// pen magazine and looked up while drawing.
        /// </summary>
        private const string CenterOfCirclesAxisPen = "CenterOfCirclesAxisPen";
        /// <summary>
        /// Pen magazine key for the optional deviation circles drawn around the axis.
        /// </summary>
        private const string CirclesOfDeviationPen = "CirclesOfDeviationPen";
        /// <summary>
        /// Radius used for axis anchor points. With 0, every anchor lies on the cylinder axis
        /// itself, whatever its angle.
        /// </summary>
        private const double DistanceFromCenter = 0;
        /// <summary>
        /// Scaling factor passed to the axis helper when its parameters are set before drawing.
        /// </summary>
        private const double CylinderScaling = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Computes the cylinder's altitude range from the segments and draws the axis, its unit
        /// label and its tick sections. It is re-initialized whenever Data changes.
        /// </summary>
        private readonly CylinderplotDataAxisHelper _CylinderPlotDataAxisHelper;
        /// <summary>
        /// Default style for the axis pen: black, width 0.1, solid. Registered under
        /// CenterOfCirclesAxisPen in InitializePenMagazine.
        /// </summary>
        private readonly PenStyle _CenterOfCirclesAxisPen = new PenStyle(System.Windows.Media.Brushes.Black, 0.1, DashStyle.Solid);
        /// <summary>
        /// Default style for the deviation-circle pen: gray, width 0.1, dashed.
        /// </summary>
        private readonly PenStyle _CirclesOfDeviationPen = new PenStyle(System.Windows.Media.Brushes.Gray, 0.1, DashStyle.Dash);
        private bool _ShowCirclesOfDeviation;
        private bool _ProjectCircleDeviationsIntoOnePlane;
        /// <summary>
        /// The three altitude fields start as the range -1 to 1 with span 2. They are overwritten
        /// each time the ProjectionRect getter rebuilds its cache.
        /// </summary>
        private double _MinimumCylinderAltitude = -1;
        private double _MaximumCylinderAltitude = 1;
        /// <summary>
        /// Span between maximum and minimum altitude. It is the divisor of every height
        /// normalization, so a span of 0 from the helper would make those divisions non-finite.
        /// </summary>
        private double _AbsoluteCylinderAltitude = 2;
        private double _MaximumTickLabelDistanceFactor = .5;
        /// <summary>
        /// Cached projection rectangle. Rect.Empty marks it as stale, which makes the next
        /// ProjectionRect read recompute the altitude fields.
        /// </summary>
        private Rect _ProjectionRect = Rect.Empty;
        /// <summary>
        /// Result of the last extreme-point calculation. Index 0 is read as the minimum and index 1
        /// as the maximum when the data table is built.
        /// </summary>
        private DirPoint<CylinderPoint, CylinderGeometry>[] _ExtremeDirPoints;

        #endregion

        #region Constructor

        public AxialityplotElement(IInspectionPlanService inspectionPlanService,
                                   IRawDataAssetProvider<FormplotItem> formplotProvider,
                                   IDataBindingService dataBindingService)
                                   : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // The scale is hidden, and AdjustProperties also removes it from the property grid.
            FormplotScale.ScaleVisible = false;
            // The initial rotation's first component is π/2, a quarter turn.
            Rotation = new Vector3D(System.Math.PI / 2, 0, 0);
            _CylinderPlotDataAxisHelper = new CylinderplotDataAxisHelper();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Toggles the extra dashed circles drawn around the axis at each axis-segment point. It
        /// changes through Set, so OnChanged also clears the projection cache.
        /// </summary>
        [I18NName("Prop.ShowCirclesOfDeviation", typeof(AxialityplotElement))]
        [I18NDescription("ShowCirclesOfDeviation", typeof(AxialityplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        [PropertyMetadata(Default = false)]
        public bool ShowCirclesOfDeviation
        {
            get => _ShowCirclesOfDeviation;
            set => this.Set(ref _ShowCirclesOfDeviation, value);
        }

        /// <summary>
        /// Passed to the axis helper as the tick-label distance factor when drawing the axis.
        /// Default 0.5, edited in steps of 0.1.
        /// </summary>
        [I18NName("Prop.MaximumTickLabelDistanceFactor", typeof(AxialityplotElement))]
        [I18NDescription("MaximumTickLabelDistanceFactor", typeof(AxialityplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [NumericPropertyMetadata(Default = 0.5, Step = 0.1)]
        public double MaximumTickLabelDistanceFactor
        {
            get => _MaximumTickLabelDistanceFactor;
            set => this.Set(ref _MaximumTickLabelDistanceFactor, value);
        }

        public override bool SupportsSegmentConnection => false;
        public override bool HasDataTable => true;

        /// <summary>
        /// When true, CreatePlotPoints gives every point the same angle π. All deviation vectors
        /// then lie in one plane through the axis instead of pointing in their measured directions.
        /// </summary>
        [I18NName("Prop.ProjectCircleDeviationsIntoOnePlane", typeof(AxialityplotElement))]
        [I18NDescription("ProjectCircleDeviationsIntoOnePlane", typeof(AxialityplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        [PropertyMetadata(Default = false)]
        public bool ProjectCircleDeviationsIntoOnePlane
        {
            get => _ProjectCircleDeviationsIntoOnePlane;
            set => this.Set(ref _ProjectCircleDeviationsIntoOnePlane, value);
        }

        protected override bool SupportsColoredVisualization => true;
        protected override bool SupportsColoredVisualizationStyleOnPeak => true;
        protected override bool SupportsExtendedColoredVisualizationStyle => true;

        protected override Rect ProjectionRect
        {
            get
            {
                // Rebuilds only after OnChanged has reset the cache. The altitude fields are
                // refreshed only here, so the other methods normalize heights with the values from
                // the last time this getter ran.
                if (_ProjectionRect == Rect.Empty)
                {
                    // Fallback range when there is no data: -1 to 0 with span 1.
                    _MinimumCylinderAltitude = -1;
                    _MaximumCylinderAltitude = 0;
                    _AbsoluteCylinderAltitude = 1;
                    if (Data != null)
                    {
                        double outerCircleRadii;
                        // The helper writes minimum and maximum altitude straight into the fields.
                        // The outer circle radius it also returns is not used.
                        _CylinderPlotDataAxisHelper.GetCylinderDimensionsFromSegments(Data.CurrentData.Formplot.Data.Segments,
                                                                                      out _MinimumCylinderAltitude,
                                                                                      out _MaximumCylinderAltitude,
                                                                                      out outerCircleRadii);
                        _AbsoluteCylinderAltitude = _MaximumCylinderAltitude - _MinimumCylinderAltitude;
                    }

                    // The rectangle itself does not depend on the data. It is 2 wide and 3 high
                    // around the origin, which covers normalized heights from -1 to 1 plus a
                    // margin of 0.5 above and below.
                    _ProjectionRect = new Rect(-1, -1.5, 2, 3);
                }

                return _ProjectionRect;
            }
        }

        #endregion

        #region Methods

        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // Any property change marks the projection cache stale, so the altitude fields are
            // recomputed on the next ProjectionRect read.
            _ProjectionRect = Rect.Empty;

            if (propertyName == nameof(Data))
            {
                // The helper is re-initialized with the new data before the base change handling
                // runs.
                _CylinderPlotDataAxisHelper.InitializeDataHelper(Data);
            }

            base.OnChanged(propertyName);
        }

        /// <summary>
        /// Builds the data table as a header row plus up to one row each for the minimum and
        /// maximum extreme point. It is rebuilt every time CalculateExtremePoints runs.
        /// </summary>
        protected override void InitializeDataTable()
        {
            const MiniTableColumnSizeBehavior widthFlexibility = MiniTableColumnSizeBehavior.Star;

            var tableData = new MiniTableData();
            var dividerData = new MiniTableDivider(System.Windows.Media.Colors.DarkGray, System.Windows.Media.DashStyles.Dot, .1);
            // Row 0 is the header row, with a dotted dark-gray divider below it.
            tableData.CreateRow(null, dividerData);

            var headerStyle = new MiniTableStyle(null, FontWeights.Bold, null, null);
            var rowStyle = new MiniTableStyle();

            // Only the description column gets the divider as well, which visually separates the
            // labels from the value columns.
            MiniTableColumn descriptionColumn = tableData.CreateColumn(widthFlexibility, "", null, true, null, dividerData);
            MiniTableColumn deviationColumn = tableData.CreateColumn(widthFlexibility, "DataTable_Deviation", null, true);
            MiniTableColumn angleColumn = tableData.CreateColumn(widthFlexibility, "DataTable_Angle", null, true);
            MiniTableColumn heightColumn = tableData.CreateColumn(widthFlexibility, "DataTable_Height", null, true);

            tableData[descriptionColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "DataTable_Description"), headerStyle);
            tableData[deviationColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "DataTable_Deviation"), headerStyle);
            tableData[angleColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "DataTable_Angle"), headerStyle);
            tableData[heightColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "DataTable_Height"), headerStyle);

            // Value rows are added only when exactly two extreme points were cached. Otherwise the
            // table keeps just its header.
            if (_ExtremeDirPoints?.Length == 2)
            {
                // Point heights are stored relative to the actual height and are scaled back to
                // lengths here. For example, a point height of 0.25 on an actual height of 40
                // shows as 10.
                var actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;
                CylinderPoint minimumPoint = _ExtremeDirPoints[0].Value;
                CylinderPoint maximumPoint = _ExtremeDirPoints[1].Value;

                if (minimumPoint != null)
                {
                    int rowIndex = tableData.CreateRow(null);
                    tableData[descriptionColumn, rowIndex] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "Minimum"), rowStyle);
                    tableData[deviationColumn, rowIndex] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(minimumPoint.Deviation), rowStyle);
                    tableData[heightColumn, rowIndex] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(minimumPoint.Height * actualHeight), rowStyle);
                    // The angle is first normalized with AdjustAngleRadiant, then converted from
                    // radians to degrees and formatted with the decimal-degree unit converter.
                    tableData[angleColumn, rowIndex] = new MiniTableDataItem(FormatPlotValueWithUnitConverter(minimumPoint.Angle.AdjustAngleRadiant().Rad2Deg(), TypeOfMeasureUnit.AngleAsDecimalDegree),
                                                                             rowStyle);
                }

                if (maximumPoint != null)
                {
                    int rowIndex = tableData.CreateRow(null);
                    tableData[descriptionColumn, rowIndex] = new MiniTableDataItem(ResourceHelper.Get(typeof(AxialityplotElement), "Maximum"), rowStyle);
                    tableData[deviationColumn, rowIndex] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(maximumPoint.Deviation), rowStyle);
                    tableData[heightColumn, rowIndex] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(maximumPoint.Height * actualHeight), rowStyle);
                    tableData[angleColumn, rowIndex] = new MiniTableDataItem(FormatPlotValueWithUnitConverter(maximumPoint.Angle.AdjustAngleRadiant().Rad2Deg(), TypeOfMeasureUnit.AngleAsDecimalDegree),
                                                                             rowStyle);
                }
            }

            // Assigning the finished table replaces the previous contents in one step.
            DataTable.TableData = tableData;
        }

        protected override void InitializePenMagazine()
        {
            // The base pens are created first, so the two extra pens below and the visibility
            // changes apply on top of them.
            base.InitializePenMagazine();

            PenMagazine.CreatePen(CenterOfCirclesAxisPen, _CenterOfCirclesAxisPen, typeof(AxialityplotElement),
                                  WellKnownCategories.Appearance);
            PenMagazine.CreatePen(CirclesOfDeviationPen, _CirclesOfDeviationPen, typeof(AxialityplotElement), WellKnownCategories.Appearance);

            // Nominal-value and axis pens from the base class are hidden both in the plot and in
            // the legend. This element draws its own axis with CenterOfCirclesAxisPen.
            PenMagazine.SetVisibility(NominalValuePen, false);
            PenMagazine.SetLegendVisibility(NominalValuePen, false);
            PenMagazine.SetVisibility(AxisPen, false);
            PenMagazine.SetLegendVisibility(AxisPen, false);
        }

        /// <summary>
        /// This method calculates the bounding rect for this element to zoom to it.
        /// </summary>
        /// <param name="currentMatrix">Matrix to transform the border of this element.</param>
        /// <returns>Rect around the error values, inflated by a quarter of its width and height.</returns>
        protected override Rect CalculateBoundingRect(Matrix3D currentMatrix)
        {
            if (Data == null)
                return base.CalculateBoundingRect(currentMatrix);

            double? boundingRectLeft = null;
            double? boundingRectRight = null;

            double? boundingRectTop = null;
            double? boundingRectBottom = null;

            double actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;

            foreach (var segment in Data.CurrentData.Formplot.Data.Segments)
            {
                foreach (var point in segment.Points)
                {
                    double circleHeight;

                    circleHeight = point.Height * actualHeight;
                    var angle = point.Angle;
                    var distanceFromCylinderAxis = point.Deviation;

                    // Maps a height onto -1 to 1. For example, with min 0 and span 40, a height of
                    // 20 gives 20/40*2-1 = 0, a height of 0 gives -1 and a height of 40 gives 1.
                    circleHeight = (circleHeight - _MinimumCylinderAltitude) / _AbsoluteCylinderAltitude * 2 - 1;

                    Vector3D cylinderAxisPointVector = VectorTools.FromCylinder(DistanceFromCenter, angle, circleHeight);
                    Vector3D deviationPointVector = VectorTools.FromCylinder(distanceFromCylinderAxis, angle, circleHeight);

                    // Only the axis anchor is transformed by the current matrix. The untransformed
                    // deviation vector is added to it to get the point's extent.
                    cylinderAxisPointVector = Vector3D.Multiply(cylinderAxisPointVector, currentMatrix);
                    double horizontalPosition = cylinderAxisPointVector.X + deviationPointVector.X;
                    // Left, right, top and bottom start as null and are then tracked as running
                    // minima and maxima over every point of every segment, visible or not.
                    boundingRectLeft = (boundingRectLeft == null || boundingRectLeft > horizontalPosition) ? horizontalPosition : boundingRectLeft;
                    boundingRectRight = (boundingRectRight == null || boundingRectRight < horizontalPosition) ? horizontalPosition : boundingRectRight;

                    double verticalPosition = cylinderAxisPointVector.Y + deviationPointVector.Y;
                    boundingRectTop = (boundingRectTop == null || boundingRectTop > verticalPosition) ? verticalPosition : boundingRectTop;
                    boundingRectBottom = (boundingRectBottom == null || boundingRectBottom < verticalPosition) ? verticalPosition : boundingRectBottom;
                }
            }

            // With no points at all, an empty rect is returned instead of a degenerate one.
            if (boundingRectLeft == null || boundingRectTop == null || boundingRectRight == null || boundingRectBottom == null)
                return Rect.Empty;

            // When all points share one horizontal or vertical position, the far edge is stretched
            // by 10% so the rect has some extent on that side.
            if ((boundingRectLeft - boundingRectRight).IsEqualTo(0))
                boundingRectRight *= 1.1;

            if ((boundingRectTop - boundingRectBottom).IsEqualTo(0))
                boundingRectBottom *= 1.1;

            // The horizontal extent is widened by half the projection width on each side. For
            // example, if left is -0.2 and right is 0.2, the rect runs from -1.2 to 1.2; if top is
            // -1 and bottom is 1, the inflation below then gives -1.8 to 1.8 horizontally and -1.5
            // to 1.5 vertically.
            var newRect = new Rect(new Point(boundingRectLeft.Value - ProjectionRect.Width / 2, boundingRectTop.Value),
                                   new Point(boundingRectRight.Value + ProjectionRect.Width / 2, boundingRectBottom.Value));
            newRect.Inflate(newRect.Width / 4, newRect.Height / 4);
            return newRect;
        }

        protected internal override double CalculateAutoScale(int status)
        {
            // A non-NaN base result wins. The element's own calculation runs only when the base
            // returns NaN.
            double value = base.CalculateAutoScale(status);

            if (!double.IsNaN(value))
                return value;

            if (Data?.CurrentData == null)
                return 1;

            (double? current, double? nominal) = CalculateRange(status);

            if (current != null && nominal != null)
            {
                // Uses the larger absolute value of the two range bounds. For example, a range of
                // -0.04 to 0.03 gives a radius of 0.04, and with a projection scaling of 1 the raw
                // scale is 0.5/0.04 = 12.5 before rounding.
                double horizontalRadius = System.Math.Max(System.Math.Abs(nominal.Value), System.Math.Abs(current.Value));
                return PlotBaseHelper.RoundValue(0.5 / (ProjectionScaling * horizontalRadius));
            }

            // A missing range, meaning no visible point passed the status filter, falls back to a
            // scale of 1.
            return 1;
        }

        /// <summary>
        /// Builds one DirPoint per visible point that passes the filter. The position is the axis
        /// point at the normalized height, and the direction is the deviation vector in the plane
        /// of height 0. Returns an empty array when there is no current data.
        /// </summary>
        protected override DirPoint<CylinderPoint, CylinderGeometry>[] CreatePlotPoints(int filterStatus)
        {
            if (Data?.CurrentData == null)
                return new DirPoint<CylinderPoint, CylinderGeometry>[0];

            List<DirPoint<CylinderPoint, CylinderGeometry>> dirPoints = new List<DirPoint<CylinderPoint, CylinderGeometry>>();

            double actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;

            foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
            {
                foreach (var point in segment.Points.Where(value => value.CheckFilter(filterStatus)))
                {
                    double angle;

                    if (ProjectCircleDeviationsIntoOnePlane)
                        angle = System.Math.PI;
                    else
                        angle = point.Angle;

                    double centerOfCircleHeight = point.Height * actualHeight;
                    double distanceFromCylinderAxis = point.Deviation;

                    centerOfCircleHeight = (centerOfCircleHeight - _MinimumCylinderAltitude) / _AbsoluteCylinderAltitude * 2 - 1;

                    // The deviation vector is built at height 0 because the height is carried by
                    // the anchor point, so the vector stays horizontal.
                    Vector3D deviationPointVector = VectorTools.FromCylinder(distanceFromCylinderAxis, angle, 0);
                    Point3D cylinderAxisPointVector = VectorTools.FromCylinder(DistanceFromCenter, angle, centerOfCircleHeight).ToPoint3D();

                    // Point type and tolerance usage are both derived from the point and its
                    // deviation. They are later used by the base class when drawing.
                    DirPointType pointType = GetDirPointType(point, distanceFromCylinderAxis);

                    var dirPoint = new DirPoint<CylinderPoint, CylinderGeometry>(cylinderAxisPointVector, deviationPointVector, point, point.Deviation,
                                                                                 GetToleranceUsage(point, distanceFromCylinderAxis), pointType);
                    dirPoints.Add(dirPoint);
                }
            }

            return dirPoints.ToArray();
        }

        protected override DirPoint<CylinderPoint, CylinderGeometry>[] CalculateExtremePoints()
        {
            // Caches the base result so InitializeDataTable can read it. The table is rebuilt
            // right away, so it always matches the latest extreme points.
            _ExtremeDirPoints = base.CalculateExtremePoints();
            InitializeDataTable();
            return _ExtremeDirPoints;
        }

        /// <summary>
        /// Reference line for one unit of deviation: both ends sit at the origin, the start has a
        /// zero vector and the end a unit vector along X.
        /// </summary>
        protected override DirLine<CylinderPoint, CylinderGeometry> GetOneDeltaLine()
            => new DirLine<CylinderPoint, CylinderGeometry>(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(0, 0, 0), new Vector3D(0, 0, 0)),
                                                            new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(0, 0, 0), new Vector3D(1, 0, 0)));

        /// <summary>
        /// The base grid is a single line on the axis, from normalized height -0.5 to 0.5 at radius
        /// 0.
        /// </summary>
        protected override DirLine<CylinderPoint, CylinderGeometry>[] CreateBaseGrid()
        {
            List<DirLine<CylinderPoint, CylinderGeometry>> baseGrid = new List<DirLine<CylinderPoint, CylinderGeometry>>();

            var start = new DirPoint<CylinderPoint, CylinderGeometry>(VectorTools.FromCylinder(0, 0, -.5).ToPoint3D());
            var end = new DirPoint<CylinderPoint, CylinderGeometry>(VectorTools.FromCylinder(0, 0, .5).ToPoint3D());

            baseGrid.Add(new DirLine<CylinderPoint, CylinderGeometry>(start, end));

            return baseGrid.ToArray();
        }

        protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
        {
            // The base plot is drawn first, and the axis, optional deviation circles and
            // tolerances are drawn on top of it in that order.
            base.DrawPlot(g3, dc);

            DrawCylinderAxisAsOrdinate(g3, dc);

            if (ShowCirclesOfDeviation)
                DrawDeviationCircles(g3, dc);

            if (ToleranceVisible)
                DrawTolerancesInternal(g3, dc);
        }

        /// <summary>
        /// Goes over visible points that pass the status filter and returns the smallest and the
        /// largest of all X and Y components of their deviation vectors. The first tuple item holds
        /// the minimum and the second the maximum.
        /// </summary>
        private (double? Current, double? Nominal) CalculateRange(int status)
        {
            // Local helpers fold both coordinates of one point into a running minimum or maximum.
            // A null running value means no point has been seen yet.
            double CalculateMinimum(double? value, double x, double y)
            {
                var minimum = System.Math.Min(x, y);
                return value == null ? minimum : System.Math.Min(value.Value, minimum);
            }

            double CalculateMaximum(double? value, double x, double y)
            {
                var maximum = System.Math.Max(x, y);
                return value == null ? maximum : System.Math.Max(value.Value, maximum);
            }

            double? maxCurrent = null;
            double? maxNominal = null;

            double actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;

            foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
            {
                foreach (var point in segment.Points)
                {
                    // Points with state None always count. Any other point is skipped when its
                    // state shares no bit with the status mask.
                    if (point.State != PointState.None && (point.State & (PointState)status) == PointState.None)
                        continue;

                    double actualAngle, nominalAngle;
                    actualAngle = nominalAngle = point.Angle;

                    double circleHeight;
                    circleHeight = point.Height * actualHeight;
                    var distanceFromCylinderAxis = point.Deviation;

                    circleHeight = (circleHeight - _MinimumCylinderAltitude) / _AbsoluteCylinderAltitude * 2 - 1;

                    // Unlike CreatePlotPoints, this vector uses the deviation as its radius at the
                    // normalized height, so its X and Y components reflect the deviation at the
                    // point's angle.
                    Vector3D cylinderAxisPointVector = VectorTools.FromCylinder(distanceFromCylinderAxis, actualAngle, circleHeight);

                    maxCurrent = CalculateMinimum(maxCurrent, cylinderAxisPointVector.X, cylinderAxisPointVector.Y);
                    maxNominal = CalculateMaximum(maxNominal, cylinderAxisPointVector.X, cylinderAxisPointVector.Y);
                }
            }

            return (maxCurrent, maxNominal);
        }

        private void DrawCylinderAxisAsOrdinate(ThreeDGraphics g3, DrawingContext dc)
        {
            if (Data?.CurrentData == null)
                return;

            // Only visible segments of axis type take part. Without at least one, nothing about
            // the axis is drawn.
            var axisSegments = Data.CurrentData.Formplot.Data.Segments
                                   .Where(s => s.SegmentType == SegmentTypes.Axis && IsSegmentVisible(s))
                                   .ToList();

            if (axisSegments.HasAtLeast(1))
            {
                // The parameters must be set before the draw calls, because the helper uses them
                // for the axis, the unit label and the tick sections. The axis and the circle
                // sections share the same pen.
                _CylinderPlotDataAxisHelper.SetAxisParameter(axisSegments, DistanceFromCenter, _MaximumTickLabelDistanceFactor, CylinderScaling, Rotation, AxisTextFont);
                _CylinderPlotDataAxisHelper.DrawAxis(g3, dc, PenMagazine.GetPen(CenterOfCirclesAxisPen));
                _CylinderPlotDataAxisHelper.DrawAxisUnitLabel(g3, dc);
                _CylinderPlotDataAxisHelper.DrawCircleSectionsWithTicksAndUnits(g3, dc, axisSegments, TypeOfAltitudeEvaluation.First, PenMagazine.GetPen(CenterOfCirclesAxisPen));
            }
        }

        /// <summary>
        /// For each point of each visible axis segment, adds a 40-segment circle whose radius is
        /// that point's deviation, centered on the axis at the point's normalized height, and draws
        /// all of them in one geometry.
        /// </summary>
        private void DrawDeviationCircles(ThreeDGraphics g3, DrawingContext dc)
        {
            if (Data?.CurrentData == null)
                return;

            double actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;

            var circle = new List<DirLine<CylinderPoint, CylinderGeometry>>();
            var axisSegments = Data.CurrentData.Formplot.Data.Segments
                                   .Where(s => s.SegmentType == SegmentTypes.Axis && IsSegmentVisible(s))
                                   .ToList();

            foreach (var segment in axisSegments)
            {
                foreach (var point in segment.Points)
                {
                    double circleHeight;

                    circleHeight = point.Height * actualHeight;

                    circleHeight = (circleHeight - _MinimumCylinderAltitude) / _AbsoluteCylinderAltitude * 2 - 1;

                    GetCircularDirLinesList(point.Deviation, circleHeight, circle);
                }
            }

            DrawLinePoints(g3, dc, PenMagazine.GetPen(CirclesOfDeviationPen), circle);
        }

        /// <summary>
        /// For each point of each visible axis segment that has a tolerance, adds a circle for the
        /// upper and one for the lower limit at the point's normalized height. Both lists are drawn
        /// with the tolerances pen.
        /// </summary>
        private void DrawTolerancesInternal(ThreeDGraphics g3, DrawingContext dc)
        {
            if (Data?.CurrentData == null)
                return;

            var upperTolerances = new List<DirLine<CylinderPoint, CylinderGeometry>>();
            var lowerTolerances = new List<DirLine<CylinderPoint, CylinderGeometry>>();

            var axisSegments = Data.CurrentData.Formplot.Data.Segments
                                   .Where(s => s.SegmentType == SegmentTypes.Axis && IsSegmentVisible(s))
                                   .ToList();

            double actualHeight = Data.CurrentData.Formplot.Data.Actual.Height;

            foreach (var segment in axisSegments)
            {
                foreach (var point in segment.Points)
                {
                    double circleHeight;

                    circleHeight = point.Height * actualHeight;

                    circleHeight = (circleHeight - _MinimumCylinderAltitude) / _AbsoluteCylinderAltitude * 2 - 1;

                    // A missing tolerance or a missing limit gives null, and the matching circle
                    // is simply left out for that point.
                    Tolerance tolerance = point.GetTolerance();
                    double? upperTolerance = tolerance?.Upper;
                    double? lowerTolerance = tolerance?.Lower;

                    if (upperTolerance != null)
                        GetCircularDirLinesList(upperTolerance.Value, circleHeight, upperTolerances);

                    if (lowerTolerance != null)
                        GetCircularDirLinesList(lowerTolerance.Value, circleHeight, lowerTolerances);
                }
            }

            DrawLinePoints(g3, dc, PenMagazine.GetPen(TolerancesPen), upperTolerances);
            DrawLinePoints(g3, dc, PenMagazine.GetPen(TolerancesPen), lowerTolerances);
        }

        /// <summary>
        /// Appends a closed polygon of NominalCircleResolution lines to the list. Each vertex is a
        /// DirPoint anchored on the axis at the given height, with a horizontal vector of the given
        /// length at angle i·2π/40. The loop adds 39 lines and the closing line back to the first
        /// vertex makes 40.
        /// </summary>
        private static void GetCircularDirLinesList(double distanceFromCylinderAxis, double cylinderAxisHeight,
                                                    ICollection<DirLine<CylinderPoint, CylinderGeometry>> dirLines)
        {
            Vector3D firstStart = VectorTools.FromCylinder(distanceFromCylinderAxis, 0, 0);
            // Radius 0 places the anchor on the axis, so the angle given here makes no difference.
            Point3D firstEnd = VectorTools.FromCylinder(0, 0, cylinderAxisHeight).ToPoint3D();
            var start = new DirPoint<CylinderPoint, CylinderGeometry>(firstEnd, firstStart);
            for (int i = 1; i < NominalCircleResolution; i++)
            {
                Vector3D vectorStart = VectorTools.FromCylinder(distanceFromCylinderAxis, 2 * System.Math.PI / NominalCircleResolution * i, 0);
                Point3D cylinderAxisPointVector = VectorTools.FromCylinder(0, 2 * System.Math.PI / NominalCircleResolution * i, cylinderAxisHeight).ToPoint3D();
                var end = new DirPoint<CylinderPoint, CylinderGeometry>(cylinderAxisPointVector, vectorStart);

                dirLines.Add(new DirLine<CylinderPoint, CylinderGeometry>(start, end));
                // Each line's end becomes the next line's start, so consecutive lines share
                // vertices.
                start = end;
            }

            dirLines.Add(new DirLine<CylinderPoint, CylinderGeometry>(start, new DirPoint<CylinderPoint, CylinderGeometry>(firstEnd, firstStart)));
        }

        private void DrawLinePoints(ThreeDGraphics g3, DrawingContext dc, Pen pen,
                                    IReadOnlyCollection<DirLine<CylinderPoint, CylinderGeometry>> pointsList)
        {
            // Skips drawing when IsMultiple reports false for the list.
            if (!pointsList.IsMultiple())
                return;

            var lineGeometry = new StreamGeometry();

            using (StreamGeometryContext sgc = lineGeometry.Open())
            {
                // The figure is started at the first line's start. Every point is scaled with the
                // element's Scaling before being transformed to paper coordinates.
                sgc.BeginFigure(g3.TransformToPaper(pointsList.First().Start.PerformErrorScaling(Scaling)), false, false);

                foreach (DirLine<CylinderPoint, CylinderGeometry> pointsEvaluation in pointsList)
                {
                    // The move to each start is not stroked and only the segment to its end is, so
                    // separate circles in one list are not joined by visible connecting lines.
                    sgc.LineTo(g3.TransformToPaper(pointsEvaluation.Start.PerformErrorScaling(Scaling)), false, false);
                    sgc.LineTo(g3.TransformToPaper(pointsEvaluation.End.PerformErrorScaling(Scaling)), true, false);
                }
            }

            // Freezing makes the geometry unmodifiable before it is handed to the drawing context.
            lineGeometry.Freeze();
            dc.DrawGeometry(null, pen, lineGeometry);
        }

        /// <summary>
        /// Adjust the <see cref="PropertyDescriptor"/> for the current element.
        /// Add/Remove/Modify properties in the <see cref="DescriptorCollection"/> dictionary.
        /// </summary>
        /// <param name="propertyDescriptors"></param>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            // The base descriptors are adjusted first, and the changes below then add, reorder or
            // hide entries among them.
            base.AdjustProperties(propertyDescriptors);

            (propertyDescriptors["ColoredVisualizationStyle"].Metadata as EnumPropertyMetadataAttribute).If(enumMetadata =>
                                                                                                             {
                                                                                                                 // Limits the colored-visualization style choice in
                                                                                                                 // the grid to OnPlotDatapoints. The metadata is cast
                                                                                                                 // first and the filter is set in the callback passed
                                                                                                                 // to If.
                                                                                                                 enumMetadata.Filter = new object[]
                                                                                                                                       {
                                                                                                                                           ColoredVisualizationStyle.
                                                                                                                                               OnPlotDatapoints
                                                                                                                                       };
                                                                                                             });

            // Running position counter that orders the added entries: the axis pen group gets 100,
            // the tick factor 101, the deviation-circle group 102 and the projection toggle 103.
            var position = 100;
            PropertyDescriptor centerOfCicleGroup = new PropertyDescriptor("CenterOfCircles_Group")
                                                    {
                                                        Name = ResourceHelper.Get<AxialityplotElement>("Prop.CenterOfCirclesAxisPen"),
                                                        Description = ResourceHelper.Get<AxialityplotElement>("CenterOfCirclesAxis"),
                                                        Category = WellKnownCategories.Appearance,
                                                        EditorProperties = new CompositeEditorPropertyAttribute(nameof(PenMagazine) + "."
                                                                                                                    + CenterOfCirclesAxisPen)
                                                                           {
                                                                               Position = position++,
                                                                               GroupProperty = CenterOfCirclesAxisPen,
                                                                               CollapseChildrenByDefault = true,
                                                                               SortChildren = false
                                                                           }
                                                    };
            // The axis pen group is collapsed by default and keeps its children unsorted.
            propertyDescriptors.Add(centerOfCicleGroup);

            // Both extra pens are labeled with the shared pen name from FormplotBase resources.
            PenMagazine.SetI18nName(CenterOfCirclesAxisPen, ResourceHelper.Get<FormplotBase>("Prop.Pen"));

            propertyDescriptors[nameof(MaximumTickLabelDistanceFactor)].EditorProperties.Position = position++;

            PropertyDescriptor circlesAroundDeviationGroup = new PropertyDescriptor("CirclesAroundDeviation_Group")
                                                             {
                                                                 Name = ResourceHelper.Get<AxialityplotElement>("Prop.CirclesAroundDeviation_Group"),
                                                                 Description = ResourceHelper.Get<AxialityplotElement>("ShowCirclesOfDeviation"),
                                                                 Category = WellKnownCategories.Appearance,
                                                                 EditorProperties =
                                                                     new CompositeEditorPropertyAttribute(nameof(ShowCirclesOfDeviation),
                                                                                                          nameof(PenMagazine) + "." + CirclesOfDeviationPen)
                                                                     {
                                                                         Position = position++,
                                                                         GroupProperty = nameof(ShowCirclesOfDeviation),
                                                                         CollapseChildrenByDefault = true,
                                                                         SortChildren = false
                                                                     }
                                                             };
            // The deviation-circle group uses ShowCirclesOfDeviation as its group property and
            // bundles the circle pen with it.
            propertyDescriptors.Add(circlesAroundDeviationGroup);

            PenMagazine.SetI18nName(CirclesOfDeviationPen, ResourceHelper.Get<FormplotBase>("Prop.Pen"));

            propertyDescriptors[nameof(ProjectCircleDeviationsIntoOnePlane)].EditorProperties.Position = position;

            // Base-grid and axis-text groups, the formplot scale and the nominal line are hidden,
            // because this element draws its own axis and hides the nominal and axis pens.
            propertyDescriptors[BaseGridGroup].IsVisible = false;
            propertyDescriptors[AxisTextGroup].IsVisible = false;
            propertyDescriptors[nameof(FormplotScale)].IsVisible = false;
            propertyDescriptors[nameof(NominalLineVisible)].IsVisible = false;

            (propertyDescriptors[PeakGroup].EditorProperties as CompositeEditorPropertyAttribute).If(value =>
                                                                                                     {
                                                                                                         // Rebuilds the peak group without the negative-peak
                                                                                                         // pen and hides that pen, so only the remaining peak
                                                                                                         // pens can be edited and drawn.
                                                                                                         List<string> properties = value.Properties.ToList();
                                                                                                         properties.Remove(nameof(PenMagazine) + "." + NegativePeakPen);
                                                                                                         propertyDescriptors[PeakGroup].EditorProperties =
                                                                                                             new CompositeEditorPropertyAttribute(properties.ToArray());
                                                                                                         PenMagazine.SetVisibility(NegativePeakPen, false);
                                                                                                     });
        }

        /// <summary>
        /// Serializes values to an xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        public override void Serialize(IWritableNode node)
        {
            // The base settings are written first, followed by the three element settings as named
            // elements. Deserialize matches these element names.
            base.Serialize(node);

            node.WriteBooleanElement(nameof(ShowCirclesOfDeviation), ShowCirclesOfDeviation);
            node.WriteBooleanElement(nameof(ProjectCircleDeviationsIntoOnePlane), ProjectCircleDeviationsIntoOnePlane);
            node.WriteDoubleElement(nameof(MaximumTickLabelDistanceFactor), MaximumTickLabelDistanceFactor);
        }

        /// <summary>
        /// Deserializes an xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        public override bool Deserialize(IReadableNode node)
        {
            // The base class gets the first chance at each node. Only nodes it does not handle are
            // matched against the element's own names.
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                case nameof(ShowCirclesOfDeviation):
                    // Values are written to the backing fields directly, so Set is not called and
                    // OnChanged does not run during loading.
                    _ShowCirclesOfDeviation = node.ReadBooleanElement();
                    return true;
                case nameof(ProjectCircleDeviationsIntoOnePlane):
                    _ProjectCircleDeviationsIntoOnePlane = node.ReadBooleanElement();
                    return true;
                case nameof(MaximumTickLabelDistanceFactor):
                    _MaximumTickLabelDistanceFactor = node.ReadDoubleElement();
                    return true;
            }

            // False tells the caller that no element setting matched this node name.
            return false;
        }

        #endregion
    }
}
