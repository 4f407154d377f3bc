/*
 * Draws the cylinder-line segments of cylindricity formplots as a flat side view. Each visible
 * segment sits at the right edge (_MaxX) or the left edge (_MinX), chosen by which half of the
 * circle its first point's angle falls in; height runs along y and deviations show as horizontal
 * offsets. Reading ProjectionRect derives the edge positions, height range and cylinder size that
 * plot points, axes, nominal, tolerance and extreme lines then use. OnChanged clears that cache
 * and the adjusted scaling. AssignSegments also refills the section maps read by the color scheme
 * lookups, pairing segments roughly 180° apart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ContentAlignment = System.Drawing.ContentAlignment;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    [ToolboxVisible(true)]
    [Icon(typeof(SurfaceLineplotElement))]
    [I18NTooltip("Tooltip", typeof(SurfaceLineplotElement))]
    [I18NDescription("Description", typeof(SurfaceLineplotElement))]
    [RuntimeModifier(typeof(SurfaceLineplotViewModel))]
    [TooltipHandler(typeof(SurfaceLinePlotElementTooltipProvider))]
    public sealed class SurfaceLineplotElement :
        GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>
    {
        #region Constants

        /// <summary>
        /// Bounds applied to CylinderScaling in its setter and again to the result of
        /// AdjustCylinderScaling; for example, a requested 5000 is kept as 1000 and 0 as 0.001.
        /// </summary>
        private const double MinCylinderScaling = 0.001;
        private const double MaxCylinderScaling = 1000.0;

        /// <summary>
        /// Key under which the extreme line pen is registered in the pen magazine; the property
        /// grid group in AdjustProperties addresses the pen by this name too.
        /// </summary>
        private const string ExtremeLinePen = nameof(ExtremeLinePen);

        /// <summary>
        /// Fallback plot area, a unit square centred on the origin (x and y from -0.5 to 0.5). It
        /// is used when there is no data, no cylinder-line points or a non-finite computed size.
        /// </summary>
        private static readonly Rect DefaultProjectionRect = new Rect(-0.5, -0.5, 1, 1);
        /// <summary>
        /// Initial style of the extreme line pen: a thin dashed line.
        /// </summary>
        private static readonly PenStyle DefaultExtremeLinePen = new PenStyle(Brushes.CornflowerBlue, 0.1, System.Drawing.Drawing2D.DashStyle.Dash);

        #endregion Constants

        #region Fields

        /// <summary>
        /// Maps each segment to its color scheme section index. AssignSegments fills it, giving
        /// segments that lie about 180° apart one shared index; CalculateColorSchemeIndex and
        /// CalculateColorSchemeName read it.
        /// </summary>
        private readonly Dictionary<Segment<CylinderPoint, CylinderGeometry>, int> _SegmentSections;
        /// <summary>
        /// Legend text per section index, built from the smaller of the paired angles in degrees.
        /// </summary>
        private readonly Dictionary<int, string> _SegmentSectionNames;

        /// <summary>
        /// Cached plot area; Rect.Empty marks it as stale, so the ProjectionRect getter recomputes
        /// it and the bound fields below.
        /// </summary>
        private Rect _ProjectionRect;
        /// <summary>
        /// Plot-space bounds written as a side effect of the ProjectionRect getter. x runs from
        /// -radius to +radius times the adjusted scaling; y runs from the lowest to the highest
        /// point height. Drawing and plot-point code read them directly.
        /// </summary>
        private double _MinX;
        private double _MaxX;
        private double _MinY;
        private double _MaxY;
        /// <summary>
        /// Unscaled cylinder size (twice the largest radius, and the height span), which feeds the
        /// aspect ratio in AdjustCylinderScaling.
        /// </summary>
        private double _CylDiameter;
        private double _CylHeight;

        /// <summary>
        /// User value, kept within MinCylinderScaling..MaxCylinderScaling by its setter.
        /// </summary>
        private double _CylinderScaling;
        /// <summary>
        /// Lazily computed effective x scaling; null means it is recomputed on the next read.
        /// </summary>
        private double? _AdjustedCylinderScaling;

        private bool _ShowExtremeLines;
        #endregion Fields

        #region Constructors

        public SurfaceLineplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
            : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            _SegmentSections = new Dictionary<Segment<CylinderPoint, CylinderGeometry>, int>(default(Zenlelio.WELVIREL.PiWeb.Common.Collections.ReferenceEqualityComparer<Segment<CylinderPoint, CylinderGeometry>>));
            _SegmentSectionNames = new Dictionary<int, string>();

            // Rect.Empty forces the first ProjectionRect read to compute bounds from data. Until
            // then the bound fields hold the default square's values, giving a cylinder diameter
            // and height of 1.
            _ProjectionRect = Rect.Empty;
            _MinX = DefaultProjectionRect.Left;
            _MaxX = DefaultProjectionRect.Right;
            _MinY = DefaultProjectionRect.Top;
            _MaxY = DefaultProjectionRect.Bottom;
            _CylDiameter = DefaultProjectionRect.Bottom - DefaultProjectionRect.Top;
            _CylHeight = DefaultProjectionRect.Right - DefaultProjectionRect.Left;

            _CylinderScaling = 1.0;

            // The 3D coordinate system is turned off for this flat view; AdjustProperties also
            // removes the property from the grid.
            ShowCoordinateSystem = false;
        }

        #endregion Constructors

        #region PlotBase

        /// <summary>
        /// Because this is always true, the !SupportsColoredVisualization checks in AdjustPlot,
        /// DrawPlot and AdjustProperties never pass on their own, so extreme lines depend only on
        /// ColoredVisualizationStyle.
        /// </summary>
        protected override bool SupportsColoredVisualization => true;

        protected override bool SupportsColoredVisualizationStyleOnPeak => true;

        #endregion PlotBase

        #region GenericFormplotElement

        /// <summary>
        /// The flat view ignores rotation: the getter returns the zero vector, the property is
        /// hidden from browsing, and AdjustProperties removes it from the grid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override Vector3D Rotation
        {
            get { return default; }
        }

        [I18NName("Prop.CylinderScaling", typeof(SurfaceLineplotElement))]
        [I18NDescription("CylinderScaling", typeof(SurfaceLineplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        public double CylinderScaling
        {
            get { return _CylinderScaling; }
            // Clamping before Set stores out-of-range values at the nearest bound; for example,
            // 0.0001 becomes 0.001.
            set
            {
                value = Math.Max(MinCylinderScaling, Math.Min(MaxCylinderScaling, value));
                Set(ref _CylinderScaling, value);
            }
        }

        /// <summary>
        /// Effective horizontal stretch: CylinderScaling capped so the plot fits the render area,
        /// cached until OnChanged clears it. It reads _CylDiameter and _CylHeight, which the
        /// ProjectionRect getter sets just before reading this.
        /// </summary>
        private double AdjustedCylinderScaling
        {
            get
            {
                if (!_AdjustedCylinderScaling.HasValue)
                {
                    _AdjustedCylinderScaling = AdjustCylinderScaling(CylinderScaling);
                }

                return _AdjustedCylinderScaling.Value;
            }
        }

        /// <summary>
        /// Lazily computes the plot area and, as side effects, _MinX, _MaxX, _MinY, _MaxY,
        /// _CylDiameter and _CylHeight.
        /// </summary>
        protected override Rect ProjectionRect
        {
            get
            {
                if (_ProjectionRect != Rect.Empty)
                {
                    return _ProjectionRect;
                }

                // Without data the default square is cached, and the bound fields keep whatever
                // values they had.
                if (Data == null)
                {
                    return _ProjectionRect = DefaultProjectionRect;
                }

                // Takes the cylinder-line points of every data item, including segments hidden by
                // IsSegmentVisible, so the bounds do not depend on segment visibility.
                var relevantPoints = Data.Data.SelectMany(data => data.Formplot.Data.Segments).Where(segment => segment.SegmentType == SegmentTypes.CylinderLine).SelectMany(segment => segment.Points);
                var (minX, minY, maxX, maxY) = CalculateBoundingRect(relevantPoints);

                if(minX != null && minY != null && maxX != null && maxY != null)
                {
                    // These two must be set before AdjustedCylinderScaling is read below, since it
                    // derives the aspect ratio from them. Only maxX is used: the view is mirrored
                    // about x = 0, so the left edge is -radius.
                    _CylDiameter = 2 * (double)maxX!;
                    _CylHeight = (double)maxY! - (double)minY!;

                    // Example: a maximum radius of 10, heights from 0 to 50 and an adjusted
                    // scaling of 1 give _MinX -10, _MaxX 10, _MinY 0 and _MaxY 50.
                    _MinX = -(double)maxX * AdjustedCylinderScaling;
                    _MaxX = (double)maxX * AdjustedCylinderScaling;

                    _MinY = (double)minY;
                    _MaxY = (double)maxY;

                    _ProjectionRect = new Rect(_MinX, _MinY, _MaxX - _MinX, _MaxY - _MinY);

                    // Adds a 10% margin on every side; the example rect (-10, 0, 20, 50) becomes
                    // (-12, -5, 24, 60).
                    _ProjectionRect.Inflate(_ProjectionRect.Width / 10d, _ProjectionRect.Height / 10d);

                    // A NaN or infinite width or height falls back to the default square.
                    if (double.IsNaN(_ProjectionRect.Width) || double.IsNaN(_ProjectionRect.Height) || double.IsInfinity(_ProjectionRect.Width) || double.IsInfinity(_ProjectionRect.Height))
                    {
                        _ProjectionRect = DefaultProjectionRect;
                    }
                } else
                {
                    // With no cylinder-line points the bounds mirror the default square, giving a
                    // diameter and height of 1.
                    _ProjectionRect = DefaultProjectionRect;
                    
                    _MinX = DefaultProjectionRect.X;
                    _MinY = DefaultProjectionRect.Y;
                    _MaxX = DefaultProjectionRect.X + DefaultProjectionRect.Width;
                    _MaxY = DefaultProjectionRect.Y + DefaultProjectionRect.Height;

                    _CylDiameter = 2 * _MaxX;
                    _CylHeight = _MaxY - _MinY;
                }

                return _ProjectionRect;
            }
        }

        public override bool HasDataTable => true;

        [I18NName("Prop.ShowExtremeLines", typeof(SurfaceLineplotElement))]
        [I18NDescription("ShowExtremeLines", typeof(SurfaceLineplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ShowExtremeLines
        {
            get => _ShowExtremeLines;
            set => Set(ref _ShowExtremeLines, value);
        }

        /// <summary>
        /// Segment connection is not offered; AdjustProperties also removes ConnectSegments from
        /// the grid.
        /// </summary>
        public override bool SupportsSegmentConnection
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the extents in plot units. x is the segment's actual radius, which depends only
        /// on the formplot, not the point. y is the normalized point height times the actual
        /// height; for example, height 0.4 on a cylinder of height 50 gives 20. All four results
        /// are null when there are no points.
        /// </summary>
        private (double? minX, double? minY, double? maxX, double? maxY) CalculateBoundingRect(IEnumerable<CylinderPoint> points)
        {
            double? minX = null;
            double? minY = null;
            double? maxX = null;
            double? maxY = null;

            foreach (var point in points)
            {
                var px = point.Segment.Formplot.Actual.Radius;
                var py = point.Height * point.Segment.Formplot.Actual.Height;

                minX = minX.HasValue ? Math.Min(minX!.Value, px) : px;
                maxX = maxX.HasValue ? Math.Max(maxX!.Value, px) : px;

                minY = minY.HasValue ? Math.Min(minY!.Value, py) : py;
                maxY = maxY.HasValue ? Math.Max(maxY!.Value, py) : py;
            }

            return (minX, minY, maxX, maxY);
        }

        #endregion GenericFormplotElement

        #region FormplotBase

        /// <summary>
        /// Sets up the pens for the flat view. The base plane is hidden and the extreme line pen is
        /// added with its legend text. The base plane pen takes the axis pen's style, and the
        /// nominal value pen is made transparent, so nominal edge lines stay invisible unless that
        /// pen is changed.
        /// </summary>
        protected override void InitializePenMagazine()
        {
            base.InitializePenMagazine();

            PenMagazine.SetVisibility(BasePlanePen, false);

            PenMagazine.CreatePen(ExtremeLinePen, DefaultExtremeLinePen, typeof(SurfaceLineplotElement), WellKnownCategories.General, true, PenLegendCategory.Other);
            PenMagazine.SetLegendText(ExtremeLinePen, ResourceHelper.Get<SurfaceLineplotElement>("Prop.ExtremeLines_Group"));

            PenMagazine.UpdatePen(BasePlanePen, PenMagazine.GetPenStyle(AxisPen));
            PenMagazine.UpdatePen(NominalValuePen, new PenStyle(Brushes.Transparent, 0.3));
        }

        /// <summary>
        /// Rebuilds the mini table: a header row 0 with localized titles, then one row per visible
        /// circle or cylinder-line segment of the current data item.
        /// </summary>
        protected override void InitializeDataTable()
        {
            var styleTitle = new MiniTableStyle(fontWeight: FontWeights.Bold, horizontalAlignment: ContentAlignment.MiddleCenter);
            var styleValue = new MiniTableStyle(horizontalAlignment: ContentAlignment.MiddleRight);

            var tableData = new MiniTableData(0);
            tableData.CreateRow(afterDivider: new MiniTableDivider(color: Colors.DarkGray, dashStyle: DashStyles.Dot, lineWidth: 0.1));
            var columnSegment = tableData.CreateColumn(MiniTableColumnSizeBehavior.AutoSize, "DataTable_Segment", afterDivider: new MiniTableDivider(color: Colors.DarkGray, dashStyle: DashStyles.Dot, lineWidth: 0.1));
            var columnSegmentType = tableData.CreateColumn(MiniTableColumnSizeBehavior.AutoSize, "DataTable_SegmentType");
            var columnHeightAngle = tableData.CreateColumn(MiniTableColumnSizeBehavior.AutoSize, "DataTable_HeightAngle");
            var columnNoPt = tableData.CreateColumn(MiniTableColumnSizeBehavior.AutoSize, "DataTable_NoPt");
            var columnOutliers = tableData.CreateColumn(MiniTableColumnSizeBehavior.AutoSize, "DataTable_Outliers");

            tableData[columnSegment, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_Segment"), styleTitle);
            tableData[columnSegmentType, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType"), styleTitle);
            tableData[columnHeightAngle, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_HeightAngle"), styleTitle);
            tableData[columnNoPt, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_NoPt"), styleTitle);
            tableData[columnOutliers, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_Outliers"), styleTitle);

            // CurrentData is null in interact mode.
            if (Data?.CurrentData != null)
            {
                // Only visible circle and cylinder-line segments get a row; other segment types
                // are left out.
                foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(s => IsSegmentVisible(s) && (s.SegmentType == SegmentTypes.Circle || s.SegmentType == SegmentTypes.CylinderLine)))
                {
                    var row = tableData.CreateRow();

                    tableData[columnSegment, row] = new MiniTableDataItem(segment.Name, styleValue);

                    // The switch covers exactly the two types admitted by the filter above.
                    var type = string.Empty;
                    switch (segment.SegmentType)
                    {
                        case SegmentTypes.Circle: type = ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType_Circle"); break;
                        case SegmentTypes.CylinderLine: type = ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType_CylinderLine"); break;
                    }
                    tableData[columnSegmentType, row] = new MiniTableDataItem(type, styleValue);

                    var val = string.Empty;
                    // Cylinder lines show the angle of their first point in degrees; circles show
                    // the height of their first point in length units. An empty segment leaves the
                    // cell blank. For example, a circle with normalized height 0.5 on a cylinder
                    // of height 40 shows 20.
                    if (!segment.Points.IsEmpty() && segment.SegmentType == SegmentTypes.CylinderLine)
                    {
                        val = FormatPlotValueWithUnitConverter(Angle.Rad2Deg(Angle.AdjustAngleRadiant(segment.Points[0].Angle)), TypeOfMeasureUnit.AngleAsDecimalDegree, true);
                    }
                    else if (!segment.Points.IsEmpty() && segment.SegmentType == SegmentTypes.Circle)
                    {
                        val = FormatUnitOfLengthPlotValue(segment.Points[0].Height * segment.Formplot.Actual.Height);
                    }
                    tableData[columnHeightAngle, row] = new MiniTableDataItem(val, styleValue);

                    tableData[columnNoPt, row] = new MiniTableDataItem(segment.Points.Count.ToString(CultureInfo.CurrentUICulture), styleValue);

                    // Counts the points flagged PotentialOutlier, formatted in the UI culture like
                    // the point count.
                    var outliers = segment.Points.Count(value => value.State == PointState.PotentialOutlier).ToString(CultureInfo.CurrentUICulture);
                    tableData[columnOutliers, row] = new MiniTableDataItem(outliers, styleValue);
                }
            }

            // Assigning the finished table replaces the previous one.
            DataTable.TableData = tableData;
        }

        /// <summary>
        /// Derives the deviation scaling from the space beside the cylinder when the base returns
        /// NaN. Example: an edge span of 20 with ProjectionScaling 1 is 20 mm on screen. On a 100
        /// mm wide plot the free width is min(10, 40) = 10 mm. With a largest absolute deviation or
        /// tolerance of 0.05, the result is RoundValue(0.45 * 10 / 0.05) = RoundValue(90).
        /// </summary>
        protected internal override double CalculateAutoScale(int status)
        {
            var autoScale = base.CalculateAutoScale(status);
            // A non-NaN base value means the base has already decided the scale.
            if (!double.IsNaN(autoScale)) return autoScale;
            // Without a current item CalculateRange cannot read tolerances, so a neutral scale of
            // 1 is returned.
            if (Data?.CurrentData == null) return 1;

            // Uses the visible cylinder-line points of all data items that pass the filter status.
            var points = Data.Data.SelectMany(data => data.Formplot.Data.Segments).Where(IsSegmentVisible).Where(segment => segment.SegmentType == SegmentTypes.CylinderLine)
                .SelectMany(segment => segment.Points).Where(value => value.CheckFilter(status));
            var range = CalculateRange(points);
            if (range.minValue != null && range.maxValue != null)
            {
                var maxAbsValue = Math.Max(Math.Abs((double)range.minValue), Math.Abs((double)range.maxValue));
                var screenWidth = (_MaxX - _MinX) / ProjectionScaling;
                var totalWidth = Transform.Size.Width.AsMm;
                // The free width is half the cylinder width or half the space left beside it,
                // whichever is smaller. If that is NaN or not positive, the full plot width is
                // used instead.
                var freeWidth = Math.Min(screenWidth / 2, (totalWidth - screenWidth) / 2);
                if (double.IsNaN(freeWidth) || freeWidth.IsLessThanOrEqualTo(0)) freeWidth = Transform.Size.Width.AsMm;
                // With the factor 0.45, the largest absolute value spans 45% of the free width.
                return PlotBaseHelper.RoundValue(0.45 * freeWidth / maxAbsValue);
            }

            return 1;
        }

        /// <summary>
        /// Returns the smallest and largest deviation, widened to include both tolerance limits of
        /// the current data item. Both are null only when there are no points and no limits.
        /// Example: deviations -0.01..0.02 with tolerance -0.05/+0.05 give (-0.05, 0.05).
        /// Data.CurrentData must not be null when this is called.
        /// </summary>
        private (double? minValue, double? maxValue) CalculateRange(IEnumerable<CylinderPoint> points)
        {
            double? min = null;
            double? max = null;
            foreach (var point in points)
            {
                max = max.HasValue ? Math.Max(max!.Value, point.Deviation) : point.Deviation;
                min = min.HasValue ? Math.Min(min!.Value, point.Deviation) : point.Deviation;
            }

            // add tolerances
            if (Data.CurrentData.Formplot.Data.Tolerance != null && !Data.CurrentData.Formplot.Data.Tolerance.IsEmpty)
            {
                // Each limit updates both min and max. For example, a one-sided upper tolerance of
                // 0.03 with deviations 0.04..0.06 yields min 0.03 and max 0.06.
                if (Data.CurrentData.Formplot.Data.Tolerance.Upper != null)
                {
                    max = max.HasValue ? Math.Max(max.Value, (double)Data.CurrentData.Formplot.Data.Tolerance.Upper) : (double)Data.CurrentData.Formplot.Data.Tolerance.Upper;
                    min = min.HasValue ? Math.Min(min.Value, (double)Data.CurrentData.Formplot.Data.Tolerance.Upper) : (double)Data.CurrentData.Formplot.Data.Tolerance.Upper;
                }

                if (Data.CurrentData.Formplot.Data.Tolerance.Lower != null)
                {
                    max = max.HasValue ? Math.Max(max.Value, (double)Data.CurrentData.Formplot.Data.Tolerance.Lower) : (double)Data.CurrentData.Formplot.Data.Tolerance.Lower;
                    min = min.HasValue ? Math.Min(min.Value, (double)Data.CurrentData.Formplot.Data.Tolerance.Lower) : (double)Data.CurrentData.Formplot.Data.Tolerance.Lower;
                }
            }

            return (min, max);
        }

        /// <summary>
        /// Returns -1 for an empty point or missing current data, and 0 when the point's segment is
        /// not in the section map. Otherwise it returns the section index set by AssignSegments.
        /// </summary>
        protected override int CalculateColorSchemeIndex(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
        {
            if (Equals(dirPt, DirPoint<CylinderPoint, CylinderGeometry>.Empty) || Data?.CurrentData == null)
            {
                return -1;
            }

            var segment = GetPoint(dirPt)?.Segment;
            if (segment == null || !_SegmentSections.ContainsKey(segment))
            {
                return 0;
            }

            return _SegmentSections[segment];
        }

        /// <summary>
        /// Same lookup as CalculateColorSchemeIndex but returns the section's legend text, or an
        /// empty string where that method returns -1 or 0.
        /// </summary>
        protected override string CalculateColorSchemeName(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
        {
            if (Equals(dirPt, DirPoint<CylinderPoint, CylinderGeometry>.Empty) || Data?.CurrentData == null)
            {
                return string.Empty;
            }

            var segment = GetPoint(dirPt)?.Segment;
            if (segment == null || !_SegmentSections.ContainsKey(segment))
            {
                return string.Empty;
            }

            return _SegmentSectionNames[_SegmentSections[segment]];
        }

        /// <summary>
        /// Any property change invalidates both caches, so the next ProjectionRect read recomputes
        /// the bounds with the current scaling and render size. Resetting before base.OnChanged
        /// means work started from the base call reads fresh values.
        /// </summary>
        protected override void OnChanged([CallerMemberName] string? propertyName = null)
        {
            _AdjustedCylinderScaling = null;
            _ProjectionRect = Rect.Empty;

            base.OnChanged(propertyName);
        }

        protected override DirLine<CylinderPoint, CylinderGeometry> GetOneDeltaLine()
        {
            return new DirLine<CylinderPoint, CylinderGeometry> (DirPoint<CylinderPoint, CylinderGeometry>.Empty, new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(), VectorTools.AxisY));
        }

        /// <summary>
        /// Returns the visible, non-empty cylinder-line segments of the given item, or of the
        /// current item when none is passed. It returns null when the item, its formplot data or
        /// its segment list is missing. The result is a lazy query, re-evaluated on each
        /// enumeration.
        /// </summary>
        private IEnumerable<Segment<CylinderPoint, CylinderGeometry>>? GetLineSegments(GenericFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry>? data = null)
        {
            var currentData = data ?? Data.CurrentData;
            if (currentData == null)
            {
                return null;
            }

            var formplot = currentData.Formplot.Data;
            if (formplot == null)
            {
                return null;
            }

            var segments = formplot.Segments;
            if (segments == null)
            {
                return null;
            }

            return segments.Where(s => IsSegmentVisible(s) && s.SegmentType == SegmentTypes.CylinderLine && s.Points.Any());
        }

        /// <summary>
        /// Marks the lowest and highest deviation of each line segment with a peak symbol at its
        /// error-scaled position.
        /// </summary>
        protected override void MarkExtremePoints(ThreeDGraphics g3, DrawingContext dc)
        {
            if (!ShowExtremePoints || Data?.CurrentData == null)
            {
                return;
            }

            foreach (var segment in GetLineSegments().AllowNull())
            {
                // The extremes are looked up in CachedPlotPoints, so they reflect the points built
                // by CreatePlotPoints.
                var extremePoints = GetExtremePointsFromSegment(segment).ToList();

                if (!extremePoints.IsEmpty())
                {
                    var peak = PenMagazine.GetPeak(ExtremePointPeak, true);
                    var peakPen = PenMagazine.GetPen(ExtremePointPeakPen);

                    // An Empty entry means the segment had no Normal point, so it is skipped.
                    foreach (var dirPoint in extremePoints.Where(pt => !Equals(pt, DirPoint<CylinderPoint, CylinderGeometry>.Empty)))
                    {
                        peak.DrawPeak(peakPen, dc, g3.TransformToPaper(dirPoint.PerformErrorScaling(Scaling)));
                    }
                }
            }
        }

        /// <summary>
        /// Scans CachedPlotPoints for this segment's entries by reference, skipping separators,
        /// entries without a value and delta-line entries; only points in Normal state count.
        /// Returns {min, max}. Each is Empty when no such point exists, both are the same point
        /// when only one qualifies, and ties keep the first occurrence because the comparisons are
        /// strict.
        /// </summary>
        private DirPoint<CylinderPoint, CylinderGeometry>[] GetExtremePointsFromSegment(Segment segment)
        {
            double? minimum = null;
            double? maximum = null;
            var minPoint = DirPoint<CylinderPoint, CylinderGeometry>.Empty;
            var maxPoint = DirPoint<CylinderPoint, CylinderGeometry>.Empty;
            foreach (var dirPoint in CachedPlotPoints.Where(pt => !Equals(pt, DirPoint<CylinderPoint, CylinderGeometry>.Empty) && pt.Value != null && pt.Type != DirPointType.DeltaLine && ReferenceEquals(pt.Value.Segment, segment)))
            {
                var plotPoint = GetPoint(dirPoint);
                if (plotPoint != null && plotPoint.State == PointState.Normal)
                {
                    if (minimum == null || plotPoint.Deviation < minimum)
                    {
                        minimum = plotPoint.Deviation;
                        minPoint = dirPoint;
                    }

                    if (maximum == null || plotPoint.Deviation > maximum)
                    {
                        maximum = plotPoint.Deviation;
                        maxPoint = dirPoint;
                    }
                }
            }

            return new[] { minPoint, maxPoint };
        }

        protected override void AdjustPlot()
        {
            base.AdjustPlot();

            // Shows the extreme line legend under the same condition DrawPlot uses to draw the
            // lines, so the legend and the drawing stay in step.
            PenMagazine.SetLegendVisibility(ExtremeLinePen, ShowExtremeLines && (!SupportsColoredVisualization || ColoredVisualizationStyle != ColoredVisualizationStyle.OnNominalLine));
        }

        protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
        {
            base.DrawPlot(g3, dc);

            // Extreme lines are skipped when colors are drawn on the nominal line; AdjustPlot and
            // AdjustProperties hide the legend and the settings in that case too.
            if(!SupportsColoredVisualization || (ColoredVisualizationStyle != ColoredVisualizationStyle.OnNominalLine))
            {
                DrawExtremeLines(g3, dc);
            }
        }

        /// <summary>
        /// For each extreme point, draws a line at its error-scaled x across the full height from
        /// _MinY to _MaxY. Each segment's min and max deviation therefore appear as two lines,
        /// offset from its edge by the scaled deviation.
        /// </summary>
        private void DrawExtremeLines(ThreeDGraphics g3, DrawingContext dc)
        {
            if (!ShowExtremeLines || Data?.CurrentData == null)
            {
                return;
            }            

            foreach (var segment in GetLineSegments().AllowNull())
            {
                var extremePoints = GetExtremePointsFromSegment(segment).ToList();

                if (extremePoints != null)
                {
                    var pen = PenMagazine.GetPen(ExtremeLinePen);

                    foreach (var extremePoint in extremePoints.Where(pt => !Equals(pt, DirPoint<CylinderPoint, CylinderGeometry>.Empty)))
                    {
                        var localExtremePoint = extremePoint.PerformErrorScaling(Scaling);
                        var upperPoint = new Point3D(localExtremePoint.X, _MinY, 0);
                        var lowerPoint = new Point3D(localExtremePoint.X, _MaxY, 0);
                        dc.DrawLine(pen, g3.TransformToPaper(upperPoint), g3.TransformToPaper(lowerPoint));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a vertical axis at x = 0 over the cylinder height and a horizontal baseline along
        /// the bottom from _MinX to _MaxX; AdjustProperties hides the base grid group itself.
        /// </summary>
        protected override void DrawBaseGrid(DirLine<CylinderPoint, CylinderGeometry>[] grid, ThreeDGraphics g3, DrawingContext dc)
        {
            base.DrawBaseGrid(grid, g3, dc);
            var axisPen = PenMagazine.GetPen(AxisPen);

            // axis baseline
            dc.DrawLine(axisPen, g3.TransformToPaper(new Point3D(0, _MinY, 0)), g3.TransformToPaper(new Point3D(0, _MaxY, 0)));

            dc.DrawLine(axisPen, g3.TransformToPaper(new Point3D(_MinX, _MinY, 0)), g3.TransformToPaper(new Point3D(_MaxX, _MinY, 0)));
        }

        /// <summary>
        /// Builds the plot points. Segments of the greatest group go at _MaxX and the least group
        /// at _MinX, with each point at its normalized height times the actual height. An Empty
        /// entry follows each segment's points as a separator. Returns an empty array without data.
        /// </summary>
        protected override DirPoint<CylinderPoint, CylinderGeometry>[] CreatePlotPoints(int filterStatus)
        {
            if (Data?.Data == null)
            {
                return new DirPoint<CylinderPoint, CylinderGeometry>[] { };
            }

            var least = new List<Segment<CylinderPoint, CylinderGeometry>>();
            var greatest = new List<Segment<CylinderPoint, CylinderGeometry>>();
            // Rebuilds the two groups and, as a side effect, the color scheme sections.
            AssignSegments(least, greatest);

            var cachedPoints = new List<DirPoint<CylinderPoint, CylinderGeometry>>();

            // Index k pairs an x position with its segment group: 0 is the right edge with
            // greatest, 1 is the left edge with least.
            var xArray = new[] { _MaxX, _MinX };
            var segmentsArray = new[] { greatest, least };
            for (var k = 0; k < xArray.Length; k++)
            {
                foreach (var segment in segmentsArray[k].Where(s => IsSegmentVisible(s) && s.SegmentType == SegmentTypes.CylinderLine))
                {
                    var points = segment.Points.Where(value => value.CheckFilter(filterStatus));
                    var height = segment.Formplot.Actual.Height;
                    foreach (var point in points)
                    {
                        var position = new Point3D(xArray[k], point.Height * height, 0);
                        // Scales the outward x direction to length |deviation|. For example, at x
                        // = -10 a deviation of 0.02 gives (-10,0,0) × 0.002 = (-0.02, 0, 0),
                        // pointing away from the axis; a negative deviation points inward.
                        var deltaLine = new Vector3D(xArray[k], 0, 0);
                        deltaLine *= point.Deviation / deltaLine.Length;

                        cachedPoints.Add(new DirPoint<CylinderPoint, CylinderGeometry>(position, deltaLine, point, point.Deviation, GetToleranceUsage(point, point.Deviation), GetDirPointType(point, point.Deviation)));
                    }

                    cachedPoints.Add(DirPoint<CylinderPoint, CylinderGeometry>.Empty);
                }
            }
        
            return cachedPoints.ToArray();
        }

        /// <summary>
        /// Draws tick labels for the radius axis and the height axis with the axis pen.
        /// </summary>
        protected override void DrawText(ThreeDGraphics g3, DrawingContext dc)
        {
            // Only draw this, if we have an associated dataItem
            if (Data?.Data == null)
            {
                return;
            }

            var pen = PenMagazine.GetPen(AxisPen);

            LabelXAxis(g3, dc, pen);
            LabelYAxis(g3, dc, pen);
        }

        /// <summary>
        /// Labels the height axis along x = 0, aiming at one tick per 20 mm of paper. For example,
        /// a range of 50 drawn 100 mm long gives RoundValue(50 × 20 / 100) = RoundValue(10). Ticks
        /// start at the first multiple of the step at or above _MinY and end at the last one at or
        /// below _MaxY.
        /// </summary>
        private void LabelYAxis(ThreeDGraphics g3, DrawingContext dc, Pen pen)
        {
            var rangeLength = _MaxY - _MinY;

            // Get the actual displayed size of the range from minimum to maximum
            var upPoint = g3.TransformVector(new Vector3D(0, _MinY, 0));
            var dnPoint = g3.TransformVector(new Vector3D(0, _MaxY, 0));
            var paperLength = (upPoint - dnPoint).Length; // in paper coordinate mm

            // A flat or inverted range gets no ticks, which also keeps the loop from running with
            // a zero step.
            if (rangeLength.IsLessThanOrEqualTo(0)) return;
            var distance = PlotBaseHelper.RoundValue(rangeLength * 20 / paperLength);
            // For inch display the step is rounded in inches and converted back, so the ticks land
            // on round inch values.
            if (GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch) distance = PlotBaseHelper.RoundValue(distance / UnitValue.MmPerInch) * UnitValue.MmPerInch;

            var start = Math.Ceiling(_MinY / distance) * distance;
            var stop = Math.Floor(_MaxY / distance) * distance;

            for (var current = start; current.IsLessThanOrEqualTo(stop); current += distance)
            {
                var currentPaper = g3.TransformToPaper(new Point3D(0, current, 0));
                // The tick extends 1.5 mm left of the axis; the right-aligned label ends 1 mm
                // further left and is centred vertically on the tick.
                dc.DrawLine(pen, currentPaper, new Point(currentPaper.X - 1.5, currentPaper.Y));

                var text = FormatUnitOfLengthPlotValue(current);
                var formattedText = AxisTextFont.CreateFormattedText(text);
                formattedText.TextAlignment = TextAlignment.Right;

                dc.DrawText(formattedText, new System.Windows.Point(currentPaper.X - 1.5 - 1, (currentPaper.Y - (formattedText.Height / 2))));
            }

            // The unit, or the resolved Ordinate text, is placed at the top end of the axis.
            var labelPositionPaper = g3.TransformToPaper(new Point3D(0, _MaxY, 0));
            var ordinateText = GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? UnitValue.MmString : UnitValue.InchString;
            if (!string.IsNullOrEmpty(Ordinate))
            {
                ordinateText = ResolveSystemVariable(Ordinate);
            }

            var formattedOrdinateText = AxisTextFont.CreateFormattedText(ordinateText);
            formattedOrdinateText.TextAlignment = TextAlignment.Right;
            dc.DrawText(formattedOrdinateText, new System.Windows.Point(labelPositionPaper.X - 1, labelPositionPaper.Y));
        }

        /// <summary>
        /// Labels the radius axis along y = 0. Positions are divided by the adjusted scaling, so
        /// labels show real radii while ticks sit at the stretched positions. For example, _MaxX 20
        /// with scaling 2 gives labels up to 10, and the tick labelled 5 is drawn at x = 10. The
        /// step follows the same 20 mm rule as LabelYAxis.
        /// </summary>
        private void LabelXAxis(ThreeDGraphics g3, DrawingContext dc, Pen pen)
        {
            var actualMinHeight = _MinX / AdjustedCylinderScaling;
            var actualMaxHeight = _MaxX / AdjustedCylinderScaling;

            var upPoint = g3.TransformVector(new Vector3D(actualMinHeight * AdjustedCylinderScaling, _MinY, 0));
            var dnPoint = g3.TransformVector(new Vector3D(actualMaxHeight * AdjustedCylinderScaling, _MinY, 0));
            var paperLength = (upPoint - dnPoint).Length; // in paper coordinate mm

            var rangeLength = actualMaxHeight - actualMinHeight;
            if (rangeLength.IsLessThanOrEqualTo(0)) return;
            var distance = PlotBaseHelper.RoundValue(rangeLength * 20 / paperLength);
            if (GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch) distance = PlotBaseHelper.RoundValue(distance / UnitValue.MmPerInch) * UnitValue.MmPerInch;

            var start = Math.Ceiling(actualMinHeight / distance) * distance;
            var stop = Math.Floor(actualMaxHeight / distance) * distance;

            for (var current = start; current.IsLessThanOrEqualTo(stop); current += distance)
            {
                var currentPaper = g3.TransformToPaper(new Point3D(current * AdjustedCylinderScaling, 0, 0));
                dc.DrawLine(pen, currentPaper, new Point(currentPaper.X, currentPaper.Y + 1.5));

                var text = FormatUnitOfLengthPlotValue(current);
                var formattedText = AxisTextFont.CreateFormattedText(text);
                formattedText.TextAlignment = TextAlignment.Center;

                dc.DrawText(formattedText, new System.Windows.Point(currentPaper.X, currentPaper.Y + 1.5 + 1));
            }

            // The axis title is shifted left and up by its own size, so its lower right corner
            // meets the right end of the axis.
            var labelPositionPaper = g3.TransformToPaper(new Point3D(_MaxX, 0, 0));

            var abscissaText = GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? UnitValue.MmString : UnitValue.InchString;
            if (!string.IsNullOrEmpty(Abscissa))
            {
                abscissaText = ResolveSystemVariable(Abscissa);
            }

            var formattedAbscissaText = AxisTextFont.CreateFormattedText(abscissaText);
            dc.DrawText(formattedAbscissaText, new System.Windows.Point(labelPositionPaper.X - formattedAbscissaText.Width, labelPositionPaper.Y - formattedAbscissaText.Height));
        }

        /// <summary>
        /// Draws the nominal surface as the two vertical edge lines; the points passed in are not
        /// used. The pen is transparent by default (see InitializePenMagazine).
        /// </summary>
        protected override void DrawNominalValue(ThreeDGraphics g3, DrawingContext dc, DirPoint<CylinderPoint, CylinderGeometry>[] plotPoints)
        {
            var pen = PenMagazine.GetPen(NominalValuePen);
            dc.DrawLine(pen, g3.TransformToPaper(new Point3D(_MinX, _MinY, 0)), g3.TransformToPaper(new Point3D(_MinX, _MaxY, 0)));
            dc.DrawLine(pen, g3.TransformToPaper(new Point3D(_MaxX, _MinY, 0)), g3.TransformToPaper(new Point3D(_MaxX, _MaxY, 0)));
        }

        /// <summary>
        /// When both groups have segments, draws an upper and a lower tolerance polyline per
        /// segment, through each point moved outward by that point's tolerance limits. Otherwise it
        /// falls back to lines at the two edges for each data item that has a tolerance.
        /// </summary>
        protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc, DirPoint<CylinderPoint, CylinderGeometry>[] plotPoints)
        {
            if (Data?.Data == null)
            {
                return;
            }

            var least = new List<Segment<CylinderPoint, CylinderGeometry>>();
            var greatest = new List<Segment<CylinderPoint, CylinderGeometry>>();
            // Recomputing the groups here also refreshes the color scheme sections.
            AssignSegments(least, greatest);

            var pen = PenMagazine.GetPen(TolerancesPen);

            // Special tolerances for surface form plots
            if (!least.IsEmpty() && !greatest.IsEmpty())
            {
                var upperPoints = new List<System.Windows.Point>();
                var lowerPoints = new List<System.Windows.Point>();
                var xArray = new[] { _MaxX, _MinX };
                var segmentsArray = new[] { greatest, least };
                for (var k = 0; k < xArray.Length; k++)
                {
                    foreach (var segment in segmentsArray[k].Where(s => IsSegmentVisible(s) && s.SegmentType == SegmentTypes.CylinderLine))
                    {
                        var height = segment.Formplot.Actual.Height;
                        // Filters with the Filter property, not with a status passed in as
                        // CreatePlotPoints does.
                        foreach (var point in segment.Points.Where(value => value.CheckFilter(Filter)))
                        {
                            var position = new Point3D(xArray[k], point.Height * height, 0);
                            var normalDir = new Vector3D(xArray[k], 0, 0);
                            // Normalizing the outward direction makes the offset equal the
                            // tolerance limit before error scaling; a missing limit gives no
                            // offset.
                            normalDir.Normalize();

                            var tol = point.GetTolerance();
                            var upper = new DirPoint<CylinderPoint, CylinderGeometry>(position, normalDir * (tol?.Upper ?? 0));
                            var lower = new DirPoint<CylinderPoint, CylinderGeometry>(position, normalDir * (tol?.Lower ?? 0));
                            upperPoints.Add(g3.TransformToPaper(upper.PerformErrorScaling(Scaling)));
                            lowerPoints.Add(g3.TransformToPaper(lower.PerformErrorScaling(Scaling)));
                        }

                        // Clearing after each segment gives every segment its own polylines
                        // instead of joining neighbours.
                        if (!upperPoints.IsEmpty())
                        {
                            dc.DrawGeometry(null, pen, WpfTools.CreatePolygonGeometry(false, true, upperPoints));
                            upperPoints.Clear();
                        }

                        if (!lowerPoints.IsEmpty())
                        {
                            dc.DrawGeometry(null, pen, WpfTools.CreatePolygonGeometry(false, true, lowerPoints));
                            lowerPoints.Clear();
                        }
                    }
                }

                return;
            }

            // Draw tolerances
            foreach (var tolerance in Data.Data.Select(data => data.Formplot.Data.Tolerance).Where(tolerance => tolerance != null))
            {
                dc.DrawLine(pen,
                    g3.TransformToPaper(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(_MinX, _MinY, 0), new Vector3D(0, 1, 0) * (tolerance.Upper ?? 0)).PerformErrorScaling(Scaling)),
                    g3.TransformToPaper(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(_MinX, _MaxY, 0), new Vector3D(0, 1, 0) * (tolerance.Lower ?? 0)).PerformErrorScaling(Scaling)));
                dc.DrawLine(pen,
                    g3.TransformToPaper(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(_MaxX, _MinY, 0), new Vector3D(0, 1, 0) * (tolerance.Upper ?? 0)).PerformErrorScaling(Scaling)),
                    g3.TransformToPaper(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(_MaxX, _MaxY, 0), new Vector3D(0, 1, 0) * (tolerance.Lower ?? 0)).PerformErrorScaling(Scaling)));
            }
        }

        /// <summary>
        /// Caps the requested scaling so the widened cylinder still fits the render area's aspect
        /// ratio, then clamps it to the allowed range. Example: a 200 × 100 mm render (ratio 2)
        /// with diameter 20 and height 50 (ratio 0.4) gives a cap of 5; a request of 1 stays 1 and
        /// a request of 10 becomes 5. A zero height with positive diameter makes the cap 0, so the
        /// result is MinCylinderScaling.
        /// </summary>
        private double AdjustCylinderScaling(double cylinderScaling)
        {
            // Without data no fitting to the render size is done.
            if (Data == null)
            {
                return cylinderScaling;
            }

            var renderSize = Transform.Size.AsMm;
            var renderAspectRatio = renderSize.Width / renderSize.Height;

            var plotAspectRatio = _CylDiameter / _CylHeight;

            var result = renderAspectRatio / plotAspectRatio;

            var adjusted = Math.Min(cylinderScaling, result);

            adjusted = Math.Min(MaxCylinderScaling, adjusted);
            adjusted = Math.Max(MinCylinderScaling, adjusted);

            return adjusted;
        }

        /// <summary>
        /// Splits the visible, non-empty cylinder-line segments by the angle of their first point.
        /// A segment below angle1 or at or above angle2 goes to right; everything in between goes
        /// to left. Callers pass greatest as right and least as left. For segments at 0 and π,
        /// GetAngles yields π/2 and 3π/2, putting the one at 0 on the right edge and the one at π
        /// on the left.
        /// </summary>
        private void AssignSegments(ICollection<Segment<CylinderPoint, CylinderGeometry>> left, ICollection<Segment<CylinderPoint, CylinderGeometry>> right)
        {
            foreach (var data in Data.Data)
            {
                var angles = GetAngles(data, out var angle1, out var angle2);

                foreach (var segment in data.Formplot.Data.Segments.Where(segment => IsSegmentVisible(segment) && segment.SegmentType == SegmentTypes.CylinderLine))
                {
                    if (!segment.Points.IsEmpty())
                    {
                        var angle = Angle.AdjustAngleRadiant(segment.Points[0].Angle);
                        if (angle.IsLessThan(angle1) || angle.IsGreaterThanOrEqualTo(angle2))
                        {
                            right.Add(segment);
                        }
                        else
                        {
                            left.Add(segment);
                        }
                    }
                }

                // The maps are cleared for each data item, so after the loop they hold only the
                // sections of the last item in Data.Data.
                _SegmentSections.Clear();
                _SegmentSectionNames.Clear();
                var index = 0;

                // Pairs segments in angle order. The first remaining segment opens a section and
                // takes the first other segment within ±0.5° of its opposite angle. For example,
                // lines at 0°, 90°, 180° and 270° give section 0 to 0° and 180°, and section 1 to
                // 90° and 270°.
                while (!angles.IsEmpty())
                {
                    var segment = angles[0];
                    angles.Remove(segment);

                    // segment can not be empty. The first point is guaranteed to be not null.
                    if (!segment.Points.IsEmpty())
                    {
                        _SegmentSections[segment] = index;
                        var segmentAngle = Angle.AdjustAngleRadiant(segment.Points[0].Angle);
                        var segmentAngleDeg = Angle.Rad2Deg(segmentAngle);
                        _SegmentSectionNames[index] = ResourceHelper.Format<SurfaceLineplotElement>("ColorSchemeSectionName", FormatPlotValueWithUnitConverter(segmentAngleDeg, TypeOfMeasureUnit.AngleAsDecimalDegree, true));

                        // Half-width of the search window around the opposite angle: 0.5° in
                        // radians.
                        var oneDegreeRad = Angle.Deg2Rad(0.5);
                        Interval upperInterval;
                        Interval lowerInterval;

                        var upperIntervalStart = Angle.AdjustAngleRadiant(segmentAngle + Math.PI) - oneDegreeRad;
                        var upperIntervalEnd = Angle.AdjustAngleRadiant(segmentAngle + Math.PI) + oneDegreeRad;
                        // Different signs mean the window straddles zero, so it is split into a
                        // part ending at 2π and a part starting at 0. Otherwise both intervals are
                        // the same window.
                        if (Math.Sign(upperIntervalStart) != Math.Sign(upperIntervalEnd))
                        {
                            upperInterval = new Interval(Angle.AdjustAngleRadiant(upperIntervalStart), 2 * Math.PI);
                            lowerInterval = new Interval(0, Angle.AdjustAngleRadiant(upperIntervalEnd));
                        }
                        else
                        {
                            upperInterval = new Interval(Angle.AdjustAngleRadiant(upperIntervalStart), Angle.AdjustAngleRadiant(upperIntervalEnd));
                            lowerInterval = upperInterval;
                        }

                        Segment<CylinderPoint, CylinderGeometry>? matchSegment = null;
                        var found = false;

                        foreach (var possibleMatch in angles)
                        {
                            if (!possibleMatch.Points.IsEmpty())
                            {
                                var possibleMatchAngle = Angle.AdjustAngleRadiant(possibleMatch.Points[0].Angle);
                                if (upperInterval.Contains(possibleMatchAngle) || lowerInterval.Contains(possibleMatchAngle))
                                {
                                    matchSegment = possibleMatch;
                                    var matchDeg = Angle.Rad2Deg(possibleMatchAngle);

                                    // adjust legend text
                                    if (matchDeg.IsLessThan(segmentAngleDeg))
                                    {
                                        _SegmentSectionNames[index] = ResourceHelper.Format<SurfaceLineplotElement>("ColorSchemeSectionName", FormatPlotValueWithUnitConverter(matchDeg, TypeOfMeasureUnit.AngleAsDecimalDegree, true));
                                    }

                                    found = true;
                                }

                                if (found)
                                {
                                    break;
                                }
                            }
                        }

                        // A matched partner is removed so it cannot open a section of its own; an
                        // unmatched segment keeps a section alone.
                        if (matchSegment != null)
                        {
                            angles.Remove(matchSegment);
                            _SegmentSections[matchSegment] = index;
                        }
                    }

                    // The index advances once per section, so section numbers are consecutive.
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns the item's visible, non-empty cylinder-line segments sorted by first-point
        /// angle, plus the two dividing angles used by AssignSegments. With one segment the split
        /// lies a quarter turn after it. With two or more it lies halfway between the first two
        /// angles, with the second divider half a turn further. The pair is swapped so that angle1
        /// ≤ angle2; for example, lines at 0 and π/2 give π/4 and 5π/4.
        /// </summary>
        private List<Segment<CylinderPoint, CylinderGeometry>> GetAngles(GenericFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry> data, out double angle1, out double angle2)
        {
            var result = GetLineSegments(data).OrderBy(s => s.Points[0].Angle).ToList();

            angle1 = Math.PI / 2;
            angle2 = 3 * Math.PI / 2;

            if (result.IsSingle())
            {
                angle1 = result[0].Points[0].Angle + Math.PI / 2;
                angle2 = Angle.AdjustAngleRadiant(angle1 + Math.PI);
            }
            else if (result.HasAtLeast(2))
            {
                angle1 = Angle.AdjustAngleRadiant(0.5 * (result[0].Points[0].Angle + result[1].Points[0].Angle));
                angle2 = Angle.AdjustAngleRadiant(angle1 + Math.PI);
            }

            if (angle2.IsLessThan(angle1))
            {
                var backup = angle1;
                angle1 = angle2;
                angle2 = backup;
            }

            return result;
        }

        /// <summary>
        /// Writes the two element-specific settings after the base settings; the element names
        /// match the cases in Deserialize.
        /// </summary>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteDoubleElement("CylinderScaling", CylinderScaling);
            node.WriteBooleanElement("ShowExtremeLines", ShowExtremeLines);
        }

        /// <summary>
        /// Called per node: the base gets the first chance, then the two element-specific names are
        /// read, and unknown nodes return false.
        /// </summary>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "CylinderScaling":
                    _CylinderScaling = node.ReadDoubleElement();
                    return true;

                case "ShowExtremeLines":
                    _ShowExtremeLines = node.ReadBooleanElement();
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds a collapsible group combining ShowExtremeLines with the extreme line pen and hides
        /// it when colors are drawn on the nominal line. It also removes or hides settings this
        /// flat view does not use.
        /// </summary>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            var extremeLinesGroup = new PropertyDescriptor("ExtremeLines_Group")
            {
                Name = ResourceHelper.Get<SurfaceLineplotElement>("Prop.ExtremeLines_Group"),
                Description = ResourceHelper.Get<SurfaceLineplotElement>("ShowExtremeLines"),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowExtremeLines), nameof(PenMagazine) + "." + nameof(ExtremeLinePen))
                {
                    Position = 41,
                    GroupProperty = nameof(ShowExtremeLines),
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };

            propertyDescriptors.Add(extremeLinesGroup);

            // Hidden under the same condition that stops DrawPlot from drawing extreme lines.
            if (SupportsColoredVisualization && ColoredVisualizationStyle == ColoredVisualizationStyle.OnNominalLine)
            {
                extremeLinesGroup.IsVisible = false;
            }

            // Removes settings this view fixes: Rotation is always zero, ShowCoordinateSystem is
            // set false in the constructor, and segment connection is unsupported. The base grid
            // group is only hidden.
            propertyDescriptors.Remove(nameof(Rotation));
            propertyDescriptors[BaseGridGroup].IsVisible = false;
            propertyDescriptors.Remove(nameof(ShowCoordinateSystem));
            propertyDescriptors.Remove(nameof(ConnectSegments));
        }

        #endregion FormplotBase
    }
}
