/*
 * Renders a pitch plot as a bar plot: each pitch point sits at its position on X, and its
 * deviation is drawn along Y, converted from radians to degrees when the current data's deviation
 * type is RAD. ProjectionRect is computed lazily from the points and tolerance limits, cached in
 * _ProjectionRect, and cleared on every OnChanged call. Computing it also records the X and Y
 * ranges in _MinX, _MaxX, _MinY and _MaxY, which DrawText and CalculateAutoScale read afterwards;
 * until then those fields keep the default rectangle's edges. On top of the base drawing, the
 * class draws tolerance, warning and suppression lines, triangle markers for extreme points, and
 * axis ticks with labels. It also adds an extreme-point property group and serializes the two
 * extreme-point settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Render element for pitch plots.
    /// <para>You can create instances of this class in the following ways:</para>
    /// <list type="bullet">
    /// <item>
    /// <description>only from the user interface of PiWeb Editor</description>
    /// </item>
    /// </list>
    /// <para>If a <see cref="T:Zenlelio.PiWeb.Report.Elements.PitchplotElement" /> object is inserted in a PDF report,
    /// it uses the following fallback hierarchy to pull in the necessary data.</para>
    /// <list type="number">
    /// <item>
    /// <description>Data as content of the element.</description>
    /// </item>
    /// </list>
    /// <para>If a <see cref="T:Zenlelio.PiWeb.Report.Elements.PitchplotElement" /> object is inserted in a PiWeb local workbook, it uses the following fallback hierarchy to pull in the
    /// necessary data.</para>
    /// <list type="number">
    /// <item>
    /// <description>Data as content of the element.</description>
    /// </item>
    /// </list>
    /// <para>See the overview topic for this element for a complete list of element properties.</para>
    /// </summary>
    [ToolboxVisible(true)]
    [TooltipHandler(typeof(PitchPlotElementTooltipProvider))]
    [Icon(typeof(PitchplotElement))]
    [I18NTooltip("Tooltip", typeof(PitchplotElement))]
    [I18NDescription("Description", typeof(PitchplotElement))]
    public sealed class PitchplotElement : BarplotElementBase<PitchPlot, PitchPoint, PitchGeometry>
    {
        /// <summary>
        /// Key of the brush for filling extreme points.
        /// </summary>
        private const string ExtremePointBrush = "ExtremePointBrush";

        /// <summary>
        /// Fallback projection when there is no data or the computed bounds are zero-sized or not
        /// finite: X from 1 to 12 and Y from -5 to 5 (WPF Rect takes x, y, width, height).
        /// </summary>
        private static readonly Rect DefaultProjectionRect = new Rect(1, -5, 11, 10);
        /// <summary>
        /// Localized caption drawn at the right end of the X axis; LabelingXAxis skips it when the
        /// resource resolves to an empty string.
        /// </summary>
        private static readonly string XText = ResourceHelper.Get(typeof(PitchplotElement), "Text.XAxis");

        /// <summary>
        /// <see cref="Rect"/> describing the necessary projection area for the given plot.
        /// </summary>
        private Rect _ProjectionRect;

        /// <summary>
        /// X range of measurement positions, written when ProjectionRect is computed from data and
        /// read by DrawText to place the axes.
        /// </summary>
        private double _MinX;
        private double _MaxX;

        /// <summary>
        /// Y range of plotted deviations and tolerance limits; _MinY is capped at 0 so the Y axis
        /// always reaches the zero line. DrawText and CalculateAutoScale both read these.
        /// </summary>
        private double _MinY;
        private double _MaxY;

        /// <summary>
        /// Fill the extreme points.
        /// </summary>
        private bool _ExtremePointsFilled;

        /// <summary>
        /// Size of the extreme point rendering.
        /// </summary>
        private UnitValue _ExtremePointsSize;

        /// <summary>
        /// Services go to the base class; this constructor only sets defaults for the projection
        /// cache and the extreme-point settings.
        /// </summary>
        public PitchplotElement(
            IInspectionPlanService inspectionPlanService,
            IRawDataAssetProvider<FormplotItem> formplotProvider,
            IDataBindingService dataBindingService)
            : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // Rect.Empty is the "not yet computed" marker that the ProjectionRect getter checks.
            _ProjectionRect = Rect.Empty;
            _MinX = DefaultProjectionRect.Left;
            _MaxX = DefaultProjectionRect.Right;
            _MinY = DefaultProjectionRect.Bottom;
            _MaxY = DefaultProjectionRect.Top;

            // Markers are filled and 2 mm in size by default, which matches the PropertyMetadata
            // default on ExtremePointsFilled.
            _ExtremePointsFilled = true;
            _ExtremePointsSize = new UnitValue(2, PageUnit.Mm);
            // The style is fixed to Step here, and AdjustProperties removes ToleranceStyle from
            // the editor so it cannot be changed.
            ToleranceStyle = BarplotToleranceStyle.Step;
        }

        /// <summary>
        /// <see cref="ProjectionRect"/>
        /// </summary>
        protected override Rect ProjectionRect
        {
            // The cached rectangle is built once and reused until OnChanged resets it to
            // Rect.Empty.
            get
            {
                // Rect.Empty is the cache sentinel, so any non-empty value, including the default
                // rectangle, counts as already computed.
                if (_ProjectionRect != Rect.Empty)
                {
                    return _ProjectionRect;
                }

                // Without data the default rectangle is cached and the min/max fields are left as
                // they were.
                if (Data == null)
                {
                    _ProjectionRect = DefaultProjectionRect;
                }
                else
                {
                    // Bounds cover every item in Data.Data, not only the current one, and include
                    // tolerance limits as well as deviations.
                    var (minX, minY, maxX, maxY) = CalculateBoundingRect();

                    var projectionWidth = maxX - minX;
                    var projectionHeight = maxY - minY;
                    // Widths are null when no non-null point exists, and zero when all positions
                    // or all Y values coincide; both cases fall back to the default rectangle.
                    if (projectionWidth != null && projectionHeight != null
                                                && Math.Abs(projectionWidth.Value) > 0
                                                && Math.Abs(projectionHeight.Value) > 0)
                    {
                        _ProjectionRect = new Rect(minX.Value, minY.Value, projectionWidth.Value,
                            projectionHeight.Value);
                        // Inflate adds a fifth of the size on each side. Example: positions 1..10
                        // and Y -0.02..0.03 give (1, -0.02, 9, 0.05), which grows to (-0.8, -0.03,
                        // 12.6, 0.07).
                        _ProjectionRect.Inflate(_ProjectionRect.Width / 5, _ProjectionRect.Height / 5);

                        // Extreme inputs can make the inflated size infinite or NaN, so the
                        // default rectangle replaces it in that case.
                        if (double.IsNaN(_ProjectionRect.Width) || double.IsNaN(_ProjectionRect.Height) ||
                            double.IsInfinity(_ProjectionRect.Width) || double.IsInfinity(_ProjectionRect.Height))
                        {
                            _ProjectionRect = DefaultProjectionRect;
                        }

                        // The range fields are set from the raw bounds even when the NaN guard
                        // above has chosen the default rectangle.
                        _MinX = minX.Value;
                        _MaxX = maxX.Value;
                        // Clamping to 0 keeps the zero line inside the Y axis when every value is
                        // positive.
                        _MinY = System.Math.Min(minY.Value, 0);
                        _MaxY = maxY.Value;
                    }
                    else
                    {
                        _ProjectionRect = DefaultProjectionRect;
                    }
                }

                return _ProjectionRect;
            }
        }

        /// <summary>
        /// Whether to fill the extreme points or not.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.ExtremePointsFilled", typeof(PitchplotElement))]
        [I18NDescription("ExtremePointsFilled", typeof(PitchplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = true)]
        public bool ExtremePointsFilled
        {
            get => _ExtremePointsFilled;
            set => Set(ref _ExtremePointsFilled, value);
        }

        /// <summary>
        /// Size of extreme value points.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.ExtremePointsSize", typeof(PitchplotElement))]
        [I18NDescription("ExtremePointsSize", typeof(PitchplotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public UnitValue ExtremePointsSize
        {
            get => _ExtremePointsSize;
            set => Set(ref _ExtremePointsSize, value);
        }

        /// <summary>
        /// Scans every point of every segment of every data item, ignoring segment visibility and
        /// filters, and returns all nulls when no non-null point is found.
        /// </summary>
        private (double? minX, double? minY, double? maxX, double? maxY) CalculateBoundingRect()
        {
            double? minX = null;
            double? maxX = null;
            double? minY = null;
            double? maxY = null;

            // Folds the position and any non-null limits into the running minimum. Example: value
            // null, position 0.02, upper 0.05, lower -0.05 gives -0.05.
            double CalculateMinimum(double? value, double position, double? upperLimit, double? lowerLimit)
            {
                var minLimit = position;
                minLimit = upperLimit != null ? System.Math.Min(minLimit, (double)upperLimit) : minLimit;
                minLimit = lowerLimit != null ? System.Math.Min(minLimit, (double)lowerLimit) : minLimit;
                return value != null ? System.Math.Min((double)value, minLimit) : minLimit;
            }

            // Mirror of CalculateMinimum that keeps the largest of the running maximum, the
            // position and the non-null limits.
            double CalculateMaximum(double? value, double position, double? upperLimit, double? lowerLimit)
            {
                var maxLimit = position;
                maxLimit = upperLimit != null ? System.Math.Max(maxLimit, (double)upperLimit) : maxLimit;
                maxLimit = lowerLimit != null ? System.Math.Max(maxLimit, (double)lowerLimit) : maxLimit;
                return value != null ? System.Math.Max((double)value, maxLimit) : maxLimit;
            }

            foreach (var item in Data.Data)
            {
                foreach (var line in item.Formplot.Data.Segments)
                {
                    foreach (var pitchPoint in line.Points)
                    {
                        // Null entries are skipped here so they do not affect the bounds.
                        if (pitchPoint == null)
                        {
                            continue;
                        }

                        // Position becomes X, and the deviation is applied along the unit Y
                        // direction, so value.Y equals the deviation.
                        var measurementPos = new Point3D(pitchPoint.Position, 0, 0);
                        Vector3D dir = new Vector3D(0, 1, 0);
                        var deviation = pitchPoint.Deviation;

                        // the deviation is stored using rad, process via scale transformation to grad or deg
                        if (Data.CurrentData.Formplot.Data.Actual.DeviationType == DeviationTypes.RAD)
                        {
                            // The unit check reads Data.CurrentData's deviation type and applies
                            // that conversion to the points of every item in the loop.
                            deviation = Angle.Rad2Deg(deviation);
                        }

                        // calculate plot point position
                        var value = measurementPos + (deviation * dir);

                        // When there is no tolerance, the lifted nullable arithmetic on the next
                        // two lines yields null limits, and the helpers then ignore them.
                        var tolerance = pitchPoint.GetTolerance();

                        // calculate upper and lower limit in view of sign
                        Point3D? upperLimit = measurementPos + tolerance?.Upper * dir;
                        Point3D? lowerLimit = measurementPos + tolerance?.Lower * dir;

                        // X bounds use only measurement positions; passing null limits makes the
                        // helpers compare the position alone.
                        minX = CalculateMinimum(minX, measurementPos.X, null, null);
                        maxX = CalculateMaximum(maxX, measurementPos.X, null, null);

                        // Y bounds take the deviation together with both tolerance limits, so the
                        // tolerance band stays inside the projection.
                        minY = CalculateMinimum(minY, value.Y, upperLimit?.Y, lowerLimit?.Y);
                        maxY = CalculateMaximum(maxY, value.Y, upperLimit?.Y, lowerLimit?.Y);
                    }
                }
            }

            return (minX, minY, maxX, maxY);
        }

        /// <summary>
        /// <see cref="GetScaling"/>
        /// </summary>
        /// <returns></returns>
        protected override Point GetScaling()
        {
            // A zero-sized projection would divide by zero in the ratios below, so no stretching
            // is applied.
            if (ProjectionRect.Height.IsEqualTo(0) || ProjectionRect.Width.IsEqualTo(0))
            {
                return new Point(1.0, 1.0);
            }

            // Returns the factor that stretches one axis so the projection's aspect ratio matches
            // the viewport's.
            var viewArea = GetViewportArea();
            var viewRatio = System.Math.Abs(viewArea.Size.Width / viewArea.Size.Height);
            var projectionRatio = System.Math.Abs(ProjectionRect.Width / ProjectionRect.Height);
            // Example: a 200x100 viewport (ratio 2) with a projection of ratio 1 returns (2, 1).
            if (viewRatio.IsGreaterThan(projectionRatio, 1e-12))
            {
                return new Point(viewRatio / projectionRatio, 1.0);
            }

            // Example: a viewport ratio of 2 with a projection of ratio 180 returns (1, 90), which
            // stretches Y.
            var scaling = projectionRatio / viewRatio;

            return new Point(1.0, scaling);
        }

        /// <summary>
        /// <see cref="InitializePenMagazine"/>
        /// </summary>
        protected override void InitializePenMagazine()
        {
            // Adds a red extreme-point brush with legend text, then hides the base plane pen, the
            // not-evaluated line pen and that pen's legend entry.
            base.InitializePenMagazine();
            PenMagazine.CreateBrush(ExtremePointBrush, new BrushStyle(Colors.Red), typeof(PitchplotElement),
                WellKnownCategories.General);
            PenMagazine.SetLegendText(ExtremePointBrush, ResourceHelper.Get<PitchplotElement>("ExtremePointBrush_LegendText"));
            PenMagazine.SetVisibility(BasePlanePen, false);
            PenMagazine.SetVisibility(NotEvaluatedLinePen, false);
            PenMagazine.SetLegendVisibility(NotEvaluatedLinePen, false);
        }

        /// <summary>
        /// <see cref="CalculateAutoScale"/>
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        internal protected override double CalculateAutoScale(int status)
        {
            // The base result wins unless it is NaN; only then does this pitch-specific fallback
            // apply.
            var value = base.CalculateAutoScale(status);
            if (!double.IsNaN(value))
            {
                return value;
            }

            // With no current data there is nothing to fit, so the scale stays at 1.
            if (Data?.CurrentData == null)
            {
                return 1;
            }

            // Relies on _MinY and _MaxY computed by ProjectionRect. When either is non-zero, the
            // scale is 0.9 divided by the inherited ProjectionScaling, then rounded.
            if (System.Math.Max(System.Math.Abs(_MinY), System.Math.Abs(_MaxY))
                .IsGreaterThan(0, 1e-12))
            {
                return PlotBaseHelper.RoundValue(0.9 / ProjectionScaling);
            }

            // All deviations at zero within 1e-12 leave the scale at 1.
            return 1;
        }

        /// <summary>
        /// <see cref="CreatePlotPoints"/>
        /// </summary>
        /// <returns></returns>
        protected override DirPoint<PitchPoint, PitchGeometry>[] CreatePlotPoints(int filterStatus)
        {
            // With no current data an empty array is returned, so callers can iterate without a
            // null check.
            if (Data?.CurrentData == null)
            {
                return new DirPoint<PitchPoint, PitchGeometry>[]{};
            }

            var result = new List<DirPoint<PitchPoint, PitchGeometry>>();
            var dir = new Vector3D(0, 1, 0);
            // Unlike the bounding scan, only the current item's visible segments and the points
            // that pass the status filter are used.
            foreach (var line in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
            {
                foreach (var pitchPoint in line.Points)
                {
                    if (!pitchPoint.CheckFilter(filterStatus))
                    {
                        continue;
                    }

                    // The converted deviation sets the direction vector and the stored value.
                    // GetToleranceUsage and GetDirPointType get the stored, unconverted
                    // pitchPoint.Deviation.
                    var deviation = pitchPoint.Deviation;

                    // the deviation is stored using rad, process via scale transformation to grad or deg
                    if (Data.CurrentData.Formplot.Data.Actual.DeviationType == DeviationTypes.RAD)
                    {
                        deviation = Angle.Rad2Deg(deviation);
                    }

                    var measurementPos = new Point3D(pitchPoint.Position, 0, 0);
                    var plotPoint = new DirPoint<PitchPoint, PitchGeometry>(measurementPos, dir * deviation, pitchPoint,
                        deviation, GetToleranceUsage(pitchPoint, pitchPoint.Deviation),
                        GetDirPointType(pitchPoint, pitchPoint.Deviation));

                    result.Add(plotPoint);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// <see cref="DrawText"/>
        /// </summary>
        /// <param name="g3"></param>
        /// <param name="dc"></param>
        protected override void DrawText(ThreeDGraphics g3, DrawingContext dc)
        {
            // Draws the base text first, then the axes and their labels from the ranges that
            // ProjectionRect recorded.
            base.DrawText(g3, dc);

            var minX = _MinX;
            var maxX = _MaxX;
            // Y limits are divided by Scaling here; the tick loop in LabelingYAxis multiplies by
            // Scaling again when it places each tick.
            var minY = _MinY / Scaling;
            var maxY = _MaxY / Scaling;


            // Axis ends are offset by HalfWidth, the same offset the suppression lines use around
            // each position, so the axes run from the outer edge of the first bar to the last.
            var origin = new Point3D(minX, 0, 0) - HalfWidth;
            var xAxisEnd = new Point3D(maxX, 0, 0) + HalfWidth;
            var yAxisStart = new Point3D(minX, minY, 0) - HalfWidth;
            var yAxisEnd = new Point3D(minX, maxY, 0) - HalfWidth;

            var pen = PenMagazine.GetPen(AxisPen);

            // The X axis is extended 2 paper units past its end. The Y axis is drawn as two lines
            // from the origin, to the bottom and to the top, each extended 2 paper units.
            if (BaseGridVisible)
            {
                var axisStart = g3.TransformToPaper(origin);

                // origin at xAxisEnd
                var axisEnd = g3.TransformToPaper(xAxisEnd);
                axisEnd = new Point(axisEnd.X + 2, axisEnd.Y);
                dc.DrawLine(pen, axisStart, axisEnd);

                // origin at yAxisStart
                axisEnd = g3.TransformToPaper(new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisStart - origin)
                    .PerformErrorScaling(Scaling));
                axisEnd = new Point(axisEnd.X, axisEnd.Y + 2);
                dc.DrawLine(pen, axisStart, axisEnd);

                // origin at yAxisEnd
                axisEnd = g3.TransformToPaper(new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisEnd - origin).PerformErrorScaling(Scaling));
                axisEnd = new Point(axisEnd.X, axisEnd.Y - 2);
                dc.DrawLine(pen, axisStart, axisEnd);
            }

            // Tick labels need both current data and AxisTextVisible; the grid lines above do not.
            if (Data?.CurrentData == null || !AxisTextVisible)
            {
                return;
            }

            LabelingXAxis(g3, dc, origin, xAxisEnd, maxX, minX, pen);
            LabelingYAxis(g3, dc, origin, yAxisStart, yAxisEnd, maxY, minY, minX, pen);
        }

        /// <summary>
        /// Places Y ticks at rounded steps between startY and endY, then writes the unit caption
        /// and the ordinate text above the top of the axis.
        /// </summary>
        private void LabelingYAxis(ThreeDGraphics g3, DrawingContext dc, Point3D origin, Point3D yAxisStart,
            Point3D yAxisEnd, double endY, double startY, double startX, Pen pen)
        {
            var axisStart = g3.TransformToPaper(
                new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisStart - origin).PerformErrorScaling(Scaling));
            var axisEnd = g3.TransformToPaper(
                new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisEnd - origin).PerformErrorScaling(Scaling));

            // The axis length on paper sets the tick density: about one tick per 10 paper units of
            // axis.
            var lengthInPixels = (axisStart - axisEnd).Length;
            var text = UnitConverter.DestinationUnitAsString;

            var diff = endY - startY;
            if (diff.IsGreaterThan(0, 1e-12))
            {
                // Example: a range of 0.07 over 70 paper units gives a raw step of 0.01 before
                // RoundValue.
                var roundToValue = PlotBaseHelper.RoundValue(diff * 10 / lengthInPixels);
                // The int cast truncates toward zero, so the first tick can fall inside the range
                // rather than below it. Example: -0.034 with step 0.01 gives -0.03.
                var startVal = ((int)(startY / roundToValue)) * roundToValue;
                var endVal = (int)(endY / roundToValue) * roundToValue;
                // Adding half a step to the end keeps the last tick despite floating-point drift.
                // Example: from -0.03 to 0.05 with step 0.01 draws 9 ticks.
                for (var i = startVal; i.IsLessThan(endVal + roundToValue / 2, 1e-12); i += roundToValue)
                {
                    var p = new Point3D(startX, i * Scaling, 0) - HalfWidth;
                    var axisPos = g3.TransformToPaper(p);

                    dc.DrawLine(pen, axisPos, new Point(axisPos.X - 1.5, axisPos.Y));

                    var stringBuilder = new System.Text.StringBuilder("");
                    // Length units use the length formatter. Angles are written as an explicit "-
                    // " sign followed by the absolute value, with the degree-minute-second flag
                    // set only for that destination unit.
                    if (UnitConverter.TypeOfMeasure == TypeOfMeasure.Length)
                    {
                        stringBuilder.Append(FormatUnitOfLengthPlotValue(i, false, -1, false));
                    }
                    else
                    {
                        if (System.Math.Sign(i) < 0)
                        {
                            stringBuilder.Append("- ");
                        }

                        stringBuilder.Append(
                            UnitConverter.TypeOfDestinationUnit != TypeOfMeasureUnit.AngleAsDegreeMinuteSecond
                                ? FormatPlotValueWithUnitConverter(System.Math.Abs(i), UnitConverter.TypeOfSourceUnit,
                                    false, -1, false)
                                : FormatPlotValueWithUnitConverter(System.Math.Abs(i), UnitConverter.TypeOfSourceUnit,
                                    true, -1, false));
                    }


                    var label = AxisTextFont.CreateFormattedText(stringBuilder.ToString());
                    label.TextAlignment = TextAlignment.Right;
                    // The label is right-aligned and offset 1 unit past the 1.5-unit tick, so its
                    // text ends left of the tick mark, centred vertically on it.
                    dc.DrawText(label,
                        new Point(axisPos.X - 1.5 - 1, axisPos.Y - (label.Height / 2)));
                }
            }

            // The unit caption sits above the top of the axis, shifted left by half its width and
            // raised by 1.5 times its height.
            if (!string.IsNullOrEmpty(text))
            {
                var labelText = AxisTextFont.CreateFormattedText(text);

                var axisPos = g3.TransformToPaper(new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisEnd - origin)
                    .PerformErrorScaling(Scaling));
                axisPos = new Point(axisPos.X - 1.5 - 1 - (labelText.Width / 2),
                    axisPos.Y - (1.5 * labelText.Height));
                dc.DrawText(labelText, axisPos);
            }

            // The ordinate text goes to the right of the axis top at the same height, with system
            // variables resolved first.
            if (!string.IsNullOrEmpty(Ordinate))
            {
                var labelText = AxisTextFont.CreateFormattedText(ResolveSystemVariable(Ordinate));

                var axisPos = g3.TransformToPaper(new DirPoint<PitchPoint, PitchGeometry>(origin, yAxisEnd - origin)
                    .PerformErrorScaling(Scaling));
                axisPos = new Point(axisPos.X + 1.5 + (labelText.Width / 2),
                    axisPos.Y - (1.5 * labelText.Height));
                dc.DrawText(labelText, axisPos);
            }
        }

        /// <summary>
        /// Places integer-stepped X ticks with culture-formatted labels, then adds the fixed
        /// caption and the abscissa text near the axis end.
        /// </summary>
        private void LabelingXAxis(ThreeDGraphics g3, DrawingContext dc, Point3D origin, Point3D xAxisEnd, double endX,
            double startX, Pen pen)
        {
            var pixelAxisStart = g3.TransformToPaper(origin);
            var pixelAxisEnd = g3.TransformToPaper(xAxisEnd);
            var lengthInPixels = (pixelAxisStart - pixelAxisEnd).Length;

            var diff = endX - startX;
            // A zero or negative range returns here, which also skips the caption and abscissa
            // labels below.
            if (!diff.IsGreaterThan(0, 1e-12))
            {
                return;
            }

            // Aims for about one tick per 20 paper units; Ceiling keeps the step a whole number.
            // Example: a range of 11 over 110 units gives step 2.
            var roundToValue = System.Math.Ceiling(PlotBaseHelper.RoundValueToNearest(diff * 20 / lengthInPixels));
            // The first tick is the first multiple of the step at or after startX. Example: startX
            // 1 with step 2 gives 2, 4, … 12.
            var startVal = System.Math.Ceiling(startX / roundToValue) * roundToValue;

            while (startVal.IsLessThanOrEqualTo(endX, 1e-12))
            {
                var axisPos = g3.TransformToPaper(new Point3D(startVal, 0, 0));
                dc.DrawLine(pen, axisPos, new Point(axisPos.X, axisPos.Y + 1.5));

                // Tick numbers are formatted with the UI culture, so the decimal separator follows
                // the user's locale.
                var label = AxisTextFont.CreateFormattedText(startVal.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                label.TextAlignment = TextAlignment.Center;
                dc.DrawText(label, new Point(axisPos.X, axisPos.Y + 1.5 + 1));

                startVal += roundToValue;
            }

            if (!string.IsNullOrEmpty(XText))
            {
                var label = AxisTextFont.CreateFormattedText(XText);
                var axisPos = g3.TransformToPaper(xAxisEnd);
                // The caption's X is capped at the element width in millimetres so it does not
                // start beyond the element's edge.
                axisPos = new Point(Math.Min(axisPos.X, Transform.Size.Width.AsMm), axisPos.Y);
                axisPos = new Point(axisPos.X, axisPos.Y + 1.5 + 1);
                dc.DrawText(label, axisPos);
            }

            if (!string.IsNullOrEmpty(Abscissa))
            {
                var labelText = AxisTextFont.CreateFormattedText(ResolveSystemVariable(Abscissa));

                var axisPos = g3.TransformToPaper(xAxisEnd);
                axisPos = new Point(Math.Min(axisPos.X, Transform.Size.Width.AsMm), axisPos.Y);
                // The abscissa text is drawn 2 units above the axis end, and the caption below it.
                axisPos = new Point(axisPos.X, axisPos.Y - 2);
                dc.DrawText(labelText, axisPos);
            }
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.DrawTolerances"/>
        /// </summary>
        /// <param name="g3"></param>
        /// <param name="dc"></param>
        /// <param name="plotPoints"></param>
        protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc, DirPoint<PitchPoint, PitchGeometry>[] plotPoints)
        {
            // Draws warning-limit lines, then tolerance lines, then one suppression line above and
            // one below the zero line across the visible positions.
            if (Data?.CurrentData == null)
            {
                return;
            }

            var toleranceLines = new List<List<Point>>();
            var warnLevelLines = new List<List<Point>>();
            var dir = new Vector3D(0, 1, 0);
            // Only the current item's visible segments are used, and points are not filtered by
            // status here.
            foreach (var pitchPoint in Data.CurrentData.Formplot.Data.Segments
                .Where(IsSegmentVisible)
                .SelectMany(segment => segment.Points))
            {
                var measurementPos = new Point3D(pitchPoint.Position, 0, 0);

                // Both limits are converted with the same radian check as the deviations, so the
                // lines match the plotted bars.
                foreach (var tolerance in new[] { pitchPoint.GetTolerance()?.Upper, pitchPoint.GetTolerance()?.Lower })
                {
                    if (tolerance != null)
                    {
                        var value = (double)tolerance;

                        // the deviation is stored using rad, process via scale transformation to grad or deg
                        if (Data.CurrentData.Formplot.Data.Actual.DeviationType == DeviationTypes.RAD)
                        {
                            value = Angle.Rad2Deg(value);
                        }

                        AddToleranceLines(toleranceLines, g3, dir, default, measurementPos, value);
                    }
                }

                // Warning limits are gathered into their own line list so they can be drawn with a
                // separate pen.
                var warnLevel = pitchPoint.GetWarningLimit();
                if (warnLevel != null)
                {
                    foreach (var dist in new[] { warnLevel?.Upper, warnLevel?.Lower })
                    {
                        if (dist != null)
                        {
                            var value = (double)dist;
                            if (Data.CurrentData.Formplot.Data.Actual.DeviationType == DeviationTypes.RAD)
                            {
                                value = Angle.Rad2Deg(value);
                            }

                            AddToleranceLines(warnLevelLines, g3, dir, default, measurementPos, value);
                        }
                    }
                }
            }

            // Warning lines are drawn first, so tolerance lines drawn afterwards appear on top
            // where they overlap.
            if (!warnLevelLines.IsEmpty())
            {
                DrawToleranceLines(warnLevelLines, dc, PenMagazine.GetPen(WarnLevelPen));
            }

            if (!toleranceLines.IsEmpty())
            {
                DrawToleranceLines(toleranceLines, dc, PenMagazine.GetPen(TolerancesPen));
            }

            // Runs once for +SuppressionLevel and once for -SuppressionLevel along Y.
            foreach (var sign in new[] { new Vector3D(0, 1, 0), new Vector3D(0, -1, 0) })
            {
                DirPoint<PitchPoint, PitchGeometry> start = DirPoint<PitchPoint, PitchGeometry>.Empty,
                    end = DirPoint<PitchPoint, PitchGeometry>.Empty;
                foreach (var line in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
                {
                    foreach (var pitchPoint in line.Points)
                    {
                        var measurementPos = new Point3D(pitchPoint.Position, 0, 0);

                        // The start is taken from the first visible point and the end from the
                        // last in iteration order, each widened by HalfWidth; these need not be
                        // the smallest and largest positions.
                        if (start == DirPoint<PitchPoint, PitchGeometry>.Empty)
                        {
                            start = new DirPoint<PitchPoint, PitchGeometry>(measurementPos - HalfWidth,
                                sign * SuppressionLevel);
                        }

                        end = new DirPoint<PitchPoint, PitchGeometry>(measurementPos + HalfWidth,
                            (sign * SuppressionLevel));
                    }
                }

                // With no visible points there is nothing to span, so that sign is skipped.
                if (start == DirPoint<PitchPoint, PitchGeometry>.Empty || end == DirPoint<PitchPoint, PitchGeometry>.Empty)
                {
                    continue;
                }

                // Error scaling is applied before projecting to paper, the same as for the Y axis
                // ends.
                var startPoint = g3.TransformToPaper(start.PerformErrorScaling(Scaling));
                var endPoint = g3.TransformToPaper(end.PerformErrorScaling(Scaling));
                dc.DrawLine(PenMagazine.GetPen(SuppressionLevelPen), startPoint, endPoint);
            }
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.MarkExtremePoints"/>
        /// </summary>
        protected override void MarkExtremePoints(ThreeDGraphics g3, DrawingContext dc)
        {
            // Draws a triangle marker at each cached extreme point, pointing according to the sign
            // of its direction.
            if (!ShowExtremePoints)
            {
                return;
            }

            var extremePoints = CachedExtremePoints;
            if (extremePoints == null)
            {
                return;
            }

            var extremePoint = new Peak(PeakType.Triangle, _ExtremePointsSize, _ExtremePointsFilled);
            var extremePointMarkPen = new Pen(PenMagazine.GetBrush(ExtremePointBrush), 0.26458333333333334);

            foreach (var point in extremePoints)
            {
                // Empty entries in the cached array are skipped rather than drawn at the origin.
                if (point == DirPoint<PitchPoint, PitchGeometry>.Empty)
                {
                    continue;
                }

                var paperPosition = g3.TransformToPaper(point.PerformErrorScaling(Scaling));
                // Rotation is about the marker's own paper position, so a 180° turn flips it in
                // place.
                var rotate = new RotateTransform(0, paperPosition.X, paperPosition.Y);
                var dir = point.Direction;

                // positive direction => flip 180 degree
                if (dir.Y.IsGreaterThan(0, 1e-12))
                {
                    rotate.Angle = 180;
                    paperPosition.Y = paperPosition.Y + 2 * extremePoint.Size.AsMm;
                }
                else
                {
                    paperPosition.Y = paperPosition.Y + 2 * extremePoint.Size.AsMm;
                }

                // Push and Pop enclose only this marker, so the rotation does not carry over to
                // later drawing.
                dc.PushTransform(rotate);
                extremePoint.DrawPeak(extremePointMarkPen, dc, paperPosition);
                dc.Pop();
            }
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.AdjustProperties"/>
        /// </summary>
        /// <param name="propertyDescriptors"></param>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            // Replaces the extreme-point editor with a collapsible group of show flag, brush, size
            // and fill. It takes its position from the existing ExtremePointsGroup descriptor,
            // which must exist.
            base.AdjustProperties(propertyDescriptors);

            var descriptor = new PropertyDescriptor("PitchplotExtremePoints_Group")
            {
                Name = ResourceHelper.Get<FormplotBase>("Prop.ExtremePoints_Group"),
                Description = ResourceHelper.Get<FormplotBase>("ShowExtremePoints"),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(
                    nameof(ShowExtremePoints),
                    nameof(PenMagazine) + "." + nameof(ExtremePointBrush),
                    nameof(ExtremePointsSize),
                    nameof(ExtremePointsFilled))
                {
                    Position = propertyDescriptors[ExtremePointsGroup].EditorProperties.Position,
                    GroupProperty = nameof(ShowExtremePoints),
                    CollapseChildrenByDefault = true,
                    SortChildren = false
                }
            };

            // The new group uses ShowExtremePoints as its toggle, and its children keep the listed
            // order because SortChildren is false.
            propertyDescriptors.Add(descriptor);

            // Pitchplot plotting style is always step
            propertyDescriptors.Remove(nameof(ToleranceStyle));

            // The nominal line is hidden from the editor for this element.
            propertyDescriptors[nameof(NominalLineVisible)].IsVisible = false;
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.Serialize"/>
        /// </summary>
        /// <param name="node"></param>
        public override void Serialize(IWritableNode node)
        {
            // Base properties are written first; the element names here must match the cases in
            // Deserialize.
            base.Serialize(node);

            node.WriteBooleanElement("ExtremePointsFilled", ExtremePointsFilled);
            node.WriteSerializableElement("ExtremePointsSize", ExtremePointsSize);
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.Deserialize"/>
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override bool Deserialize(IReadableNode node)
        {
            // The base gets the first chance at each node; a node it does not handle falls through
            // to the two extreme-point settings.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "ExtremePointsFilled":
                    // Fields are assigned directly rather than through the property setters, which
                    // skips Set.
                    _ExtremePointsFilled = node.ReadBooleanElement();
                    return true;
                case "ExtremePointsSize":
                    _ExtremePointsSize = node.ReadSerializableElement<UnitValue>();
                    return true;
                // Returning false tells the caller this node name is not recognised.
                default:
                    return false;
            }
        }

        /// <summary>
        /// <see cref="BarplotElementBase{T,P,G}.OnChanged"/>
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // The cache is cleared before the base call, so any code that base.OnChanged runs and
            // that reads ProjectionRect gets fresh bounds.
            _ProjectionRect = Rect.Empty;
            base.OnChanged(propertyName);
        }
    }
}
