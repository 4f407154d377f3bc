/*
 * Draws a bore pattern plot: each measured point gets a nominal marker, a connection line to its
 * error-scaled measured position, and a peak marker that is Positive or Negative depending on
 * whether the deviation stays inside the point's tolerance. CreatePlotPoints projects the current
 * data into DirPoints, and the Draw overrides render them, while DrawTolerances reads the segments
 * directly. ProjectionRect fits the view to all data including tolerance extents and stays cached
 * until OnChanged clears it. Mirror switches between the XZ and ZY planes, and AdjustProperties
 * and InitializePenMagazine reshape the inherited pens and property grid.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static Zenlelio.WELVIREL.NGPS.Globals.VectorTools;
using Point = System.Windows.Point;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using ToleranceType = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.ToleranceType;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Plot element whose markers, captions and tolerance outlines are drawn per measured point. It
    /// keeps the connection-line, tolerance and nominal pens of its curve plot base but replaces
    /// the peak set with three named peaks.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(BorepatternplotElement))]
    [I18NTooltip("Tooltip", typeof(BorepatternplotElement))]
    [I18NDescription("Description", typeof(BorepatternplotElement))]
    [TooltipHandler(typeof(BorepatternPlotElementTooltipProvider))]
    public class BorepatternplotElement : CurveplotElementBase<BorePatternPlot, CurvePoint, CurveGeometry>
    {
        #region Static Fields
        // ReSharper disable InconsistentNaming
        private const string NominalPeak = "NominalPeak";
        /// <summary>
        /// These names serve as keys into PenMagazine, as property paths in AdjustProperties and
        /// OnChanged, and as resource keys for descriptions, so renaming one must be done
        /// everywhere at once.
        /// </summary>
        private const string PositiveValuePeak = "PositiveValuePeak";
        private const string NegativeValuePeak = "NegativeValuePeak";
        // ReSharper restore InconsistentNaming
        #endregion

        #region Fields
        private Rect _ProjectionRect = Rect.Empty;
        /// <summary>
        /// Default caption font is black at size 6 with the shared default typeface. Deserialize
        /// can replace the whole instance.
        /// </summary>
        private FontStyle _CaptionFont = new FontStyle(Brushes.Black, FontStyle.DefaultFontStyle.Typeface, 6.0);
        private bool _DistanceCaptionVisible = true;
        private bool _DescriptionCaptionVisible = true;
        #endregion

        #region Constructors
        public BorepatternplotElement(Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanService inspectionPlanService, Zenlelio.WELVIREL.NGPS.Data.RawData.IRawDataAssetProvider<FormplotItem> formplotProvider, Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService.IDataBindingService dataBindingService) :
            base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // XZ is the unmirrored plane, matching the false default of Mirror below.
            ProjectionPlane = ProjectionPlane.XZ;
        }
        #endregion

        #region Properties
        [I18NName("Prop.Mirror", typeof(BorepatternplotElement))]
        [I18NDescription("Mirror", typeof(BorepatternplotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool Mirror
        {
            // Only ZY reads as mirrored. Any other plane, including XY if set elsewhere, reports
            // false.
            get { return ProjectionPlane == ProjectionPlane.ZY; }
            set
            {
                if (value)
                {
                    // The plane is only changed, and OnChanged only raised, when the value really
                    // differs, so repeated sets do not clear the cached ProjectionRect needlessly.
                    if (ProjectionPlane != ProjectionPlane.ZY)
                    {
                        ProjectionPlane = ProjectionPlane.ZY;
                        // OnChanged is called explicitly because assigning ProjectionPlane here
                        // does not go through this class's Set. It also clears _ProjectionRect so
                        // the view refits to the new plane.
                        OnChanged();
                    }
                }
                else
                {
                    // Setting false forces XZ even when the current plane is neither XZ nor ZY,
                    // for example XY becomes XZ.
                    if (ProjectionPlane != ProjectionPlane.XZ)
                    {
                        ProjectionPlane = ProjectionPlane.XZ;
                        OnChanged();
                    }
                }
            }
        }

        [Style(false)]
        [I18NName("Prop.DistanceCaptionVisible", typeof(BorepatternplotElement))]
        [I18NDescription("DistanceCaptionVisible", typeof(BorepatternplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public bool DistanceCaptionVisible
        {
            // Set on the base stores the value. The Style(false) attribute on these caption
            // properties marks them as excluded from styling.
            get { return _DistanceCaptionVisible; }
            set { Set(ref _DistanceCaptionVisible, value); }
        }

        [Style(false)]
        [I18NName("Prop.DescriptionCaptionVisible", typeof(BorepatternplotElement))]
        [I18NDescription("DescriptionCaptionVisible", typeof(BorepatternplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public bool DescriptionCaptionVisible
        {
            get { return _DescriptionCaptionVisible; }
            set { Set(ref _DescriptionCaptionVisible, value); }
        }

        [Style(false)]
        [I18NName("Prop.CaptionFont", typeof(BorepatternplotElement))]
        [I18NDescription("CaptionFont", typeof(BorepatternplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public FontStyle CaptionFont
        {
            get { return _CaptionFont; }
            set { Set(ref _CaptionFont, value); }
        }

        /// <summary>
        /// Returns the cached rectangle when present. Otherwise it fits a rectangle around all
        /// points and tolerance extents from CalculateBoundingRect, pads it, and falls back to
        /// DefaultProjectionRect when there is no data or the result is unusable.
        /// </summary>
        protected override Rect ProjectionRect
        {
            get
            {
                if (_ProjectionRect != Rect.Empty)
                {
                    return _ProjectionRect;
                }

                // Data == null is checked before CalculateBoundingRect, which dereferences
                // Data.Data unconditionally.
                if (Data == null)
                {
                    _ProjectionRect = DefaultProjectionRect;
                    return _ProjectionRect;
                }
                var boundingRect = CalculateBoundingRect();
                var minXBoundingRect = boundingRect.minX;
                var minYBoundingRect = boundingRect.minY;
                var maxXBoundingRect = boundingRect.maxX;
                var maxYBoundingRect = boundingRect.maxY;
                // Any of the four bounds is still null only when no non-null point was seen in any
                // segment. In that case the default rectangle is used.
                if (minXBoundingRect.HasValue && maxXBoundingRect.HasValue && minYBoundingRect.HasValue && maxYBoundingRect.HasValue)
                {
                    var minMaxPoints = new MinimumMaximumPoints(minXBoundingRect.Value, maxXBoundingRect.Value, minYBoundingRect.Value, maxYBoundingRect.Value, 0, 0);
                    // When PreserveAspectRatio is on and the helper reports that a minimum width
                    // or height is needed, its minimum extent and matching shifted origin replace
                    // the raw min/max span. This keeps a very narrow pattern from collapsing to a
                    // line.
                    var projectRectWidth = minMaxPoints.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio ? minMaxPoints.GetMinimumProjectRectWidth() : minMaxPoints.GetProjectRectWidth();
                    var projectRectHeight = minMaxPoints.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio ? minMaxPoints.GetMinimumProjectRectHeight() : minMaxPoints.GetProjectRectHeight();
                    var projectRectXPos = minMaxPoints.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio ? minMaxPoints.GetShiftedXPos() : minMaxPoints.MinimumX;
                    var projectRectYPos = minMaxPoints.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio ? minMaxPoints.GetShiftedYPos() : minMaxPoints.MinimumY;
                    _ProjectionRect = new Rect(projectRectXPos, projectRectYPos, projectRectWidth, projectRectHeight);
                    // Inflate adds a quarter of the size on each side, so the final size is 1.5
                    // times the fitted size. Example: a 8 x 4 rectangle grows by 2 and 1 on each
                    // side to 12 x 6.
                    _ProjectionRect.Inflate(_ProjectionRect.Width / 4, _ProjectionRect.Height / 4);
                    // A degenerate span, for example from infinite coordinates, would give an
                    // unusable view, so the default rectangle is used instead.
                    if (double.IsNaN(_ProjectionRect.Width) || double.IsNaN(_ProjectionRect.Height) || double.IsInfinity(_ProjectionRect.Width) || double.IsInfinity(_ProjectionRect.Height))
                    {
                        _ProjectionRect = DefaultProjectionRect;
                    }
                }
                else
                {
                    _ProjectionRect = DefaultProjectionRect;
                }
                return _ProjectionRect;
            }
        }

        /// <summary>
        /// These overrides switch off base features this plot does not support. AdjustProperties
        /// also hides or removes their matching property-grid entries.
        /// </summary>
        public override bool SupportsSegmentConnection => false;

        public override bool SupportsMultiPlots => false;

        protected override bool SupportsColoredVisualization => false;

        protected override bool SupportsColoredVisualizationStyleOnPeak => false;

        protected override bool SupportsExtendedColoredVisualizationStyle => false;
        #endregion

        #region Methods
        /// <summary>
        /// Walks every point of every segment in all loaded data, not just the current item. It
        /// uses the plot transformation without axis scaling. Each point adds its transformed
        /// nominal position, its position moved by the deviation along the direction, and the two
        /// diagonal corners of a square of half-size toleranceRadius around the nominal. The
        /// running min/max start as null and are returned as nullable values.
        /// </summary>
        private (double? minX, double? minY, double? maxX, double? maxY) CalculateBoundingRect()
        {
            double CalculateMinimum(double? value, double position, double realPosition, double upperTolerance, double lowerTolerance)
            {
                // Minimum of this point's four candidate coordinates. Combined with the running
                // value only once one exists, so the first point seeds the bounds.
                var currentMin = Math.Min(position, Math.Min(realPosition, Math.Min(upperTolerance, lowerTolerance)));
                if (value == null)
                {
                    return currentMin;
                }

                return Math.Min(value.Value, currentMin);
            }

            double CalculateMaximum(double? value, double position, double realPosition, double upperTolerance, double lowerTolerance)
            {
                var currentMax = Math.Max(position, Math.Max(realPosition, Math.Max(upperTolerance, lowerTolerance)));
                if (value == null)
                {
                    return currentMax;
                }

                return Math.Max(value.Value, currentMax);
            }

            double? minX = null;
            double? maxX = null;
            double? minY = null;
            double? maxY = null;
            var transformationMatrix = CreatePlotPointTransformationMatrix();
            foreach (var data in Data.Data)
            {
                foreach (var segment in data.Formplot.Data.Segments)
                {
                    foreach (var measuredValue in segment.Points)
                    {
                        if (measuredValue == null)
                        {
                            continue;
                        }

                        var position = transformationMatrix.Transform(measuredValue.Position.ToPoint3D());
                        var direction = transformationMatrix.Transform(measuredValue.Direction.ToVector3D());
                        // The direction is not normalized here, so the measured position is offset
                        // by deviation times the transformed direction vector as given.
                        var realPosition = position + measuredValue.Deviation * direction;

                        var toleranceRadius = GetToleranceRadius(measuredValue);
                        // Corners at position ± (r, r) in X and Y span a square of half-size r,
                        // enough to contain a circle of radius r around the point. Z is ignored
                        // because only X and Y feed the bounds.
                        var vector = new Vector3D(-1, -1, 0);
                        var upperTolerance = position + vector * toleranceRadius;
                        vector = new Vector3D(1, 1, 0);
                        var lowerTolerance = (position + vector * toleranceRadius);
                        minX = CalculateMinimum(minX, position.X, realPosition.X, upperTolerance.X, lowerTolerance.X);
                        maxX = CalculateMaximum(maxX, position.X, realPosition.X, upperTolerance.X, lowerTolerance.X);
                        minY = CalculateMinimum(minY, position.Y, realPosition.Y, upperTolerance.Y, lowerTolerance.Y);
                        maxY = CalculateMaximum(maxY, position.Y, realPosition.Y, upperTolerance.Y, lowerTolerance.Y);
                    }
                }
            }

            return (minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Half-size used to enlarge the bounding box. A point without tolerance contributes 0, so
        /// only its positions count.
        /// </summary>
        private double GetToleranceRadius(CurvePoint point)
        {
            var tolerance = point.GetTolerance();
            var toleranceRadius = 0.0;
            if (tolerance == null)
            {
                return toleranceRadius;
            }

            switch (tolerance.ToleranceType)
            {
                case ToleranceType.Circular:
                    {
                        // Multiplication binds tighter than ??, so a missing radius gives 0.5 *
                        // null = null, which then becomes 0.0. A radius of 0.2 gives 0.1, the same
                        // half value GetDirPointType uses as its limit.
                        toleranceRadius = 0.5 * tolerance.CircularToleranceRadius ?? 0.0;
                        break;
                    }
                case ToleranceType.Rectangle:
                    {
                        var rectToleranceWidth = tolerance.RectangleToleranceWidth ?? 0.0;
                        var rectToleranceHeight = tolerance.RectangleToleranceHeight ?? 0.0;
                        // Rectangle and UpperLower tolerances use the larger of their two values
                        // without halving. Example: width 0.4 and height 0.1 give 0.4. Any other
                        // tolerance type leaves the radius at 0.
                        toleranceRadius = Math.Max(rectToleranceWidth, rectToleranceHeight);
                        break;
                    }
                case ToleranceType.UpperLower:
                    {
                        var lower = tolerance.Lower ?? 0.0;
                        var upper = tolerance.Upper ?? 0.0;
                        toleranceRadius = Math.Max(lower, upper);
                        break;
                    }
            }

            return toleranceRadius;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Width and height for the rectangle classification and outline. For UpperLower, Upper is
        /// used as the width and Lower as the height. Missing values become 0. Every other type,
        /// Circular included, yields 0 x 0, which callers reach only outside their Circular branch.
        /// </summary>
        private static (double width, double height) GetToleranceRect(Tolerance tolerance)
        {
            switch (tolerance.ToleranceType)
            {
                case ToleranceType.UpperLower:
                    return (tolerance.Upper.GetValueOrDefault(), tolerance.Lower.GetValueOrDefault());
                case ToleranceType.Rectangle:
                    return (tolerance.RectangleToleranceWidth.GetValueOrDefault(), tolerance.RectangleToleranceHeight.GetValueOrDefault());
                default:
                    return new ValueTuple<double, double>(0.0, 0.0);
            }
        }

        /// <summary>
        /// Runs base initialization first, because the pens read here (NominalValuePen,
        /// PositivePeakPen, NegativePeakPen, ConnectionLinePen) must already exist in PenMagazine.
        /// It then registers the three 1 mm peak glyphs and adjusts legend texts and visibility.
        /// </summary>
        protected override void InitializePenMagazine()
        {
            base.InitializePenMagazine();
            PenMagazine.CreatePeak(NominalPeak,
                new Peak(PeakType.Minus, new UnitValue(1.0, PageUnit.Mm), false),
                PenMagazine.GetPenStyle(NominalValuePen),
                typeof(BorepatternplotElement), WellKnownCategories.General,
                false, true, PenLegendCategory.Nominal);

            PenMagazine.CreatePeak(PositiveValuePeak,
                new Peak(PeakType.Plus, new UnitValue(1.0, PageUnit.Mm), false),
                PenMagazine.GetPenStyle(PositivePeakPen),
                typeof(BorepatternplotElement), WellKnownCategories.General,
                false, true, PenLegendCategory.Nominal);

            PenMagazine.CreatePeak(NegativeValuePeak,
                new Peak(PeakType.Plus, new UnitValue(1.0, PageUnit.Mm), false),
                PenMagazine.GetPenStyle(NegativePeakPen),
                typeof(BorepatternplotElement), WellKnownCategories.General,
                false, true, PenLegendCategory.Nominal);

            PenMagazine.SetLegendText(PositiveValuePeak, ResourceHelper.Get(typeof(BorepatternplotElement), "PositiveValuePeak_LegendText"));
            PenMagazine.SetLegendText(NegativeValuePeak, ResourceHelper.Get(typeof(BorepatternplotElement), "NegativeValuePeak_LegendText"));
            // The connection line gets its own resource name, description and legend text and is
            // shown in every legend category. The nominal and not-evaluated pens are left out of
            // the legend.
            PenMagazine.SetMultiColorFlag(ConnectionLinePen, false);
            PenMagazine.SetI18nName(ConnectionLinePen, ResourceHelper.Get(typeof(BorepatternplotElement), "Prop.ConnectionLinePen"));
            PenMagazine.SetDescription(ConnectionLinePen, ResourceHelper.Get(typeof(BorepatternplotElement), ConnectionLinePen));
            PenMagazine.SetLegendText(ConnectionLinePen, ResourceHelper.Get(typeof(BorepatternplotElement), "Prop.ConnectionLinePen"));
            PenMagazine.SetLegendVisibility(NominalValuePen, false);
            PenMagazine.SetLegendCategory(ConnectionLinePen, PenLegendCategory.All);
            PenMagazine.SetLegendVisibility(NotEvaluatedLinePen, false);
        }

        /// <summary>
        /// Runs after base.AdjustPlot, so these two legend visibility settings are the last ones
        /// applied.
        /// </summary>
        protected override void AdjustPlot()
        {
            base.AdjustPlot();
            PenMagazine.SetLegendVisibility(NegativePeakPen, false);
            PenMagazine.SetLegendVisibility(PositivePeakPen, false);
        }

        /// <summary>
        /// Builds the drawable points from the current data item only, for visible segments and for
        /// points passing CheckFilter. Each DirPoint holds the transformed nominal position and a
        /// deviation vector flattened to the drawing plane.
        /// </summary>
        protected override DirPoint<CurvePoint, CurveGeometry>[] CreatePlotPoints(int filterStatus)
        {
            if (Data?.CurrentData == null)
            {
                return new DirPoint<CurvePoint, CurveGeometry>[0];
            }

            var results = new List<DirPoint<CurvePoint, CurveGeometry>>();
            var matrix = CreatePlotPointTransformationMatrix();
            foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
            {
                foreach (var value in segment.Points)
                {
                    if (!value.CheckFilter(filterStatus))
                    {
                        continue;
                    }

                    // Positions are scaled by the axis factors, while directions are scaled by
                    // their inverses. For diagonal scaling this is how a normal is transformed so
                    // it stays perpendicular to the scaled surface.
                    var position = ScaleVector(value.Position.ToPoint3D(), XAxisScaling, YAxisScaling, ZAxisScaling);

                    var direction = ScaleVector(value.Direction.ToVector3D(), 1 / XAxisScaling, 1 / YAxisScaling, 1 / ZAxisScaling);
                    direction.Normalize();
                    // After normalization the vector has length |Deviation|, pointing against the
                    // direction for a negative deviation. Example: deviation -0.02 gives a vector
                    // of length 0.02 opposite to the direction.
                    direction = value.Deviation * direction;
                    var tol = value.GetTolerance();
                    // Classification uses the unscaled position and direction; only the drawn
                    // geometry is scaled.
                    var type = GetDirPointType(CalculatedProjectionPlane, tol, value, matrix);
                    var transformedDirection = matrix.Transform(direction);
                    // Z is dropped so that PerformErrorScaling moves the marker only within the
                    // paper plane.
                    transformedDirection = new Vector3D(transformedDirection.X, transformedDirection.Y, 0);
                    var dirPoint = new DirPoint<CurvePoint, CurveGeometry>(matrix.Transform(position), transformedDirection, value, value.Deviation,
                        GetToleranceUsage(value, value.Deviation), type);

                    results.Add(dirPoint);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Returns Positive when there is no tolerance or the deviation stays inside it, and
        /// Negative otherwise. It never returns other DirPointType values.
        /// </summary>
        private static DirPointType GetDirPointType(ProjectionPlane plane, Tolerance tol, CurvePoint value, Matrix3D matrix)
        {
            var type = DirPointType.Positive;
            if (tol == null)
            {
                return type;
            }

            if (tol.ToleranceType == ToleranceType.Circular)
            {
                // The allowed deviation runs from 0 to half the circular value. Example: radius
                // 0.2 gives a limit of 0 to 0.1. A deviation of 0.05 lies inside, while 0.15 lies
                // outside and is Negative, as is any deviation below 0.
                var limit = new Interval(0, 0.5 * tol.CircularToleranceRadius.GetValueOrDefault());
                if (!limit.Contains(value.Deviation))
                {
                    type = DirPointType.Negative;
                }
            }
            else
            {
                // Non-circular case: builds the tolerance rectangle around the transformed nominal
                // position from two opposite corner vectors. It then tests whether the measured
                // point, nominal plus deviation along the normalized direction, falls inside it in
                // X and Y.
                var (width, height) = GetToleranceRect(tol);
                CalcRectToleranceVectors(plane, width, height, out var direction1, out var direction2);
                direction1 = matrix.Transform(direction1);
                direction2 = matrix.Transform(direction2);
                var direction = value.Direction.ToVector3D();
                direction.Normalize();
                direction = matrix.Transform(direction);
                var position = matrix.Transform(value.Position.ToPoint3D());
                var p = position + value.Deviation * direction;
                var topLeft = position + direction1;
                var bottomRight = position + direction2;
                // The WPF Rect(Point, Point) constructor orders the corners itself, so it does not
                // matter which vector points to the smaller coordinates. A 0 x 0 tolerance yields
                // a degenerate rect that contains only the nominal point.
                var rect = new Rect(new Point(topLeft.X, topLeft.Y), new Point(bottomRight.X, bottomRight.Y));
                if (!rect.Contains(new Point(p.X, p.Y)))
                {
                    type = DirPointType.Negative;
                }
            }

            return type;
        }

        /// <summary>
        /// Finds the plot points with the smallest and largest deviation among the cached points.
        /// It skips empty, value-less and NotMeasured points and those whose GetPoint result is
        /// null or not Valid. Strict comparisons keep the first point on ties. Returns [minimum,
        /// maximum], where both entries stay Empty when no point qualifies.
        /// </summary>
        protected override DirPoint<CurvePoint, CurveGeometry>[] CalculateExtremePoints()
        {
            double? minimum = null;
            double? maximum = null;
            var minimumValue = DirPoint<CurvePoint, CurveGeometry>.Empty;
            var maximumValue = DirPoint<CurvePoint, CurveGeometry>.Empty;
            foreach (var dirPoint in CachedPlotPoints)
            {
                if (dirPoint == DirPoint<CurvePoint, CurveGeometry>.Empty || dirPoint.Value == null || dirPoint.Type == DirPointType.NotMeasured)
                {
                    continue;
                }

                var point = GetPoint(dirPoint);
                if (point == null || point.State != PointState.Valid)
                {
                    continue;
                }

                if (minimum == null || point.Deviation < minimum)
                {
                    minimum = point.Deviation;
                    minimumValue = dirPoint;
                }

                if (maximum == null || point.Deviation > maximum)
                {
                    maximum = point.Deviation;
                    maximumValue = dirPoint;
                }
            }

            return new[] { minimumValue, maximumValue };
        }

        /// <summary>
        /// Draws the nominal peak glyph at each unscaled nominal position. The pen is created once
        /// and reused for all points.
        /// </summary>
        protected override void DrawNominalValue(ThreeDGraphics g3, DrawingContext dc, DirPoint<CurvePoint, CurveGeometry>[] plotPoints)
        {
            if (plotPoints.IsEmpty())
            {
                return;
            }

            var pen = PenMagazine.GetPenStyle(NominalValuePen).CreatePen();
            foreach (var plotPoint in plotPoints)
            {
                PenMagazine.GetPeak(NominalPeak, true).DrawPeak(pen, dc, g3.TransformToPaper(plotPoint.Position));
            }
        }

        /// <summary>
        /// Draws each point's peak at its error-scaled measured position. Positive points use the
        /// positive peak and pen; every other type falls to the negative pair. Extreme points are
        /// marked last so they appear on top.
        /// </summary>
        protected override void DrawPeaks(ThreeDGraphics g3, DrawingContext dc, IEnumerable<DirPoint<CurvePoint, CurveGeometry>> plotPoints, bool markExtremePoints = true)
        {
            foreach (var plotPoint in plotPoints)
            {
                Peak peak;
                PenStyle penStyle;
                if (plotPoint.Type == DirPointType.Positive)
                {
                    peak = PenMagazine.GetPeak(PositiveValuePeak, true);
                    penStyle = PenMagazine.GetPenStyle(PositivePeakPen);
                }
                else
                {
                    peak = PenMagazine.GetPeak(NegativeValuePeak, true);
                    penStyle = PenMagazine.GetPenStyle(NegativePeakPen);
                }
                peak.DrawPeak(penStyle.CreatePen(), dc, g3.TransformToPaper(plotPoint.PerformErrorScaling(Scaling)));
            }

            if (markExtremePoints)
            {
                MarkExtremePoints(g3, dc);
            }
        }

        /// <summary>
        /// For each point, draws a line from the nominal position to the error-scaled measured
        /// position and, when either caption is enabled, a centered caption next to the nominal
        /// end.
        /// </summary>
        protected override void DrawConnectionLines(ThreeDGraphics g3, DrawingContext dc, IList<DirPoint<CurvePoint, CurveGeometry>> plotPoints)
        {
            if (plotPoints.IsEmpty())
            {
                return;
            }

            var pen = PenMagazine.GetPen(ConnectionLinePen);
            foreach (var point in plotPoints)
            {
                var start = g3.TransformToPaper(point.Position);
                var end = g3.TransformToPaper(point.PerformErrorScaling(Scaling));
                dc.DrawLine(pen, start, end);
                if (DistanceCaptionVisible || DescriptionCaptionVisible)
                {
                    var sb = new StringBuilder();
                    if (DescriptionCaptionVisible)
                    {
                        // The segment name is used as the description caption. It is null, so
                        // nothing is appended, when the point carries no value.
                        sb.Append(point.Value?.Segment.Name);
                    }
                    if (DistanceCaptionVisible)
                    {
                        var value = GetPoint(point);
                        var tol = value?.GetTolerance();
                        if (tol != null)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(Environment.NewLine);
                            }
                            // The distance text shows twice the plotted deviation, which is in
                            // unscaled length units. For circular tolerances it is the in-plane
                            // length, so a deviation vector of length 0.03 shows 0.06. Otherwise
                            // the X and Y components are shown separately as "x / y".
                            if (tol.ToleranceType == ToleranceType.Circular)
                            {
                                sb.Append(FormatUnitOfLengthPlotValue(Math.Abs(2 * point.Direction.Length)));
                            }
                            else
                            {
                                sb.Append(FormatUnitOfLengthPlotValue(Math.Abs(2 * point.Direction.X)));
                                sb.Append(" / ");
                                sb.Append(FormatUnitOfLengthPlotValue(Math.Abs(2 * point.Direction.Y)));
                            }
                        }
                    }

                    var formattedText = CaptionFont.CreateFormattedText(sb.ToString());
                    formattedText.TextAlignment = TextAlignment.Center;
                    // In paper coordinates a larger Y is lower, so when the line runs downward the
                    // caption goes above the start point (offset -2 minus the text height).
                    // Otherwise it goes 2 below. Example: start (50, 50) and end (50, 60) place
                    // the text's top at 48 minus its height.
                    double verticalDirection = (end.Y - start.Y).IsGreaterThan(0) ? -1 : 1;
                    var position = new Point(start.X - formattedText.Width / 2, start.Y + verticalDirection * 2 -
                                                                                (verticalDirection.IsLessThan(0) ? formattedText.Height : 0));
                    dc.DrawText(formattedText, position);
                }
            }
        }

        /// <summary>
        /// Draws tolerance outlines from the segments of the current data rather than from
        /// plotPoints, so the filter applied in CreatePlotPoints does not restrict them. Scaling
        /// and flattening mirror CreatePlotPoints so outlines line up with the peaks.
        /// </summary>
        protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc, DirPoint<CurvePoint, CurveGeometry>[] plotPoints)
        {
            if (Data?.CurrentData == null || Data.CurrentData.Formplot.Data.Segments.IsEmpty())
            {
                return;
            }

            var transformationMatrix = CreatePlotPointTransformationMatrix();
            var tolPen = PenMagazine.GetPen(TolerancesPen);
            foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
            {
                foreach (var point in segment.Points)
                {
                    var tol = point.GetTolerance();
                    if (tol == null)
                    {
                        continue;
                    }

                    if (tol.ToleranceType == ToleranceType.Circular)
                    {
                        var radius = tol.CircularToleranceRadius.GetValueOrDefault();
                        // A zero or negative circular value gives no visible circle and is
                        // skipped.
                        if (radius.IsLessThanOrEqualTo(0))
                        {
                            continue;
                        }

                        var vector = ScaleVector(point.Direction.ToVector3D(), 1d / XAxisScaling, 1 / YAxisScaling, 1 / ZAxisScaling);
                        vector.Normalize();
                        // The offset has length radius / 2, the same half value used as the
                        // classification limit. Its paper length after error scaling becomes the
                        // drawn circle's radius, so the circle grows with Scaling just like the
                        // peaks.
                        var radiusOrigin = transformationMatrix.Transform(radius * vector / 2);
                        radiusOrigin = new Vector3D(radiusOrigin.X, radiusOrigin.Y, 0);
                        var p = new DirPoint<CurvePoint, CurveGeometry>(transformationMatrix.Transform(ScaleVector(point.Position.ToPoint3D(), XAxisScaling, YAxisScaling, ZAxisScaling)), radiusOrigin);
                        var h = g3.TransformToPaper(p.Position);
                        var nh = g3.TransformToPaper(p.PerformErrorScaling(Scaling));
                        var radiusPx = (new Vector3D(nh.X - h.X, nh.Y - h.Y, 0)).Length;
                        dc.DrawEllipse(null, tolPen, h, radiusPx, radiusPx);
                    }
                    else
                    {
                        // The two opposite corner vectors are error-scaled from the same nominal
                        // position. The rectangle between their paper points is therefore centered
                        // on the nominal marker.
                        var (width, height) = GetToleranceRect(tol);
                        Vector3D direction1;
                        Vector3D direction2;
                        CalcRectToleranceVectors(CalculatedProjectionPlane, width, height, out direction1, out direction2);
                        direction1 = transformationMatrix.Transform(ScaleVector(direction1, XAxisScaling, YAxisScaling, ZAxisScaling));
                        direction1 = new Vector3D(direction1.X, direction1.Y, 0);
                        var p = new DirPoint<CurvePoint, CurveGeometry>(transformationMatrix.Transform(ScaleVector(point.Position.ToPoint3D(), XAxisScaling, YAxisScaling, ZAxisScaling)), direction1);
                        direction2 = transformationMatrix.Transform(ScaleVector(direction2, XAxisScaling, YAxisScaling, ZAxisScaling));
                        direction2 = new Vector3D(direction2.X, direction2.Y, 0);
                        var p2 = new DirPoint<CurvePoint, CurveGeometry>(transformationMatrix.Transform(ScaleVector(point.Position.ToPoint3D(), XAxisScaling, YAxisScaling, ZAxisScaling)), direction2);
                        var topLeft = g3.TransformToPaper(p.PerformErrorScaling(Scaling));
                        var bottomRight = g3.TransformToPaper(p2.PerformErrorScaling(Scaling));
                        dc.DrawRectangle(null, tolPen, new Rect(topLeft, bottomRight));
                    }
                }
            }
        }

        /// <summary>
        /// Builds half-width and half-height vectors along the two axes of the given plane and
        /// returns their sum and its negation, the two opposite corners relative to the center.
        /// Example for XZ with width 2 and height 4: v1 = (0, 0, 1), v2 = (2, 0, 0), giving (2, 0,
        /// 1) and (-2, 0, -1). An unlisted plane leaves both at zero.
        /// </summary>
        private static void CalcRectToleranceVectors(ProjectionPlane plane, double width, double height, out Vector3D direction1, out Vector3D direction2)
        {
            var v1 = new Vector3D();
            var v2 = new Vector3D();

            switch (plane)
            {
                case ProjectionPlane.XY:
                case ProjectionPlane.YX:
                    v1 = new Vector3D(1, 0, 0) * 0.5 * width;
                    v2 = new Vector3D(0, 1, 0) * 0.5 * height;
                    break;
                case ProjectionPlane.ZX:
                case ProjectionPlane.XZ:
                    v1 = new Vector3D(0, 0, 1) * 0.5 * width;
                    v2 = new Vector3D(1, 0, 0) * 0.5 * height;
                    break;
                case ProjectionPlane.YZ:
                case ProjectionPlane.ZY:
                    v1 = new Vector3D(0, 1, 0) * 0.5 * width;
                    v2 = new Vector3D(0, 0, 1) * 0.5 * height;
                    break;
            }

            direction1 = v1 + v2;
            direction2 = -v1 - v2;
        }

        /// <summary>
        /// Every property change, of any name, first clears the cached ProjectionRect. When one of
        /// the three peak pens changed, the matching peak glyph is rebuilt with the new pen style,
        /// keyed by its property path.
        /// </summary>
        protected override void OnChanged([CallerMemberName]string propertyName = null)
        {
            _ProjectionRect = Rect.Empty;
            base.OnChanged(propertyName);
            switch (propertyName)
            {
                case "PenMagazine.NominalValuePen":
                    PenMagazine.UpdatePeak(NominalPeak, PenMagazine.GetPenStyle(NominalValuePen));
                    break;
                case "PenMagazine.NegativePeakPen":
                    PenMagazine.UpdatePeak(NegativeValuePeak, PenMagazine.GetPenStyle(NegativePeakPen));
                    break;
                case "PenMagazine.PositivePeakPen":
                    PenMagazine.UpdatePeak(PositiveValuePeak, PenMagazine.GetPenStyle(PositivePeakPen));
                    break;
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Writes the two caption flags and the caption font as a nested CaptionFont node after the
        /// base data. Deserialize reads these same element names back.
        /// </summary>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            node.WriteBooleanElement("DistanceCaptionVisible", DistanceCaptionVisible);
            node.WriteBooleanElement("DescriptionCaptionVisible", DescriptionCaptionVisible);
            node.PushNode("CaptionFont");
            CaptionFont.Serialize(node);
            node.PopNode();
        }

        public override bool Deserialize(IReadableNode node)
        {
            // The base gets the first chance at each node. Only nodes it does not handle reach the
            // switch below.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "DistanceCaptionVisible":
                    // Fields are assigned directly, bypassing Set, so loading raises no change
                    // notification. Returning false for unknown names lets the caller decide how
                    // to treat them.
                    _DistanceCaptionVisible = node.ReadBooleanElement();
                    break;
                case "DescriptionCaptionVisible":
                    _DescriptionCaptionVisible = node.ReadBooleanElement();
                    break;
                case "CaptionFont":
                    _CaptionFont = FontStyle.Deserialize(node);
                    break;
                default: return false;
            }

            return true;
        }

        #endregion
        #region PropertyGrid

        /// <summary>
        /// Replaces the inherited peak, connection-line and caption entries with groups specific to
        /// this plot, then hides or removes base entries that do not apply here.
        /// </summary>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // Read from the PeakGroup entry before it is hidden below. The nominal group takes
            // this position and the post-increment gives the bore pattern group the next one.
            var position = propertyDescriptors[PeakGroup].EditorProperties.Position;

            var nominalPeakGroup = new PropertyDescriptor("NominalPeak_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.NominalPeak"),
                Description = ResourceHelper.Get<BorepatternplotElement>(NominalPeak),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.NominalPeak", "PenMagazine.NominalValuePen")
                {
                    EntryType = EditorPropertyEntryType.AutoCollapsed,
                    PresenterType = typeof(PeakPropertyViewModel),
                    Position = position++
                }
            };
            propertyDescriptors.Add(nominalPeakGroup);

            // The positive and negative groups get no position of their own. They are shown as
            // children of compositeGroup below, where SortChildren = false keeps positive before
            // negative.
            var coloredPeakGroup = new PropertyDescriptor("PositivePeak_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.PositiveValuePeak"),
                Description = ResourceHelper.Get<BorepatternplotElement>(PositiveValuePeak),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.PositiveValuePeak", "PenMagazine.PositivePeakPen")
                {
                    EntryType = EditorPropertyEntryType.AutoCollapsed,
                    PresenterType = typeof(PeakPropertyViewModel),
                }
            };
            propertyDescriptors.Add(coloredPeakGroup);

            var negativePeakGroup = new PropertyDescriptor("NegativePeak_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.NegativeValuePeak"),
                Description = ResourceHelper.Get<BorepatternplotElement>(NegativeValuePeak),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.NegativeValuePeak", "PenMagazine.NegativePeakPen")
                {
                    EntryType = EditorPropertyEntryType.AutoCollapsed,
                    PresenterType = typeof(PeakPropertyViewModel),
                }
            };
            propertyDescriptors.Add(negativePeakGroup);

            var compositeGroup = new PropertyDescriptor("BorepatternPeak_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.BorepatternPeak_Group"),
                Description = ResourceHelper.Get<BorepatternplotElement>("BorepatternPeak_Group"),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(coloredPeakGroup.PropertyName,
                    negativePeakGroup.PropertyName)
                {
                    Position = position,
                    CollapseChildrenByDefault = false,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(compositeGroup);

            // Takes over the slot of the base ConnectionLineGroup, which is hidden further down,
            // and exposes only the connection line pen.
            var compositeConnectionLineGroup = new PropertyDescriptor("BorepatternConnectionLine_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.ConnectionLinePen"),
                Description = ResourceHelper.Get<BorepatternplotElement>(ConnectionLinePen),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.ConnectionLinePen")
                {
                    EntryType = EditorPropertyEntryType.GroupProperty,
                    PresenterType = typeof(GroupPropertyViewModel),
                    Position = propertyDescriptors[ConnectionLineGroup].EditorProperties.Position,
                    CollapseChildrenByDefault = true,
                    GroupProperty = "PenMagazine.ConnectionLinePen"
                }
            };
            propertyDescriptors.Add(compositeConnectionLineGroup);

            var compositeCaptionGroup = new PropertyDescriptor("Caption_Group")
            {
                Name = ResourceHelper.Get<BorepatternplotElement>("Prop.Caption_Group"),
                Description = ResourceHelper.Get<BorepatternplotElement>(nameof(CaptionFont)),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(CaptionFont), nameof(DescriptionCaptionVisible), nameof(DistanceCaptionVisible))
                {
                    Position = 100,
                    CollapseChildrenByDefault = true,
                    GroupProperty = nameof(CaptionFont),
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(compositeCaptionGroup);

            // Mirror and the caption group share position 100 in the property grid.
            propertyDescriptors[nameof(Mirror)].EditorProperties.Position = 100;
            propertyDescriptors[PeakGroup].IsVisible = false;
            propertyDescriptors[ConnectionLineGroup].IsVisible = false;
            propertyDescriptors[ConnectionLineColorSchemeGroup].IsVisible = false;
            propertyDescriptors[AxisScalingGroup].IsVisible = false;
            propertyDescriptors[CurveplotGuideLinesGroup].IsVisible = false;
            // ProjectionPlane is removed because Mirror chooses between the two supported planes.
            // Origin and segment-connection settings are removed as well, matching
            // SupportsSegmentConnection returning false.
            propertyDescriptors.Remove(nameof(ProjectionPlane));
            propertyDescriptors.Remove(nameof(LocationOfOrigin));
            propertyDescriptors.Remove(nameof(ConnectSegments));
            propertyDescriptors[NominalLineGroup].IsVisible = false;
        }
        #endregion
    }
}
