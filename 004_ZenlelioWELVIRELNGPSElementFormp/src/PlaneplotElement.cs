/*
 * Draws a measured plane as a rotated 3D plot: each point sits at its two scaled coordinates on a
 * flat grid and is lifted along Z by its deviation. The projection rectangle comes lazily from the
 * points' bounding box and stays cached until OnChanged clears it; the base grid, scaling, auto
 * scale and background fill all read it. CreatePlotPoints builds one point sequence with inserted
 * zero-crossing points and Empty separators, and DrawInternal splits it by deviation sign so
 * points below the plane are drawn before the grid and points above it after.
 * CalculateExtremePoints and CalculateEdgePoints store extremes and corner coordinates in fields
 * that InitializeDataTable turns into table rows, and Serialize and Deserialize persist the added
 * appearance settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Geometry = System.Windows.Media.Geometry;
using Metadata = Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Point = System.Windows.Point;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Represents a plot element to draw plane-plot diagrams.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(PlaneplotElement))]
    [I18NTooltip("Tooltip", typeof(PlaneplotElement))]
    [I18NDescription("Description", typeof(PlaneplotElement))]
    [RuntimeModifier(typeof(RotatablePlotViewModel))]
    [TooltipHandler(typeof(PlanePlotElementTooltipProvider))]
    public sealed class PlaneplotElement : GenericFormplotBase<FlatnessPlot, PlanePoint, PlaneGeometry>
    {
        #region Fields

        /// <summary>
        /// Key of the extra pen. InitializePenMagazine registers it, DrawBaseLine looks it up, and
        /// AdjustProperties groups it with BaseLineVisible in the property grid.
        /// </summary>
        private const string BaseLinePen = "BaseLinePen";

        /// <summary>
        /// Fallback used when there is no segment data or the points' bounding box has zero width
        /// or height; as a Rect it spans X 0 to 2 and Y 1 to 3.
        /// </summary>
        private static readonly Rect DefaultProjectionRect = new Rect(0, 1, 2, 2);

        /// <summary>
        /// Initial view rotation in radians, applied in the constructor. CalculateAutoScale also
        /// passes it instead of the current Rotation, so the auto scale does not follow the user's
        /// rotation.
        /// </summary>
        private static readonly Vector3D DefaultRotation = new Vector3D(-70 * GlobalConstants.DegToRad, 0, 30 * GlobalConstants.DegToRad);

        /// <summary>
        /// When true, CreatePlotPoints negates every point's Z direction and DrawCoordinateSystem
        /// flips the Z axis to match.
        /// </summary>
        private bool _MirrorDeltas;

        /// <summary>
        /// Corner coordinates 1 to 4 in the actual coordinate system. CalculateEdgePoints fills
        /// them during DrawInternal, and the data table shows them in rows 1 to 4.
        /// </summary>
        private Vector3D _Edge1;
        private Vector3D _Edge2;
        private Vector3D _Edge3;
        private Vector3D _Edge4;
        /// <summary>
        /// Positions of the minimum and maximum deviation points, lifted along Z by their deviation
        /// after the coordinate transform. CalculateExtremePoints sets them and resets them to zero
        /// first.
        /// </summary>
        private Vector3D _Min;
        private Vector3D _Max;
        /// <summary>
        /// Deviation values of the extreme points. They are reset to zero each time
        /// CalculateExtremePoints runs and are shown in the Max and Min row labels.
        /// </summary>
        private double _MinDelta;
        private double _MaxDelta;
        private bool _CornerNumberVisible;
        /// <summary>
        /// Default corner label font. Deserialize replaces the whole object when a stored style is
        /// present.
        /// </summary>
        private FontStyle _CornerNumberFontStyleStyle = new FontStyle(Brushes.Black, new Typeface("Arial"), 8);

        /// <summary>
        /// Cache behind ProjectionRect; Rect.Empty means it is not computed yet. OnChanged resets
        /// it, so any property change forces a recomputation on the next read.
        /// </summary>
        private Rect _ProjectionRect = Rect.Empty;
        private bool _BaseLineVisible = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaneplotElement"/> class.
        /// </summary>
        public PlaneplotElement(Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService.IDataBindingService dataBindingService)
            : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // A 12 by 12 grid makes CreateBaseGrid produce 13 lines in each direction.
            this.SupportsDistortion = true;
            this.GridDimensionX = 12;
            this.GridDimensionY = 12;
            this.Rotation = DefaultRotation;
            // Resets the projection rectangle cache and notifies the base once all constructor
            // settings are in place.
            this.OnChanged(string.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to mirror the height data.
        /// </summary>
        [I18NName("Prop.MirrorDeltas", typeof(PlaneplotElement))]
        [I18NDescription(nameof(MirrorDeltas), typeof(PlaneplotElement))]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [DefaultValue(false)]
        [EditorProperty]
        [Metadata.PropertyMetadata(Default = false)]
        public bool MirrorDeltas
        {
            get { return this._MirrorDeltas; }
            set { this.Set(ref this._MirrorDeltas, value); }
        }

        /// <inheritdoc/>
        public override bool HasDataTable { get { return true; } }

        /// <summary>
        /// Returning false turns off the base class's axis text support, and Browsable(false) keeps
        /// this property out of property listings.
        /// </summary>
        [Browsable(false)]
        protected override bool SupportsAxisText
        {
            get { return false; }
        }

        /// <summary>
        /// Определяет видимость базовой линии.
        /// </summary>
        [I18NName("Prop.BaseLineVisible", typeof(PlaneplotElement))]
        [I18NDescription(nameof(BaseLineVisible), typeof(PlaneplotElement))]
        [I18NCategory(WellKnownCategories.General, typeof(WellKnownCategories))]
        [DefaultValue(true)]
        [EditorProperty]
        [Metadata.PropertyMetadata(Default = true)]
        public bool BaseLineVisible
        {
            get { return this._BaseLineVisible; }
            set { this.Set(ref this._BaseLineVisible, value); }
        }

        /// <summary>
        /// Определяет видимость числовых значений углов.
        /// </summary>
        [I18NName("Prop.CornerNumberVisible", typeof(PlaneplotElement))]
        [I18NDescription(nameof(CornerNumberVisible), typeof(PlaneplotElement))]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [DefaultValue(false)]
        [EditorProperty]
        [Metadata.PropertyMetadata(Default = false)]
        public bool CornerNumberVisible
        {
            get { return this._CornerNumberVisible; }
            set { this.Set(ref this._CornerNumberVisible, value); }
        }

        #region CornerNumberFontStyle (Appearance)

        /// <summary>
        /// Настройки шрифта числовых значений углов.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.CornerNumberFontStyle", typeof(PlaneplotElement))]
        [I18NDescription(nameof(CornerNumberFontStyle), typeof(PlaneplotElement))]
        [I18NCategory(WellKnownCategories.Appearance, typeof(WellKnownCategories))]
        [EditorProperty]
        public FontStyle CornerNumberFontStyle
        {
            get { return this._CornerNumberFontStyleStyle; }
            set { this.Set(ref this._CornerNumberFontStyleStyle, value); }
        }

        #endregion

        /// <inheritdoc/>
        protected override bool SupportsColoredVisualization { get { return true; } }

        /// <inheritdoc/>
        protected override bool SupportsColoredVisualizationStyleOnPeak { get { return true; } }

        /// <inheritdoc/>
        protected override bool SupportsExtendedColoredVisualizationStyle { get { return true; } }

        /// <inheritdoc />
         protected override Rect ProjectionRect
        {
            get
            {
                // While the cache holds a computed rect, every reader gets the same value without
                // rescanning the points.
                if (this._ProjectionRect != Rect.Empty)
                {
                    return this._ProjectionRect;
                }

                // The default is stored before any early return, so every path leaves a usable
                // cached value.
                this._ProjectionRect = DefaultProjectionRect;

                // With no segments the default stays cached until the next OnChanged.
                if (this.Data?.CurrentData?.Formplot?.Data?.Segments == null)
                {
                    return this._ProjectionRect;
                }

                // Coordinates are scaled by the plane lengths. For example, Coordinate1 from 0 to
                // 1 with Length1 = 50 gives X from 0 to 50.
                var (minX, minY, maxX, maxY) = this.CalculateBoundingRect();
                var width = maxX - minX;
                var height = maxY - minY;

                // Width and height are null when no non-null point exists and zero when all points
                // share an X or Y value; in both cases the default rectangle is kept.
                if (width.HasValue && height.HasValue && Math.Abs(width.Value) > 0 && Math.Abs(height.Value) > 0)
                {
                    // Left and Top sit at the minimum. For example, a minimum of (0, 0) and a
                    // maximum of (50, 30) give Rect(0, 0, 50, 30).
                    var rect = new Rect(minX.Value, minY.Value, width.Value, height.Value);

                    if (!double.IsNaN(this._ProjectionRect.Width) && !double.IsNaN(this._ProjectionRect.Height) &&
                        !double.IsInfinity(this._ProjectionRect.Width) && !double.IsInfinity(this._ProjectionRect.Height))
                    {
                        this._ProjectionRect = rect;
                    }
                }

                return this._ProjectionRect;
            }
        }

        /// <summary>
        /// Returns four nulls when no non-null point exists. Positions are scaled exactly as
        /// CreatePlotPoints and GetPosition scale them, so the rectangle matches the plotted
        /// positions.
        /// </summary>
        private (double?, double?, double?, double?) CalculateBoundingRect()
        {
            double? minX = null, maxX = null, minY = null, maxY = null;
            var xScale = this.Data.CurrentData.Formplot.Data.Actual.Length1;
            var yScale = this.Data.CurrentData.Formplot.Data.Actual.Length2;

            // FilterNull skips null segments and null points. No visibility check or filter status
            // is applied here, so hidden segments still widen the rectangle.
            foreach (var point in this.Data.CurrentData.Formplot.Data.Segments.FilterNull().SelectMany(segment => segment.Points.FilterNull()))
            {
                minX = minX.HasValue ? Math.Min(minX.Value, point.Coordinate1 * xScale) : (point.Coordinate1 * xScale);
                minY = minY.HasValue ? Math.Min(minY.Value, point.Coordinate2 * yScale) : (point.Coordinate2 * yScale);
                maxX = maxX.HasValue ? Math.Max(maxX.Value, point.Coordinate1 * xScale) : (point.Coordinate1 * xScale);
                maxY = maxY.HasValue ? Math.Max(maxY.Value, point.Coordinate2 * yScale) : (point.Coordinate2 * yScale);
            }

            return (minX, minY, maxX, maxY);
        }

        /// <inheritdoc />
        protected override void CalculateElementPathAndBounds(UnitSize size, out Geometry path, out Rect bounds)
        {
            // The four projection corners in the order Left-Top, Right-Top, Right-Bottom,
            // Left-Bottom. TransformVectors maps them into the element's size in millimetres to
            // get the outline.
            var points = new Vector[]
            {
                new Vector(this.ProjectionRect.Left - 0.0, this.ProjectionRect.Top - 0.0),
                new Vector(this.ProjectionRect.Right + 0.0, this.ProjectionRect.Top - 0.0),
                new Vector(this.ProjectionRect.Right + 0.0, this.ProjectionRect.Bottom + 0.0),
                new Vector(this.ProjectionRect.Left - 0.0, this.ProjectionRect.Bottom + 0.0),
            };

            path = WpfTools.CreatePolygonGeometry(true, false, this.TransformVectors(points, new Rect(new Point(0, 0), size.AsMm)));
            // The polygon's bounds become the element bounds, so the rotated plane's outline sets
            // the extent.
            bounds = path.Bounds;
        }

        /// <inheritdoc />
        protected override DirLine<PlanePoint, PlaneGeometry>[] CreateBaseGrid()
        {
            // The capacity is an upper bound. The loops add GridDimensionX + 1 plus GridDimensionY
            // + 1 lines, for example 13 + 13 = 26 for the default 12 by 12 grid.
            var directedPoints = new List<DirLine<PlanePoint, PlaneGeometry>>((this.GridDimensionX + this.GridDimensionY) * 2);

            // Cell size per axis; for example, a width of 50 over 12 cells gives about 4.17.
            var deltaX = this.ProjectionRect.Width / this.GridDimensionX;
            var deltaY = this.ProjectionRect.Height / this.GridDimensionY;
            // Lines at constant X from Top to Bottom on Z = 0 with a zero direction, because grid
            // lines carry no deviation. Using <= also adds the closing edge at Right.
            for (int i = 0; i <= this.GridDimensionX; i++)
            {
                directedPoints.Add(new DirLine<PlanePoint, PlaneGeometry>(
                    new DirPoint<PlanePoint, PlaneGeometry>(
                        new Point3D(this.ProjectionRect.Left + (i * deltaX), this.ProjectionRect.Top, 0),
                        default(Vector3D)),
                    new DirPoint<PlanePoint, PlaneGeometry>(
                        new Point3D(this.ProjectionRect.Left + (i * deltaX), this.ProjectionRect.Bottom, 0),
                        default(Vector3D))));
            }

            // Lines at constant Y from Left to Right, built the same way, with <= adding the
            // closing edge at Bottom.
            for (int i = 0; i <= this.GridDimensionY; i++)
            {
                directedPoints.Add(new DirLine<PlanePoint, PlaneGeometry>(
                    new DirPoint<PlanePoint, PlaneGeometry>(
                        new Point3D(this.ProjectionRect.Left, this.ProjectionRect.Top + (i * deltaY), 0),
                        default(Vector3D)),
                    new DirPoint<PlanePoint, PlaneGeometry>(
                        new Point3D(this.ProjectionRect.Right, this.ProjectionRect.Top + (i * deltaY), 0),
                        default(Vector3D))));
            }

            return directedPoints.ToArray();
        }

        /// <inheritdoc />
        protected override Point GetScaling()
        {
            // A degenerate rectangle returns unit scaling, which avoids dividing by a zero height
            // or a zero width ratio.
            if (this.ProjectionRect.Height.IsEqualTo(0, 1e-12)
                || this.ProjectionRect.Width.IsEqualTo(0, 1e-12))
            {
                return new Point(1, 1);
            }

            // Compares the width-to-height ratio of the data with that of the element and returns
            // the larger over the smaller as a uniform factor. Example: a 50 by 30 rect has ratio
            // 1.667 and a 100 by 40 element has ratio 2.5, so scale = 2.5 / 1.667 = 1.5.
            var rectRatio = Math.Abs(this.ProjectionRect.Width / this.ProjectionRect.Height);
            var sizeRatio = Math.Abs(this.Transform.Size.Width / this.Transform.Size.Height);

            if (sizeRatio.IsGreaterThan(rectRatio, 1e-12))
            {
                var scale = sizeRatio / rectRatio;
                return new Point(scale, scale);
            }

            // Here the data rectangle is at least as wide relative to its height as the element,
            // for example 1.667 against 1.0, which gives 1.667 on both axes.
            var scaleX = rectRatio / sizeRatio;
            return new Point(scaleX, scaleX);
        }

        /// <inheritdoc />
        protected internal override double CalculateAutoScale(int status)
        {
            // The base value wins unless it is NaN; only then is the scale derived from the
            // deviations here.
            var autoScale = base.CalculateAutoScale(status);

            if (!double.IsNaN(autoScale))
            {
                return autoScale;
            }

            // Without current data the neutral scale 1 is used.
            if (this.Data?.CurrentData == null)
            {
                return 1;
            }

            // Only visible segments, and only points passing the given status filter, contribute
            // to the deviation range.
            var validPoints = this.Data.CurrentData.Formplot.Data.Segments
                .Where(this.IsSegmentVisible)
                .SelectMany(seg => seg.Points)
                .Where(value => value.CheckFilter(status));

            (double? lowest, double? highest) = this.CalculateRange(validPoints);

            // No qualifying point means no range, so the neutral scale 1 is returned.
            if (!lowest.HasValue || !highest.HasValue)
            {
                return 1;
            }

            // Largest magnitude on either side; for example, lowest -0.02 and highest 0.015 give
            // 0.02.
            var absoluteMaxDelta = Math.Max(Math.Abs(lowest.Value), Math.Abs(highest.Value));
            // Projection factor of a unit AxisY direction from the origin, evaluated at
            // DefaultRotation rather than the current Rotation.
            var projectionScaling = this.CalculateProjectionScaling(
                PlaneplotElement.DefaultRotation,
                new DirPoint<PlanePoint, PlaneGeometry>(default(Point3D), default(Vector3D)),
                new DirPoint<PlanePoint, PlaneGeometry>(default, VectorTools.AxisY));

            // Half of the shorter side; for example, a 50 by 30 rectangle gives 15.
            var radius = Math.Min(Math.Abs(this.ProjectionRect.Width), Math.Abs(this.ProjectionRect.Height)) / 2;

            // Chooses the scale so that the largest deviation times the projection factor reaches
            // 0.9 of the radius. Example: radius 15, factor 1 and delta 0.02 give 675 before
            // RoundValue.
            return PlotBaseHelper.RoundValue((0.9 * radius) / (projectionScaling * absoluteMaxDelta));
        }

        /// <summary>
        /// Returns (null, null) for an empty sequence. The tuple order is lowest first, matching
        /// the caller's deconstruction.
        /// </summary>
        private (double?, double?) CalculateRange(IEnumerable<PlanePoint> points)
        {
            double? highest = null;
            double? lowest = null;

            foreach (var point in points)
            {
                highest = highest.HasValue ? Math.Max(highest.Value, point.Deviation) : point.Deviation;
                lowest = lowest.HasValue ? Math.Min(lowest.Value, point.Deviation) : point.Deviation;
            }

            return (lowest, highest);
        }

        /// <inheritdoc />
        protected override DirPoint<PlanePoint, PlaneGeometry>[] CreatePlotPoints(int filterStatus)
        {
            // Without data an empty array is returned instead of null.
            if (this.Data?.CurrentData == null)
            {
                return new DirPoint<PlanePoint, PlaneGeometry>[0];
            }

            var directedPoints = new List<DirPoint<PlanePoint, PlaneGeometry>>();
            // Deviations point along Z only, so the dot product with AxisZ is just the signed
            // height. Its sign decides whether a zero crossing lies between two points.
            var connectionVector = VectorTools.AxisZ;
            // Height of the previous point. Zero means there is no previous point yet, which
            // suppresses crossing detection.
            var dirValue = 0d;
            var lastGoodPoint = DirPoint<PlanePoint, PlaneGeometry>.Empty;

            var xScale = this.Data.CurrentData.Formplot.Data.Actual.Length1;
            var yScale = this.Data.CurrentData.Formplot.Data.Actual.Length2;

            foreach (var segment in this.Data.CurrentData.Formplot.Data.Segments.Where(this.IsSegmentVisible))
            {
                // With ConnectSegments on, the first point of each segment is checked against the
                // last point of the previous segment. At this point dirValue and lastGoodPoint
                // still hold that previous segment's values.
                if (this.ConnectSegments && !segment.Points.IsEmpty())
                {
                    // Uses Points[0] whether or not it passes the filter. This temporary point
                    // gets no BackSide or FrontSide flag because it is only used for interpolation
                    // and is never added itself.
                    var p = segment.Points[0];

                    DirPoint<PlanePoint, PlaneGeometry> pti = new DirPoint<PlanePoint, PlaneGeometry>(
                        new Point3D(p.Coordinate1 * xScale, p.Coordinate2 * yScale, 0),
                        new Vector3D(0, 0, this.MirrorDeltas ? -p.Deviation : p.Deviation),
                        p,
                        p.Deviation,
                        GetToleranceUsage(p, p.Deviation),
                        this.GetDirPointType(p, p.Deviation));

                    var currentDirValue = Vector3D.DotProduct(connectionVector, new Vector3D(0, 0, this.MirrorDeltas ? -p.Deviation : p.Deviation));
                    // A crossing needs a non-zero previous height and a different sign. Example:
                    // previous +1, current -3.
                    if (!dirValue.IsEqualTo(0, 1e-12) && Math.Sign(currentDirValue) != Math.Sign(dirValue))
                    {
                        // v0 is the previous point's tip and v1 is the unit vector toward the
                        // current tip. Example: tip (0,0,1) to tip (4,0,-3) gives v1 ≈
                        // (0.707,0,-0.707) and dist = -1 / -0.707 ≈ 1.414, which lands at (1,0,0).
                        var v0 = lastGoodPoint.Position + lastGoodPoint.Direction;
                        var v1 = pti.Position + pti.Direction - v0;
                        v1.Normalize();
                        var dist = Vector3D.DotProduct(lastGoodPoint.Position - v0, VectorTools.AxisZ) / Vector3D.DotProduct(v1, VectorTools.AxisZ);

                        // The inserted crossing point lies on Z = 0 with no value and a zero
                        // direction. Later steps see it as sign 0 and leave it out of the base
                        // line.
                        directedPoints.Add(new DirPoint<PlanePoint, PlaneGeometry>(v0 + (v1 * dist), default(Vector3D)));
                    }
                }

                // Resetting here keeps the per-point loop from comparing a segment's first point
                // with the previous segment; that case was handled above.
                dirValue = 0;
                lastGoodPoint = DirPoint<PlanePoint, PlaneGeometry>.Empty;

                // Only points passing filterStatus become plot points, so crossings are detected
                // between consecutive filtered points.
                foreach (var p in segment.Points.Where(point => point.CheckFilter(filterStatus)))
                {
                    var position = new Point3D(p.Coordinate1 * xScale, p.Coordinate2 * yScale, 0);
                    var direction = new Vector3D(0, 0, this.MirrorDeltas ? -p.Deviation : p.Deviation);
                    var currentDirValue = Vector3D.DotProduct(connectionVector, direction);
                    DirPointType type = this.GetDirPointType(p, p.Deviation);
                    // Points whose direction bits equal Negative get BackSide and every other
                    // point gets FrontSide.
                    type |= (type & DirPointType.Directions) == DirPointType.Negative ?
                        DirPointType.BackSide
                        : DirPointType.FrontSide;

                    DirPoint<PlanePoint, PlaneGeometry> pti = new DirPoint<PlanePoint, PlaneGeometry>(position, direction, p, p.Deviation, GetToleranceUsage(p, p.Deviation), type);

                    // Same interpolation as above, but between consecutive points of one segment.
                    // The crossing point is added before the current point so the sequence stays
                    // in order.
                    if (!dirValue.IsEqualTo(0, 1e-12) && Math.Sign(currentDirValue) != Math.Sign(dirValue))
                    {
                        var v0 = lastGoodPoint.Position + lastGoodPoint.Direction;
                        var v1 = pti.Position + pti.Direction - v0;
                        v1.Normalize();
                        var dist = Vector3D.DotProduct(lastGoodPoint.Position - v0, VectorTools.AxisZ) / Vector3D.DotProduct(v1, VectorTools.AxisZ);

                        directedPoints.Add(new DirPoint<PlanePoint, PlaneGeometry>(v0 + (v1 * dist), default(Vector3D)));
                    }

                    directedPoints.Add(pti);
                    // The current point becomes the reference for the next crossing test.
                    lastGoodPoint = pti;
                    dirValue = currentDirValue;
                }

                // An Empty entry marks a break. DrawBaseLine ends its polyline there, and
                // GetConnectionPointsDict ends its pairs there.
                if (!this.ConnectSegments)
                {
                    directedPoints.Add(DirPoint<PlanePoint, PlaneGeometry>.Empty);
                }
            }

            return directedPoints.ToArray();
        }

        /// <inheritdoc />
        protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
        {
            // Uses the cached points rather than rebuilding them on every draw.
            var plotPoints = this.CachedPlotPoints;

            // With no plot points only the base grid is drawn, with its background fill.
            if (!plotPoints.IsNullOrEmpty())
            {
                this.DrawInternal(g3, dc, plotPoints);
            }
            else
            {
                this.DrawBaseGrid(this.CachedBaseGrid, g3, dc);
            }

            // The description text is drawn only when it is visible and not empty.
            if (this.PlotDescription.Visible && !this.PlotDescription.Description.IsEmpty())
            {
                this.DrawPlotDescriptionText(g3, dc);
            }

            if (this.AxisTextVisible)
            {
                this.DrawText(g3, dc);
            }
        }

        private void DrawInternal(ThreeDGraphics g3, DrawingContext dc, DirPoint<PlanePoint, PlaneGeometry>[] plotPoints)
        {
            // Clips plot content to the element size. The clip is popped before the corner
            // numbers, so those labels may extend past the element.
            dc.PushClip(new RectangleGeometry(new Rect(this.Transform.Size.AsMm)));

            this.DrawColoredVisualizationStyles(g3, dc);

            // Splits the points into negative and positive groups for peaks and, separately, for
            // connection line pairs.
            var plotPointsLookup = this.GetPlotPointsLookup(plotPoints);
            var connectionPointsLookup = this.GetConnectionPointsDict(plotPoints);
            // Draw order matters: negative peaks and lines first, then the grid with its
            // background fill over them, then the base line, then positive peaks and lines on top.
            this.DrawPeaksInternal(g3, dc, plotPointsLookup.NegativePoints);
            this.DrawConnectionLineInternal(g3, dc, connectionPointsLookup.NegativePoints);
            this.DrawBaseGrid(this.CachedBaseGrid, g3, dc);
            this.DrawBaseLine(g3, dc, plotPoints);
            this.DrawPeaksInternal(g3, dc, plotPointsLookup.PositivePoints);
            this.DrawConnectionLineInternal(g3, dc, connectionPointsLookup.PositivePoints);

            if (this.NominalLineVisible)
            {
                this.DrawNominalValue(g3, dc, plotPoints);
            }

            this.MarkExtremePoints(g3, dc);
            // Edge points must be computed before InitializeDataTable, which reads the edge
            // fields.
            this.CalculateEdgePoints();
            this.InitializeDataTable();
            dc.Pop();
            this.DrawCornerNumbers(g3, dc);
            this.GeneratePagePositions(g3, plotPoints, true);
        }

        private GroupedPoints GetPlotPointsLookup(IEnumerable<DirPoint<PlanePoint, PlaneGeometry>> plotPoints)
        {
            // Skips Empty separators and inserted crossing points that have no value. A deviation
            // of at least 0, within 1e-12, counts as positive, so exact zeros go to the positive
            // group.
            var pointsLookup = plotPoints
                .Where(pt => pt != DirPoint<PlanePoint, PlaneGeometry>.Empty && this.GetPoint(pt) != null)
                .ToLookup(p => this.GetPoint(p).Deviation.IsGreaterThanOrEqualTo(0, 1e-12));

            // A missing key yields an empty array, because the GroupedPoints constructor rejects
            // null.
            var negativePoints = pointsLookup.Contains(false)
                ? pointsLookup[false].ToArray()
                : new DirPoint<PlanePoint, PlaneGeometry>[0];
            var positivePoints = pointsLookup.Contains(true)
                ? pointsLookup[true].ToArray()
                : new DirPoint<PlanePoint, PlaneGeometry>[0];

            return new GroupedPoints(negativePoints, positivePoints);
        }

        private void DrawConnectionLineInternal(ThreeDGraphics g3, DrawingContext dc, IList<DirPoint<PlanePoint, PlaneGeometry>> plotPoints)
        {
            // Nothing is drawn when connection lines are off or the group is empty.
            if (!this.PeakConnectionLineVisible || plotPoints.IsEmpty())
            {
                return;
            }

            this.DrawConnectionLines(g3, dc, plotPoints);
        }

        private void DrawPeaksInternal(ThreeDGraphics g3, DrawingContext dc, IList<DirPoint<PlanePoint, PlaneGeometry>> plotPoints)
        {
            // Nothing is drawn when peaks are off or the group is empty.
            if (!this.PeaksVisible || plotPoints.IsEmpty())
            {
                return;
            }

            base.DrawPeaks(g3, dc, plotPoints, false);
        }

        private GroupedPoints GetConnectionPointsDict(IReadOnlyList<DirPoint<PlanePoint, PlaneGeometry>> plotPoints)
        {
            // Positive pairs have both signs at or above 0, for example (1,1) or (1,0) toward a
            // crossing point.
            bool DirectingToVisitorCondition(int v0, int v1) => v0 >= 0 && v1 >= 0;

            // Negative pairs have one end exactly at a crossing or zero and the other below 0, for
            // example (0,-1) or (-1,0).
            bool DirectingAwayFromVisitorCondition(int v0, int v1) => v1 == 0 && v0 < 0 || v0 == 0 && v1 < 0;

            var positivePoints = new List<DirPoint<PlanePoint, PlaneGeometry>>(plotPoints.Count);
            var negativePoints = new List<DirPoint<PlanePoint, PlaneGeometry>>(plotPoints.Count);

            // Each point is compared with its predecessor, so fewer than two points yield empty
            // lists.
            for (int i = 1; i < plotPoints.Count; i++)
            {
                var p0 = plotPoints[i - 1];
                var p1 = plotPoints[i];

                if (p0 != DirPoint<PlanePoint, PlaneGeometry>.Empty && p1 != DirPoint<PlanePoint, PlaneGeometry>.Empty)
                {
                    // Inserted crossing points have no value, so GetPoint gives null and the sign
                    // counts as 0.
                    var d0 = Math.Sign(this.GetPoint(p0)?.Deviation ?? 0);
                    var d1 = Math.Sign(this.GetPoint(p1)?.Deviation ?? 0);

                    PlaneplotElement.AddDirPointWithCondition(d0, d1, p0, p1, positivePoints, DirectingToVisitorCondition);
                    PlaneplotElement.AddDirPointWithCondition(d0, d1, p0, p1, negativePoints, DirectingAwayFromVisitorCondition);
                }
                else
                {
                    // A break in the source writes Empty to both lists, so the breaks carry over
                    // into both line sets.
                    positivePoints.Add(DirPoint<PlanePoint, PlaneGeometry>.Empty);
                    negativePoints.Add(DirPoint<PlanePoint, PlaneGeometry>.Empty);
                }
            }

            return new GroupedPoints(negativePoints.ToArray(), positivePoints.ToArray());
        }

        private static void AddDirPointWithCondition(
            int d0,
            int d1,
            DirPoint<PlanePoint, PlaneGeometry> p0,
            DirPoint<PlanePoint, PlaneGeometry> p1,
            ICollection<DirPoint<PlanePoint, PlaneGeometry>> dirPtsDict,
            Func<int, int, bool> condition)
        {
            // A matching pair is added as two entries; a non-matching pair adds one Empty that
            // separates it from neighbouring pairs.
            if (condition.Invoke(d0, d1))
            {
                // A point with Type None, such as an inserted crossing point, borrows the other
                // end's Type. Only the local copy is replaced, and the caller's array keeps the
                // original.
                if (p0.Type == DirPointType.None)
                {
                    p0 = new DirPoint<PlanePoint, PlaneGeometry>(p0.Position, p0.Direction, p0.Value, p0.Deviation, p0.ToleranceUsage, p1.Type);
                }

                if (p1.Type == DirPointType.None)
                {
                    p1 = new DirPoint<PlanePoint, PlaneGeometry>(p1.Position, p1.Direction, p1.Value, p1.Deviation, p1.ToleranceUsage, p0.Type);
                }

                dirPtsDict.Add(p0);
                dirPtsDict.Add(p1);
            }
            else
            {
                dirPtsDict.Add(DirPoint<PlanePoint, PlaneGeometry>.Empty);
            }
        }

        private void DrawCornerNumbers(ThreeDGraphics g3, DrawingContext dc)
        {
            // Corner labels are drawn only when enabled; otherwise no text is created.
            if (!this.CornerNumberVisible)
            {
                return;
            }

            // Only the X of minX and maxX and the Y of minY and maxY are used, forming the box
            // around the filtered points.
            this.GetMinAndMax(out Vector3D minX, out Vector3D minY, out Vector3D maxX, out Vector3D maxY);

            FormattedText ft1 = this.CornerNumberFontStyle.CreateFormattedText("1", System.Windows.Size.Empty, false);
            FormattedText ft2 = this.CornerNumberFontStyle.CreateFormattedText("2", System.Windows.Size.Empty, false);
            FormattedText ft3 = this.CornerNumberFontStyle.CreateFormattedText("3", System.Windows.Size.Empty, false);
            FormattedText ft4 = this.CornerNumberFontStyle.CreateFormattedText("4", System.Windows.Size.Empty, false);

            // The corners follow the order of CalculateEdgePoints, so label n matches table row
            // Edges n.
            var centerPoint = g3.TransformToPaper(new Point3D((minX.X + maxX.X) / 2, (minY.Y + maxY.Y) / 2, 0));
            var lb = g3.TransformToPaper(new Point3D(minX.X, minY.Y, 0));
            var lt = g3.TransformToPaper(new Point3D(maxX.X, minY.Y, 0));
            var rt = g3.TransformToPaper(new Point3D(maxX.X, maxY.Y, 0));
            var rb = g3.TransformToPaper(new Point3D(minX.X, maxY.Y, 0));

            // The unit vector from the corner toward the centre is subtracted, scaled by the
            // label's diagonal, to push the label outward. Example: a 6 by 8 label has diagonal
            // 10, so it sits 10 units beyond the corner.
            var v1 = centerPoint - lb;
            v1.Normalize();
            var dx1 = Math.Sqrt((ft1.Width * ft1.Width) + (ft1.Height * ft1.Height));

            var v2 = centerPoint - lt;
            v2.Normalize();
            var dx2 = Math.Sqrt((ft2.Width * ft2.Width) + (ft2.Height * ft2.Height));

            var v3 = centerPoint - rt;
            v3.Normalize();
            var dx3 = Math.Sqrt((ft3.Width * ft3.Width) + (ft3.Height * ft3.Height));

            var v4 = centerPoint - rb;
            v4.Normalize();
            var dx4 = Math.Sqrt((ft4.Width * ft4.Width) + (ft4.Height * ft4.Height));

            System.Windows.Point pos1 = lb - (v1 * dx1);
            System.Windows.Point pos2 = lt - (v2 * dx2);
            System.Windows.Point pos3 = rt - (v3 * dx3);
            System.Windows.Point pos4 = rb - (v4 * dx4);

            // The helper's MiddleCenter offset is added to each position, because DrawText places
            // text by its top-left origin.
            Vector align1 = (Vector)Zenlelio.WELVIREL.Plot.DrawingHelper.AlignText(ft1, System.Drawing.ContentAlignment.MiddleCenter, new System.Windows.Size(ft1.Width, ft1.Height), false);
            Vector align2 = (Vector)Zenlelio.WELVIREL.Plot.DrawingHelper.AlignText(ft2, System.Drawing.ContentAlignment.MiddleCenter, new System.Windows.Size(ft2.Width, ft2.Height), false);
            Vector align3 = (Vector)Zenlelio.WELVIREL.Plot.DrawingHelper.AlignText(ft3, System.Drawing.ContentAlignment.MiddleCenter, new System.Windows.Size(ft3.Width, ft3.Height), false);
            Vector align4 = (Vector)Zenlelio.WELVIREL.Plot.DrawingHelper.AlignText(ft4, System.Drawing.ContentAlignment.MiddleCenter, new System.Windows.Size(ft4.Width, ft4.Height), false);

            dc.DrawText(ft1, pos1 + align1);
            dc.DrawText(ft2, pos2 + align2);
            dc.DrawText(ft3, pos3 + align3);
            dc.DrawText(ft4, pos4 + align4);
        }

        /// <inheritdoc />
        protected override void DrawBaseLine(ThreeDGraphics g3, DrawingContext dc, DirPoint<PlanePoint, PlaneGeometry>[] plotPoints)
        {
            if (!this.BaseLineVisible)
            {
                return;
            }

            // The pen is looked up after the visibility check; a transparent brush also skips
            // drawing.
            var pen = this.PenMagazine.GetPen(BaseLinePen);

            // A single point cannot form a line, so at least two plot points are required.
            if (!plotPoints.IsMultiple() || pen.Brush.IsTransparentBrush())
            {
                return;
            }

            var basePoints = new List<Point>(plotPoints.Length);
            foreach (var p in plotPoints)
            {
                if (p != DirPoint<PlanePoint, PlaneGeometry>.Empty)
                {
                    // Uses the point's position on the plane, Z = 0, and not its lifted tip, so
                    // the line traces the measured path on the grid.
                    var position = g3.TransformToPaper(p.Position);
                    var direction = p.Direction;

                    // Points with a zero direction are skipped, such as inserted crossing points
                    // and points with exactly zero deviation.
                    if (!direction.Length.IsEqualTo(0, 1e-12))
                    {
                        basePoints.Add(position);
                    }
                }
                else
                {
                    // At each Empty the collected run is drawn and the buffer cleared, so separate
                    // segments are never joined.
                    WpfTools.DrawPolygonAsConnectedLines(dc, pen, basePoints);
                    basePoints.Clear();
                }
            }

            // Draws the last run, which has no closing Empty when ConnectSegments is on.
            if (basePoints.IsMultiple())
            {
                WpfTools.DrawPolygonAsConnectedLines(dc, pen, basePoints);
            }
        }

        /// <inheritdoc />
        protected override void DrawBaseGrid(DirLine<PlanePoint, PlaneGeometry>[] grid, ThreeDGraphics g3, DrawingContext dc)
        {
            // Fills the projection rectangle with the background brush in paper coordinates before
            // the grid lines. Inside DrawInternal this fill lies over the negative-side peaks
            // already drawn.
            dc.DrawGeometry(this.BackgroundBrush.CreateBrush(), null, WpfTools.CreatePolygonGeometry(true, false, new[]
            {
                g3.TransformToPaper(new Point3D(this.ProjectionRect.Left, this.ProjectionRect.Top, 0)),
                g3.TransformToPaper(new Point3D(this.ProjectionRect.Right, this.ProjectionRect.Top, 0)),
                g3.TransformToPaper(new Point3D(this.ProjectionRect.Right, this.ProjectionRect.Bottom, 0)),
                g3.TransformToPaper(new Point3D(this.ProjectionRect.Left, this.ProjectionRect.Bottom, 0)),
            }));
            base.DrawBaseGrid(grid, g3, dc);
        }

        /// <inheritdoc />
        protected override void DrawCoordinateSystem(ThreeDGraphics g3, DrawingContext dc)
        {
            // Saves the current matrix so that it can be restored after the optional mirroring.
            var matrix = g3.CurrentMatrix;

            if (this.MirrorDeltas)
            {
                // A diagonal of (1, 1, -1, 1) flips Z only, so the axes match the negated
                // deviations of MirrorDeltas.
                g3.MultiplyMatrix(new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1));
            }

            try
            {
                base.DrawCoordinateSystem(g3, dc);
            }
            finally
            {
                // The finally block restores the matrix even if drawing throws, so later drawing
                // never inherits the mirror.
                g3.SetMatrix(matrix);
            }
        }

        /// <inheritdoc />
        protected override void CalculateProjectionScaling()
        {
            var oneDeltaLine = this.GetOneDeltaLine();
            // Fixed view for measuring one delta line. When height over width is above 5, it
            // rotates -90 degrees about the second axis, otherwise about the first; for example, a
            // 10 by 60 rect has ratio 6 and uses the second.
            var plane = (this.ProjectionRect.Height / this.ProjectionRect.Width).IsGreaterThan(5, 1e-12) ? new Vector3D(0, -90 * GlobalConstants.DegToRad, 0) : new Vector3D(-90 * GlobalConstants.DegToRad, 0, 0);

            this.BaseProjectionScaling = this.CalculateProjectionScaling(
                plane,
                oneDeltaLine.Start,
                oneDeltaLine.End);
        }

        private static Point3D GetPosition(PlanePoint point)
        {
            // Scales like CreatePlotPoints, but takes the lengths from the point's own segment
            // formplot instead of the current data.
            return new Point3D(
                point.Coordinate1 * point.Segment.Formplot.Actual.Length1,
                point.Coordinate2 * point.Segment.Formplot.Actual.Length2, 0);
        }

        /// <inheritdoc />
        protected override DirPoint<PlanePoint, PlaneGeometry>[] CalculateExtremePoints()
        {
            // Reset first, so values from a previous run are not shown when the base finds no
            // extremes.
            this._MinDelta = this._MaxDelta = 0;
            this._Max = this._Min = default;
            var points = base.CalculateExtremePoints();

            // Expects exactly a pair, with index 0 treated as the minimum and index 1 as the
            // maximum. Any other result leaves the fields at zero.
            if (points == null || points.Length != 2)
            {
                return points;
            }

            var min = this.GetPoint(points[0]);

            if (min != null)
            {
                // The plane position is moved into the actual coordinate system first, and the
                // deviation is then added along that system's Z. Example: a transformed (10,5,0)
                // with deviation 0.02 gives (10,5,0.02).
                this._Min = (Vector3D)(this.TransformPointToActualSystemPoint(PlaneplotElement.GetPosition(min)) + new Vector3D(0, 0, min.Deviation));
                this._MinDelta = min.Deviation;
            }

            var max = this.GetPoint(points[1]);

            // If the maximum has no value, the minimum may already be set while the maximum stays
            // zero.
            if (max == null)
            {
                return points;
            }

            this._Max = (Vector3D)(this.TransformPointToActualSystemPoint(PlaneplotElement.GetPosition(max)) + new Vector3D(0, 0, max.Deviation));
            this._MaxDelta = max.Deviation;

            return points;
        }

        private void CalculateEdgePoints()
        {
            // Cleared first so each draw starts from defaults.
            this._Edge1 = this._Edge2 = this._Edge3 = this._Edge4 = default;

            this.GetMinAndMax(out Vector3D minX, out Vector3D minY, out Vector3D maxX, out Vector3D maxY);

            // Corners use the extreme X and Y of the filtered points with Z = 0, so they mark the
            // box around the data rather than measured points.
            this._Edge1 = (Vector3D)this.TransformPointToActualSystemPoint(new Point3D(minX.X, minY.Y, 0));
            this._Edge2 = (Vector3D)this.TransformPointToActualSystemPoint(new Point3D(maxX.X, minY.Y, 0));
            this._Edge3 = (Vector3D)this.TransformPointToActualSystemPoint(new Point3D(maxX.X, maxY.Y, 0));
            this._Edge4 = (Vector3D)this.TransformPointToActualSystemPoint(new Point3D(minX.X, maxY.Y, 0));
        }

        /// <summary>
        /// Each out value holds the whole point, with its deviation in Z, that has the extreme
        /// coordinate. Callers only read the axis named by each output.
        /// </summary>
        private void GetMinAndMax(out Vector3D minX, out Vector3D minY, out Vector3D maxX, out Vector3D maxY)
        {
            // Starting from MaxValue and MinValue lets the first valid point replace all four
            // values. If no point qualifies, they stay at these limits.
            minX = new Vector3D(double.MaxValue, 0, 0);
            minY = new Vector3D(0, double.MaxValue, 0);
            maxX = new Vector3D(double.MinValue, 0, 0);
            maxY = new Vector3D(0, double.MinValue, 0);

            foreach (var item in this.CachedPlotPoints)
            {
                // Skips separators, inserted crossing points and points of Type None.
                if (item == DirPoint<PlanePoint, PlaneGeometry>.Empty || item.Value == null || item.Type == DirPointType.None)
                {
                    continue;
                }

                var point = this.GetPoint(item);

                // Only points passing the element's current Filter count, so the corners follow
                // the active filter.
                if (point != null && point.CheckFilter(this.Filter))
                {
                    var transformedPoint = PlaneplotElement.GetPosition(point) + new Vector3D(0, 0, point.Deviation);

                    // Strict comparisons keep the first point found when several share an extreme
                    // coordinate.
                    if (transformedPoint.X < minX.X)
                    {
                        minX = (Vector3D)transformedPoint;
                    }
                    if (transformedPoint.Y < minY.Y)
                    {
                        minY = (Vector3D)transformedPoint;
                    }
                    if (transformedPoint.X > maxX.X)
                    {
                        maxX = (Vector3D)transformedPoint;
                    }
                    if (transformedPoint.Y > maxY.Y)
                    {
                        maxY = (Vector3D)transformedPoint;
                    }
                }
            }
        }

        private Point3D TransformPointToActualSystemPoint(Point3D point)
        {
            // Without geometry the point is returned unchanged.
            var geometry = this.Data?.CurrentData?.Formplot?.Data.Actual;

            if (geometry == null)
            {
                return point;
            }

            // Shifts the point relative to the coordinate system's origin, then applies that
            // system's matrix.
            var refPoint = point - new Point3D(
                geometry.CoordinateSystem.Origin.X,
                geometry.CoordinateSystem.Origin.Y,
                geometry.CoordinateSystem.Origin.Z);

            return geometry.CoordinateSystem.ToMatrix().Transform((Point3D)refPoint);
        }

        /// <inheritdoc />
        protected override DirLine<PlanePoint, PlaneGeometry> GetOneDeltaLine()
        {
            // Start is Empty and End sits at the origin with direction AxisZ, giving a unit height
            // along Z for CalculateProjectionScaling.
            return new DirLine<PlanePoint, PlaneGeometry>(
                DirPoint<PlanePoint, PlaneGeometry>.Empty,
                new DirPoint<PlanePoint, PlaneGeometry>(new Point3D(), VectorTools.AxisZ));
        }

        /// <inheritdoc />
        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // Clearing the cache before calling base means anything the base call triggers already
            // sees the cleared rectangle.
            this._ProjectionRect = Rect.Empty;
            base.OnChanged(propertyName);
        }

        /// <inheritdoc />
        protected override void InitializePenMagazine()
        {
            base.InitializePenMagazine();
            // Adds a light grey base line pen of width 0.1. The tolerance, nominal value and axis
            // pens are hidden and kept out of the legend.
            this.PenMagazine.CreatePen(BaseLinePen, new PenStyle(Brushes.LightGray, 0.1), typeof(PlaneplotElement), WellKnownCategories.Appearance, false, PenLegendCategory.NotAssigned);
            this.PenMagazine.SetVisibility(TolerancesPen, false);
            this.PenMagazine.SetVisibility(NominalValuePen, false);
            this.PenMagazine.SetVisibility(AxisPen, false);
            this.PenMagazine.SetLegendVisibility(TolerancesPen, false);
            this.PenMagazine.SetLegendVisibility(NominalValuePen, false);
            this.PenMagazine.SetLegendVisibility(AxisPen, false);
        }

        /// <inheritdoc/>
        protected override void InitializeDataTable()
        {
            // Seven rows: header, Edges 1 to 4, then Max and Min. Rows 1 and 5 carry dotted
            // dividers at the boundaries between these groups.
            var tableData = new MiniTableData(0);

            tableData.CreateRow();
            tableData.CreateRow(new MiniTableDivider(Colors.DarkGray, DashStyles.Dot, .1));
            tableData.CreateRow();
            tableData.CreateRow();
            tableData.CreateRow();
            tableData.CreateRow(new MiniTableDivider(Colors.DarkGray, DashStyles.Dot, .1));
            tableData.CreateRow();

            var boldCellStyle = new MiniTableStyle(fontWeight: FontWeights.Bold, horizontalAlignment: System.Drawing.ContentAlignment.MiddleCenter);
            var cellStyle = new MiniTableStyle(horizontalAlignment: System.Drawing.ContentAlignment.MiddleRight);

            // A unit column followed by X, Y and Z columns, all sized automatically; the unit
            // column has its own dotted divider.
            var leftColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "unit", null, true, null, new MiniTableDivider(Colors.DarkGray, DashStyles.Dot, .1), false);
            var xColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "x", null, true, null, null, false);
            var yColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "y", null, true, null, null, false);
            var zColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "z", null, true, null, null, false);

            // The header cell shows mm or inch, according to the global unit-of-length setting.
            tableData[leftColumn, 0] = new MiniTableDataItem(TypeOfMeasureUnit.LengthAsMm == GlobalSettings.Settings.UnitOfLengths ? UnitValue.MmString : UnitValue.InchString, boldCellStyle);
            tableData[xColumn, 0] = new MiniTableDataItem("X", boldCellStyle);
            tableData[yColumn, 0] = new MiniTableDataItem("Y", boldCellStyle);
            tableData[zColumn, 0] = new MiniTableDataItem("Z", boldCellStyle);

            // Only the first edge row carries the localized Edges label; rows 2 to 4 show just
            // their number.
            tableData[leftColumn, 1] = new MiniTableDataItem(ResourceHelper.Get(typeof(PlaneplotElement), "Edges") + " 1", cellStyle);
            tableData[leftColumn, 2] = new MiniTableDataItem("2", cellStyle);
            tableData[leftColumn, 3] = new MiniTableDataItem("3", cellStyle);
            tableData[leftColumn, 4] = new MiniTableDataItem("4", cellStyle);
            // The Max and Min labels include the deviation values stored by
            // CalculateExtremePoints.
            tableData[leftColumn, 5] = new MiniTableDataItem(ResourceHelper.Get(typeof(PlaneplotElement), "Max") + " " + FormatUnitOfLengthPlotValue(this._MaxDelta), cellStyle);
            tableData[leftColumn, 6] = new MiniTableDataItem(ResourceHelper.Get(typeof(PlaneplotElement), "Min") + " " + FormatUnitOfLengthPlotValue(this._MinDelta), cellStyle);

            // Rows 1 to 4 show the edge fields, in the same corner order as the corner labels.
            tableData[xColumn, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge1.X), cellStyle);
            tableData[yColumn, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge1.Y), cellStyle);
            tableData[zColumn, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge1.Z), cellStyle);

            tableData[xColumn, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge2.X), cellStyle);
            tableData[yColumn, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge2.Y), cellStyle);
            tableData[zColumn, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge2.Z), cellStyle);

            tableData[xColumn, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge3.X), cellStyle);
            tableData[yColumn, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge3.Y), cellStyle);
            tableData[zColumn, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge3.Z), cellStyle);

            tableData[xColumn, 4] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge4.X), cellStyle);
            tableData[yColumn, 4] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge4.Y), cellStyle);
            tableData[zColumn, 4] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Edge4.Z), cellStyle);

            // Rows 5 and 6 show the extreme point positions and pass false to the formatter,
            // unlike the edge rows.
            tableData[xColumn, 5] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Max.X, false), cellStyle);
            tableData[yColumn, 5] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Max.Y, false), cellStyle);
            tableData[zColumn, 5] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Max.Z, false), cellStyle);

            tableData[xColumn, 6] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Min.X, false), cellStyle);
            tableData[yColumn, 6] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Min.Y, false), cellStyle);
            tableData[zColumn, 6] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(this._Min.Z, false), cellStyle);

            // The finished table replaces the previous table data on every draw.
            this.DataTable.TableData = tableData;
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            // Base data is written first, then the four settings of this element. The element
            // names match the cases in Deserialize.
            base.Serialize(node);
            node.WriteBooleanElement(nameof(MirrorDeltas), this.MirrorDeltas);
            node.WriteBooleanElement(nameof(BaseLineVisible), this.BaseLineVisible);
            node.WriteBooleanElement(nameof(CornerNumberVisible), this.CornerNumberVisible);
            node.PushNode(nameof(CornerNumberFontStyle));
            this.CornerNumberFontStyle.Serialize(node);
            node.PopNode();
        }

        /// <inheritdoc />
        public override bool Deserialize(IReadableNode node)
        {
            // The base gets the first chance at each node; only nodes it does not claim are
            // handled here.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case nameof(MirrorDeltas):
                    // Writes the fields directly, bypassing the property setters while the element
                    // is being loaded.
                    this._MirrorDeltas = node.ReadBooleanElement();
                    return true;
                case nameof(BaseLineVisible):
                    this._BaseLineVisible = node.ReadBooleanElement();
                    return true;
                case nameof(CornerNumberVisible):
                    this._CornerNumberVisible = node.ReadBooleanElement();
                    return true;
                case nameof(CornerNumberFontStyle):
                    // The font style is read from its nested node and replaces the current object.
                    this._CornerNumberFontStyleStyle = FontStyle.Deserialize(node);
                    return true;
                // Unknown node names return false, so the caller can deal with them.
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            // Runs before any node is read, so the data table starts hidden for every loaded
            // element.
            this.DataTable.Visible = false;
        }

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);
            // Both new groups share position 100, and MirrorDeltas moves to 101 right after them.
            int prio = 100;

            // Groups base line visibility with its pen settings, collapsed by default and with
            // BaseLineVisible as the group's switch.
            var linienDescriptor = new PropertyDescriptor(ResourceHelper.Get<PlaneplotElement>("Prop.BaseLine_Group"))
            {
                Name = ResourceHelper.Get<PlaneplotElement>("Prop.BaseLine_Group"),
                Description = ResourceHelper.Get<PlaneplotElement>("BaseLine_Group"),
                Category = WellKnownCategories.Appearance,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(BaseLineVisible), BaseLinePen, "PenMagazine." + BaseLinePen)
                {
                    Position = prio,
                    GroupProperty = nameof(BaseLineVisible),
                    CollapseChildrenByDefault = true,
                    SortChildren = false,
                },
            };

            propertyDescriptors.Add(linienDescriptor);

            // Groups corner number visibility with the font style in the same way.
            var cornerNumberDescriptor = new PropertyDescriptor(ResourceHelper.Get<PlaneplotElement>("Prop.CornerNumber_Group"))
            {
                Name = ResourceHelper.Get<PlaneplotElement>("Prop.CornerNumber_Group"),
                Description = ResourceHelper.Get<PlaneplotElement>("CornerNumber_Group"),
                Category = WellKnownCategories.Appearance,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(CornerNumberVisible), nameof(CornerNumberFontStyle))
                {
                    Position = prio,
                    GroupProperty = nameof(CornerNumberVisible),
                    CollapseChildrenByDefault = true,
                    SortChildren = false,
                },
            };

            propertyDescriptors.Add(cornerNumberDescriptor);

            var mirrorDeltas = propertyDescriptors[nameof(this.MirrorDeltas)];
            mirrorDeltas.EditorProperties.Position = ++prio;

            // Tolerance entries are removed, matching the tolerance pen hidden in
            // InitializePenMagazine.
            propertyDescriptors.Remove(nameof(this.ToleranceVisible));
            propertyDescriptors.Remove("TolerancesGroup");
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Holds one split of plot points into negative and positive arrays. Both arrays are
        /// required, so callers pass empty arrays instead of null.
        /// </summary>
        private struct GroupedPoints
        {
            public GroupedPoints(DirPoint<PlanePoint, PlaneGeometry>[] negativePoints, DirPoint<PlanePoint, PlaneGeometry>[] positivePoints)
            {
                this.NegativePoints = negativePoints ?? throw new ArgumentNullException(nameof(negativePoints));
                this.PositivePoints = positivePoints ?? throw new ArgumentNullException(nameof(positivePoints));
            }

            public DirPoint<PlanePoint, PlaneGeometry>[] PositivePoints { get; }
            public DirPoint<PlanePoint, PlaneGeometry>[] NegativePoints { get; }
        }

        #endregion
    }
}
