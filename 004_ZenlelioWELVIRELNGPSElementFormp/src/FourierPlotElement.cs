/*
 * Draws a Fourier spectrum as a bar chart: each point's harmonic number sets the x position and
 * its amplitude sets the bar height, on a linear or base-10 logarithmic y axis. The ProjectionRect
 * getter computes the data bounds from all loaded data and caches them, together with the _MinX,
 * _MaxX, _MaxY, _LogMin and _LogMax fields. CreatePlotPoints, DrawText, DrawTolerances and the
 * marker code read those fields, so until the getter has run on data they hold the defaults set in
 * the constructor. OnChanged clears the cache on every property change. In log mode each y value
 * is stored as log10(value) minus _LogMin and placed on an offset of _LogMin, so every bar starts
 * at the bottom of the axis.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots;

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
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

/// <summary>
/// Bar plot element for FourierPoint values that carry no geometry (EmptyGeometry). The attributes
/// register it in the toolbox and attach a tooltip provider.
/// </summary>
[ToolboxVisible(true)]
[Icon(typeof(FourierplotElement))]
[I18NTooltip("Tooltip", typeof(FourierplotElement))]
[I18NDescription("Description", typeof(FourierplotElement))]
[TooltipHandler(typeof(FourierPlotElementTooltipProvider))]
public class FourierplotElement : BarplotElementBase<FourierPlot, FourierPoint, EmptyGeometry>
{
    #region Constructor
    /// <summary>
    /// Leaves the cache at Rect.Empty so that the first read of ProjectionRect computes it. The
    /// axis fields come from DefaultProjectionRect: _MinX 0, _MaxX 20, _MaxY -0.1 (its Top),
    /// _LogMin log10(0.1) = -1 and _LogMax log10(10.0) = 1.
    /// </summary>
    public FourierplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
        : base(inspectionPlanService, formplotProvider, dataBindingService)
    {
        this._ProjectionRect = Rect.Empty;
        this._MinX = DefaultProjectionRect.Left;
        this._MaxX = DefaultProjectionRect.Right;
        this._MaxY = DefaultProjectionRect.Top;
        this._LogMin = Math.Log10(Math.Abs(DefaultProjectionRect.Top));
        this._LogMax = Math.Log10(DefaultProjectionRect.Bottom);
    }
    #endregion

    #region Members
    /// <summary>
    /// Rect(x, y, width, height) spans x 0..20 and y -0.1..10.0, so Top is -0.1 and Bottom is 10.0.
    /// </summary>
    private static readonly Rect DefaultProjectionRect = new(0, -0.1, 20.0, 10.1);
    private bool _YAxisLogarithmic;
    private Rect _ProjectionRect;
    private double _MinX;
    private double _MaxX;
    private double _MaxY;
    private double _LogMin;
    private double _LogMax;
    #endregion

    #region Properties

    /// <summary>
    /// Returns the data area in plot units, padded on every side. Data bounds are recomputed only
    /// after the cache has been reset.
    /// </summary>
    protected override Rect ProjectionRect
    {
        get
        {
            // Rect.Empty marks the cache as invalid; the constructor and OnChanged both reset it
            // to that value.
            if (this._ProjectionRect != Rect.Empty)
                return this._ProjectionRect;

            if (this.Data == null)
            {
                if (!this.YAxisLogarithmic)
                {
                    this._ProjectionRect = DefaultProjectionRect;
                }
                else
                {
                    // Log variant of the default: ceil(log10(0.1)) = -1 and floor(log10(10.0)) = 1
                    // give a rect from y -1 with height 2.
                    double left = DefaultProjectionRect.Left;
                    double right = DefaultProjectionRect.Right;
                    double top = Math.Ceiling(Math.Log10(Math.Abs(DefaultProjectionRect.Top)));
                    double start = Math.Floor(Math.Log10(DefaultProjectionRect.Bottom));
                    this._ProjectionRect = new Rect(left, top, right - left, start - top);
                }
                // Pads by one fifteenth of each dimension on every side; for the linear default
                // that is 20/15 ≈ 1.33 in x and 10.1/15 ≈ 0.67 in y.
                this._ProjectionRect.Inflate(this._ProjectionRect.Width / 15.0, this._ProjectionRect.Height / 15.0);
            }
            else
            {
                (double? leftCalc, double? top, double? rightCalc, double? bottom) = this.CalculateBoundingRect();

                // Bounds come from every loaded data set. Harmonics below 1 and negative
                // amplitudes abort with ArgumentException, so callers reading this property must
                // expect it to throw on such data.
                if (leftCalc.IsLessThan(1) || rightCalc.IsLessThan(1))
                    throw new ArgumentException("Number of harmonics of Fourierplot should be equal or greater 1.");
                if (top.IsLessThan(0) || bottom.IsLessThan(0))
                    throw new ArgumentException("Amplitudes of Fourierplot should be positive.");
                if (leftCalc.HasValue && top.HasValue && rightCalc.HasValue && bottom.HasValue)
                {
                    // The warning factor defaults to 0.75. _LogMin is taken from the smallest
                    // amplitude times that factor, so the lowest warning line still lies inside
                    // the axis. Example: top 0.02 with factor 0.75 gives log10(0.015) ≈ -1.82. A
                    // maximum amplitude of 0 gives _LogMax 2.
                    double tol = this.Data.CurrentData.Formplot.Data.Tolerance?.WarningLevel ?? 0.75;
                    this._LogMin = !top.IsEqualTo(0.0) ? Math.Log10(top.Value * tol) : 0.0;
                    this._LogMax = !bottom.IsEqualTo(0.0) ? Math.Log10(bottom.Value) : 2.0;

                    // Ensure positive ProjectionRect (logarithmic axis scaling may lead to negative height)
                    if (this._LogMax.IsEqualTo(this._LogMin))
                        this._LogMax = this._LogMin + 1;

                    // Ensure positive height
                    if (bottom.IsEqualTo(0.0))
                        bottom = 2;

                    double? width = rightCalc - leftCalc;
                    double? height = rightCalc - leftCalc;

                    // Ensure non-zero width
                    if (height.IsLessThanOrEqualTo(0.0))
                    {
                        // Example: when every point sits at harmonic 5, the span is 0, so x
                        // restarts at 1 with width 5, covering 1..6.
                        leftCalc = 1;
                        width = rightCalc;
                    }

                    // Linear mode spans 0 to the largest amplitude. Log mode spans _LogMin to
                    // _LogMax in log10 units.
                    this._ProjectionRect = !this.YAxisLogarithmic 
                        ? new Rect(leftCalc.Value, 0, width.Value, bottom.Value) 
                        : new Rect(leftCalc.Value, this._LogMin, width.Value, this._LogMax - this._LogMin);

                    // A zero warning factor or zero amplitude makes Log10 return negative
                    // infinity, and the resulting non-finite or empty rect falls back to the
                    // default.
                    if (double.IsNaN(this._ProjectionRect.Width) || double.IsNaN(this._ProjectionRect.Height) || double.IsInfinity(this._ProjectionRect.Width) || double.IsInfinity(this._ProjectionRect.Height) || this._ProjectionRect.IsEmpty)
                        this._ProjectionRect = DefaultProjectionRect;
                }
                else
                {
                    // Only some bounds are known here, for example when log mode skipped every
                    // non-positive amplitude for top. A missing x side gets width 20 and a missing
                    // y side gets height 2.
                    this._ProjectionRect = new Rect(leftCalc ?? 0, top ?? 0, (!leftCalc.HasValue || !rightCalc.HasValue) ? 20.0 : rightCalc.Value - leftCalc.Value, (!top.HasValue || !bottom.HasValue) ? 2.0 : (bottom - top).Value);
                }

                // Remember coordinates before Rect.Inflate()
                this._MinX = leftCalc ?? 0;
                // These keep the unpadded data bounds. DrawText uses them to draw the axes exactly
                // from the first to the last harmonic and up to the largest amplitude.
                this._MaxX = rightCalc ?? 0;
                this._MaxY = bottom ?? 0;

                // Re-reading the property returns the field just assigned, because it is no longer
                // Rect.Empty. The x padding is at least 0.75; for a span of 1..5 (width 4), 4/15 ≈
                // 0.27 is replaced by 0.75.
                double dx = this.ProjectionRect.Width / 15.0;
                this._ProjectionRect.Inflate(dx.IsGreaterThan(0.75) ? dx : 0.75, this._ProjectionRect.Height / 15.0);
            }
            return this._ProjectionRect;
        }
    }

    /// <summary>
    /// Scans every point of every data set and segment, not only the current one, and skips null
    /// points. It returns the minimum and maximum harmonic and amplitude, or nulls if no point
    /// exists. In log mode the minimum (top) ignores amplitudes that are not positive, while the
    /// maximum (bottom) still includes them.
    /// </summary>
    private (double? left, double? top, double? right, double? bottom) CalculateBoundingRect()
    {
        double? left = null;
        double? right = null;
        double? top = null;
        double? bottom = null;
        foreach (GenericFormplotData<FourierPlot, FourierPoint, EmptyGeometry> data in this.Data.Data)
        {
            foreach (Segment<FourierPoint, EmptyGeometry> segment in data.Formplot.Data.Segments)
            {
                foreach (FourierPoint point in segment.Points)
                {
                    if (point == null) 
                        continue;

                    var harmonicPosition = new Point3D(point.Harmonic, 0, 0);
                    Vector3D up = new(0, 1, 0);
                    Point3D end = harmonicPosition + (point.Amplitude * up);
                    left = left.HasValue ? Math.Min(left.Value, harmonicPosition.X) : harmonicPosition.X;
                    right = right.HasValue ? Math.Max(right.Value, harmonicPosition.X) : harmonicPosition.X;
                    if (!this.YAxisLogarithmic || end.Y.IsGreaterThan(0.0))
                        top = top.HasValue ? Math.Min(top.Value, end.Y) : end.Y;
                    bottom = bottom.HasValue ? Math.Max(bottom.Value, end.Y) : end.Y;
                }
            }
        }

        return (left, top, right, bottom);
    }

    /// <summary>
    /// Not a style property. Changing it refreshes the editor, since AdjustProperties shows a
    /// different set of properties for each state.
    /// </summary>
    [Style(false)]
    [I18NName("Prop.YAxisLogarithmic", typeof(FourierplotElement))]
    [I18NDescription("YAxisLogarithmic", typeof(FourierplotElement))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty(RefreshEditorOnChange = true)]
    public bool YAxisLogarithmic
    {
        get { return this._YAxisLogarithmic; }
        // OnChanged reacts to this property's name by hiding the formplot scale when it becomes
        // true.
        set { this.Set(ref this._YAxisLogarithmic, value); }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Keeps the base result unless it is NaN. Log mode, missing data, or a largest amplitude of 0
    /// or less then fall back to 1.0; otherwise the scale is 0.9 divided by ProjectionScaling,
    /// rounded by RoundValue.
    /// </summary>
    protected internal override double CalculateAutoScale(int status)
    {
        double scaling = base.CalculateAutoScale(status);
        if (!double.IsNaN(scaling))
            return scaling;

        return this.YAxisLogarithmic || this.Data?.CurrentData == null || this._MaxY.IsLessThanOrEqualTo(0.0) ? 1.0 : PlotBaseHelper.RoundValue(0.9 / ProjectionScaling);
    }

    /// <summary>
    /// Stretches one axis so the projection's aspect ratio matches the viewport. Example: a
    /// viewport ratio of 3 and a projection ratio of 2 give (1.5, 1). A zero-sized projection
    /// returns (1, 1) rather than dividing by zero.
    /// </summary>
    protected override Point GetScaling()
    {
        if (this.ProjectionRect.Height.IsEqualTo(0.0) || this.ProjectionRect.Width.IsEqualTo(0.0))
            return new Point(1.0, 1.0);

        Rect viewPortArea = this.GetViewportArea();
        double viewPortRatio = Math.Abs(viewPortArea.Size.Width / viewPortArea.Size.Height);
        double projRatio = Math.Abs(this.ProjectionRect.Width / this.ProjectionRect.Height);
        return viewPortRatio.IsGreaterThan(projRatio) ? new Point(viewPortRatio / projRatio, 1.0) : new Point(1.0, projRatio / viewPortRatio);
    }

    /// <summary>
    /// Builds one bar per point in the visible segments that passes the status filter. A point at
    /// harmonic 0 clears everything collected so far and ends its segment, but later segments still
    /// add their points.
    /// </summary>
    protected override DirPoint<FourierPoint, EmptyGeometry>[] CreatePlotPoints(int filterStatus)
    {
        if (this.Data?.CurrentData == null)
            return new DirPoint<FourierPoint, EmptyGeometry>[0];

        List<DirPoint<FourierPoint, EmptyGeometry>> result = new();
        Vector3D up = new(0, 1, 0);
        // In log mode the base sits at _LogMin and the bar length is log10(amplitude) - _LogMin.
        // Example: _LogMin -2 and amplitude 0.1 give length 1, so the tip is at -1.
        Vector3D logPositionOffset = this.YAxisLogarithmic
            ? new Vector3D(0, this._LogMin, 0)
            : default;

        foreach (Segment<FourierPoint, EmptyGeometry> segment in this.Data.CurrentData.Formplot.Data.Segments.Where(this.IsSegmentVisible))
            foreach (FourierPoint datum in segment.Points.Where(value => value.CheckFilter(filterStatus)))
            {
                if (datum.Harmonic <= 0U)
                {
                    result.Clear();
                    break;
                }

                Point3D harmonicPosition = new(datum.Harmonic, 0, 0);
                double value = this.YAxisLogarithmic ? Math.Log10(datum.Amplitude) - this._LogMin : datum.Amplitude;
                DirPoint<FourierPoint, EmptyGeometry> point = new(harmonicPosition + logPositionOffset, up * value, datum, value, GetToleranceUsage(datum, datum.Amplitude), this.GetDirPointType(datum, datum.Amplitude));

                result.Add(point);
            }

        return result.ToArray();
    }

    /// <summary>
    /// Every change invalidates the cached projection. Showing the scale turns off the log axis,
    /// and turning on the log axis hides the scale, so the two are never on together.
    /// </summary>
    protected override void OnChanged([CallerMemberName] string propertyName = null)
    {
        this._ProjectionRect = Rect.Empty;
        if (propertyName == "Scale.ScaleVisible")
            if (this.FormplotScale.ScaleVisible)
                this.YAxisLogarithmic = false;
        if (propertyName == nameof(this.YAxisLogarithmic) && this.YAxisLogarithmic)
            this.FormplotScale.ScaleVisible = false;
        base.OnChanged(propertyName);
    }

    /// <summary>
    /// Draws the base text first, then the axis lines and labels from the unpadded bounds that
    /// ProjectionRect stored.
    /// </summary>
    protected override void DrawText(ThreeDGraphics g3, DrawingContext dc)
    {
        base.DrawText(g3, dc);

        double startX = this._MinX;
        double endX = this._MaxX;
        double startY;
        double endY;
        // The linear y axis runs from 0 to the largest amplitude divided by Scaling. The log axis
        // uses _LogMin.._LogMax directly, because log values are not passed through error scaling.
        if (!this.YAxisLogarithmic)
        {
            startY = 0.0;
            endY = this._MaxY / this.Scaling;
        }
        else
        {
            startY = this._LogMin;
            endY = this._LogMax;
        }

        // HalfWidth shifts the axis start to the left edge of the first bar and the x-axis end to
        // the right edge of the last bar.
        Point3D startPoint = new Point3D(startX, startY, 0.0) - this.HalfWidth;
        Point3D endPoint = new Point3D(endX, startY, 0.0) + this.HalfWidth;
        Point3D endYPoint = new Point3D(startX, endY, 0.0) - this.HalfWidth;
        if (this.BaseGridVisible)
        {
            Point point = g3.TransformToPaper(startPoint);
            Point endPaperPoint = g3.TransformToPaper(endPoint);
            // Extends the x axis 2 paper units past the last bar; the y axis below is likewise
            // lengthened by 2 upward.
            endPaperPoint = new Point(endPaperPoint.X + 2.0, endPaperPoint.Y);
            Pen ePen = this.PenMagazine.GetPen(AxisPen);
            dc.DrawLine(ePen, point, endPaperPoint);
            // The y-axis end is placed the same way the bars are: through PerformErrorScaling in
            // linear mode, and by plain addition in log mode.
            Point yAxisEndPaperPoint = !this.YAxisLogarithmic 
                ? g3.TransformToPaper(FormplotHelper.PerformErrorScaling(new DirPoint<FourierPoint, EmptyGeometry>(new Point3D(endYPoint.X, startY, 0.0), new Vector3D(0.0, endY - startY, 0.0)), this.Scaling)) 
                : g3.TransformToPaper(new Point3D(endYPoint.X, startY, 0.0) + new Vector3D(0.0, endY - startY, 0.0));
            endPaperPoint = new Point(yAxisEndPaperPoint.X, yAxisEndPaperPoint.Y - 2.0); 
            dc.DrawLine(ePen, point, endPaperPoint);
        }

        // Axis lines are drawn without data, but tick labels need the current data and visible
        // axis text.
        if (this.Data?.CurrentData == null || !this.AxisTextVisible)
            return;
        Pen pen = this.PenMagazine.GetPen(AxisPen);

        this.LabelingXAxis(g3, dc, startPoint, endPoint, endX, startX, startY, pen);
        this.LabelingYAxis(g3, dc, endY, startY, startPoint, endYPoint, startX, pen);
    }

    /// <summary>
    /// Draws y ticks and labels, an optional unit caption and the ordinate caption.
    /// </summary>
    private void LabelingYAxis(ThreeDGraphics g3, DrawingContext dc, double endY, double startY, Point3D origin, Point3D yAxisEnd, double startX, Pen pen)
    {
        string nameOfUnitString = GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm
            ? UnitValue.MmString
            : UnitValue.InchString;
        double unitFactor = 1.0;
        // Ranges below 0.1 are labelled in thousandths. Example: a range of 0.05 mm gets labels up
        // to 50 µm, or 1/1000 inch units when lengths are set to inches.
        if ((endY - startY).IsLessThan(0.1))
        {
            unitFactor = 1000.0;
            if (GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm)
                nameOfUnitString = "µm";
            else
                nameOfUnitString = $"1/1000 {UnitValue.InchString}";
        }

        if (!this.YAxisLogarithmic)
        {
            Vector vector1 = g3.TransformVector((Vector3D)origin);
            Vector vector = g3.TransformVector((Vector3D)FormplotHelper.PerformErrorScaling(new DirPoint<FourierPoint, EmptyGeometry>(new Point3D(yAxisEnd.X, startY, 0.0), new Vector3D(0.0, endY - startY, 0.0)), this.Scaling));
            double paperAxisLength = (vector1 - vector).Length;
            double allHZ = endY - startY;
            if (allHZ.IsGreaterThan(0.0))
            {
                // Aims at one tick about every 20 paper units. RoundValueToNearest also returns
                // the power used for label digits, and a unit factor of 1000 lowers that power by
                // 3 to match the multiplied labels.
                double distH = PlotBaseHelper.RoundValueToNearest(allHZ * 20.0 / paperAxisLength, out int distPow);
                if (!unitFactor.IsEqualTo(1.0))
                    distPow -= (int)Math.Floor(Math.Log10(unitFactor));

                // Ticks start at 0. Each value is multiplied by Scaling so the ticks line up with
                // the scaled bars.
                for (double z = 0.0; z.IsLessThan(endY); z += distH)
                {
                    Point3D textPos = new Point3D(startX, z * this.Scaling, 0.0) - this.HalfWidth;
                    Point point = g3.TransformToPaper(textPos);
                    // Each tick is 1.5 units long and points left; its label ends 1 unit further
                    // left and is centred on the tick vertically.
                    dc.DrawLine(pen, point, new Point(point.X - 1.5, point.Y));
                    FormattedText formattedText = this.AxisTextFont.CreateFormattedText(FormatUnitOfLengthPlotValue(z * unitFactor, useSymbol: false, distPow), Size.Empty);
                    dc.DrawText(formattedText, new Point(point.X - 1.5 - 1.0 - formattedText.Width, point.Y - formattedText.Height / 2.0));
                }
            }
        }
        else
        {
            Vector vector1 = g3.TransformVector((Vector3D)origin);
            Vector vector = g3.TransformVector(new Vector3D(yAxisEnd.X, startY, 0) + new Vector3D(0, endY - startY, 0));
            double paperAxisLength = (vector1 - vector).Length;
            double allHZ = endY - startY;
            if (allHZ.IsGreaterThan(0.0))
            {
                double distH = PlotBaseHelper.RoundValue(allHZ * 20.0 / paperAxisLength);
                // Ticks step in log10 units from _LogMin, and each label shows 10^z. Example:
                // start -2 with step 1 labels 0.01, 0.1, 1.
                for (double z = startY; z.IsLessThan(endY); z += distH)
                {
                    DirPoint<FourierPoint, EmptyGeometry> axisPoint = new(new Point3D(startX, startY, 0.0) - this.HalfWidth, new Vector3D(0, z - startY, 0.0));
                    Point point = g3.TransformToPaper(axisPoint.Position + axisPoint.Direction);
                    dc.DrawLine(pen, point, new Point(point.X - 1.5, point.Y));
                    FormattedText formattedText = this.AxisTextFont.CreateFormattedText(FormatUnitOfLengthPlotValue(Math.Pow(10.0, z) * unitFactor, false, -1), Size.Empty);
                    dc.DrawText(formattedText, new Point(point.X - 1.5 - 1.0 - formattedText.Width, point.Y - formattedText.Height / 2.0));
                }
            }
        }

        // The unit caption appears only when labels were multiplied. It is centred above the top
        // of the y axis.
        if (unitFactor > 1.0)
        {
            FormattedText formattedText = this.AxisTextFont.CreateFormattedText(nameOfUnitString, Size.Empty);
            Point unitTextPoint = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(new DirPoint<FourierPoint, EmptyGeometry>(new Point3D(yAxisEnd.X, startY, 0.0), new Vector3D(0.0, endY - startY, 0.0)), this.Scaling));
            unitTextPoint = new Point(unitTextPoint.X - 1.5 - 1.0 - formattedText.Width / 2, unitTextPoint.Y - 2.0 - formattedText.Height);
            dc.DrawText(formattedText, unitTextPoint);
        }

        // The ordinate caption, with system variables resolved, is placed to the right of the
        // y-axis top.
        if (string.IsNullOrEmpty(this.Ordinate))
            return;
        FormattedText ordVariable = this.AxisTextFont.CreateFormattedText(ResolveSystemVariable(this.Ordinate), Size.Empty);
        Point ordinatePoint = !this.YAxisLogarithmic 
            ? g3.TransformToPaper(FormplotHelper.PerformErrorScaling(new DirPoint<FourierPoint, EmptyGeometry>(new Point3D(yAxisEnd.X, startY, 0.0), new Vector3D(0.0, endY - startY, 0.0)), this.Scaling)) 
            : g3.TransformToPaper(new Point3D(yAxisEnd.X, startY, 0) + new Vector3D(0, endY - startY, 0));
        ordinatePoint = new Point(ordinatePoint.X + 1.0 + ordVariable.Width / 2.0, ordinatePoint.Y - 2.0 - ordVariable.Height);
        dc.DrawText(ordVariable, ordinatePoint);
    }

    /// <summary>
    /// Labels whole harmonics along the x axis and writes the abscissa caption, which defaults to
    /// "H", after the axis end.
    /// </summary>
    private void LabelingXAxis(ThreeDGraphics g3, DrawingContext dc, Point3D origin, Point3D xAxisEnd, double endX, double startX, double startY, Pen pen)
    {
        Vector vector1 = g3.TransformVector((Vector3D)origin);
        Vector vector = g3.TransformVector((Vector3D)xAxisEnd);
        double paperAxisLength = (vector1 - vector).Length;
        // The +1 counts harmonics inclusively; for example, 1..10 gives 10.
        double axislength = endX - startX + 1.0;

        if (axislength.IsLessThanOrEqualTo(0d))
            return;

        // Spacing targets about one label per 20 paper units. The first label falls on the first
        // multiple of that spacing at or above startX.
        double distXH = PlotBaseHelper.RoundValue(axislength * 20.0 / paperAxisLength);
        double startIntX = Math.Ceiling(startX / distXH) * distXH;
        for (double num = startIntX; num.IsLessThanOrEqualTo(endX); num += distXH)
        {
            // Fractional positions are skipped, so a spacing of 0.5 labels only whole harmonics.
            if (!(num % 1).IsEqualTo(0.0))
                continue;
            Point newPoint = g3.TransformToPaper(new Point3D(num, startY, 0.0));
            dc.DrawLine(pen, newPoint, new Point(newPoint.X, newPoint.Y + 1.5));
            FormattedText formattedText = this.AxisTextFont.CreateFormattedText(FormatUnitOfLengthPlotValue(num, useSymbol: false, 0), Size.Empty);
            formattedText.TextAlignment = TextAlignment.Center;
            dc.DrawText(formattedText, new Point(newPoint.X, newPoint.Y + formattedText.Height));
        }

        FormattedText maxX = this.AxisTextFont.CreateFormattedText(string.IsNullOrEmpty(this.Abscissa) ? "H" : ResolveSystemVariable(this.Abscissa), Size.Empty);
        maxX.TextAlignment = TextAlignment.Center;
        Point point1 = g3.TransformToPaper(xAxisEnd);
        // Clamps the caption's x position to the element width so it does not run past the element
        // edge.
        point1 = new Point(Math.Min(point1.X, this.Transform.Size.Width.AsMm), point1.Y);
        point1 = new Point(point1.X + 2.0, point1.Y - 1.0 - maxX.Height);
        dc.DrawText(maxX, point1);
    }

    /// <summary>
    /// For every point in the visible segments, with no status filter, this adds one line at the
    /// upper tolerance times the segment's warning level and one at the upper tolerance itself.
    /// Example: upper 0.01 and level 0.75 put the warning line at 0.0075.
    /// </summary>
    protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc, DirPoint<FourierPoint, EmptyGeometry>[] plotPoints)
    {
        if (this.Data?.CurrentData == null)
            return;

        List<List<Point>> normalLines = new();
        List<List<Point>> criticalLines = new();
        Vector3D up = new(0, 1, 0);
        Vector3D logPositionOffset = this.YAxisLogarithmic
            ? new Vector3D(0, this._LogMin, 0)
            : default;

        foreach (Segment<FourierPoint, EmptyGeometry> segment in this.Data.CurrentData.Formplot.Data.Segments.Where(this.IsSegmentVisible))
        {
            double warnLevel = segment.Formplot.Tolerance.WarningLevel ?? 0.75;
            foreach (FourierPoint point in segment.Points)
            {
                double? upper = point.GetTolerance()?.Upper;
                double value = upper ?? 0;
                Point3D harmonicPosition = new(point.Harmonic, 0, 0);
                double delta = this.YAxisLogarithmic 
                    ? Math.Log10(value * warnLevel) - this._LogMin 
                    : value * warnLevel;
                this.AddToleranceLines(criticalLines, g3, up, logPositionOffset, harmonicPosition, delta);
                delta = this.YAxisLogarithmic 
                    ? Math.Log10(value) - this._LogMin 
                    : value;
                this.AddToleranceLines(normalLines, g3, up, logPositionOffset, harmonicPosition, delta);
            }
        }

        // Warning lines are drawn before tolerance lines, and the suppression level is drawn last,
        // on top of both.
        if (!criticalLines.IsEmpty())
            DrawToleranceLines(criticalLines, dc, this.PenMagazine.GetPen(WarnLevelPen));

        if (!normalLines.IsEmpty())
            DrawToleranceLines(normalLines, dc, this.PenMagazine.GetPen(TolerancesPen));

        // Draw additional lines for suppression level
        this.DrawSuppressionLevel(g3, dc, logPositionOffset, up);
    }

    /// <summary>
    /// Draws a single horizontal line at SuppressionLevel, from the left edge of the first visible
    /// point's bar to the right edge of the last one. Empty marks "no point seen". Current data is
    /// not checked here because DrawTolerances has already returned when it is null.
    /// </summary>
    private void DrawSuppressionLevel(ThreeDGraphics g3, DrawingContext dc, Vector3D logPositionOffset,
        Vector3D up)
    {
        DirPoint<FourierPoint, EmptyGeometry> firstPoint = DirPoint<FourierPoint, EmptyGeometry>.Empty;
        DirPoint<FourierPoint, EmptyGeometry> secondPoint = DirPoint<FourierPoint, EmptyGeometry>.Empty;
        foreach (FourierPoint point in this.Data.CurrentData.Formplot.Data.Segments
                                           .Where(this.IsSegmentVisible)
                                           .SelectMany(static segment => segment.Points))
        {
            double suppressionOffset = this.YAxisLogarithmic
                ? Math.Log10(this.SuppressionLevel) - this._LogMin
                : this.SuppressionLevel;
            Point3D harmonicPosition = new(point.Harmonic, 0, 0);
            if (firstPoint == DirPoint<FourierPoint, EmptyGeometry>.Empty)
                firstPoint = new DirPoint<FourierPoint, EmptyGeometry>(harmonicPosition + logPositionOffset - this.HalfWidth, up * suppressionOffset);
            secondPoint = new DirPoint<FourierPoint, EmptyGeometry>(harmonicPosition + logPositionOffset + this.HalfWidth, up * suppressionOffset);
        }

        if (firstPoint == DirPoint<FourierPoint, EmptyGeometry>.Empty || secondPoint == DirPoint<FourierPoint, EmptyGeometry>.Empty)
            return;

        Point result1 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(firstPoint, this.Scaling));
        Point result2 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(secondPoint, this.Scaling));
        dc.DrawLine(this.PenMagazine.GetPen(SuppressionLevelPen), result1, result2);
    }

    /// <summary>
    /// Draws each bar as a line from its base to its tip. The pen width equals the paper distance
    /// between the bar's two half-width edges.
    /// </summary>
    protected override void DrawPeaks(ThreeDGraphics g3, DrawingContext dc, IEnumerable<DirPoint<FourierPoint, EmptyGeometry>> plotPoints, bool markExtremePoints = true)
    {
        foreach (DirPoint<FourierPoint, EmptyGeometry> data in plotPoints)
        {
            if (data == DirPoint<FourierPoint, EmptyGeometry>.Empty)
                continue;

            Point point3 = g3.TransformToPaper(data.Position);
            Point point1 = g3.TransformToPaper(data.Position - this.HalfWidth);
            Point point2 = g3.TransformToPaper(data.Position + this.HalfWidth);
            Point result = this.YAxisLogarithmic
                ? g3.TransformToPaper(data.Position + data.Direction)
                : g3.TransformToPaper(FormplotHelper.PerformErrorScaling(data, this.Scaling));

            Brush figurBrush;
            FourierPoint datum = data.Value;
            double amplitude = datum.Amplitude;
            // Positive amplitudes are compared with the upper tolerance and non-positive ones with
            // the lower. A missing tolerance counts as 0, so any positive amplitude is then out of
            // tolerance.
            double tol = amplitude
                .IsGreaterThan(0.0) 
                ? datum.GetTolerance()?.Upper ?? 0 
                : datum.GetTolerance()?.Lower ?? 0;
            // Example with upper 0.01, warning level 0.75 and suppression 0.002: 0.012 is out of
            // tolerance, 0.008 is a warning (above 0.0075), 0.005 is above suppression, and 0.001
            // uses the plain bar brush. Negative amplitudes follow the mirrored tests.
            if (amplitude.IsGreaterThan(0.0))
            {
                if (amplitude.IsGreaterThan(tol))
                    figurBrush = this.PenMagazine.GetBrush(OutOfToleranceBrush);
                else if (amplitude.IsGreaterThan((this.Data.CurrentData.Formplot.Data.Tolerance.WarningLevel ?? 0.75) * tol))
                    figurBrush = this.PenMagazine.GetBrush(OutOfWarnBrush);
                else if (amplitude.IsGreaterThan(this.SuppressionLevel))
                    figurBrush = this.PenMagazine.GetBrush(OutOfSupressionBrush);
                else
                    figurBrush = this.PenMagazine.GetBrush(BarBrush);
            }
            else if (amplitude.IsLessThan(tol))
                figurBrush = this.PenMagazine.GetBrush(OutOfToleranceBrush);
            else if (amplitude.IsLessThan((this.Data.CurrentData.Formplot.Data.Tolerance.WarningLevel ?? 0.75) * tol))
                figurBrush = this.PenMagazine.GetBrush(OutOfWarnBrush);
            else if (amplitude.IsLessThan(-this.SuppressionLevel))
                figurBrush = this.PenMagazine.GetBrush(OutOfSupressionBrush);
            else
                figurBrush = this.PenMagazine.GetBrush(BarBrush);

            Pen figurPen = new(figurBrush, Math.Abs(point2.X - point1.X));
            dc.DrawLine(figurPen, point3, result);
        }

        if (markExtremePoints)
            this.MarkExtremePoints(g3, dc);
    }

    /// <summary>
    /// Keeps only the entry at index 1 of the base result, so the base must return at least two
    /// entries.
    /// </summary>
    protected override DirPoint<FourierPoint, EmptyGeometry>[] CalculateExtremePoints()
    {
        DirPoint<FourierPoint, EmptyGeometry>[] all = base.CalculateExtremePoints();
        return new[] { all[1] };
    }

    /// <summary>
    /// Places a marker at each cached extreme bar tip. The marker is rotated 180° about the tip
    /// when the bar's direction exceeds the offset (0 in linear mode, _LogMin in log mode).
    /// </summary>
    protected override void MarkExtremePoints(ThreeDGraphics g3, DrawingContext dc)
    {
        if (!this.ShowExtremePoints)
            return;

        DirPoint<FourierPoint, EmptyGeometry>[] points = this.CachedExtremePoints;
        if (points == null)
            return;

        Peak marker = new (PeakType.OutOfWarning, true);
        Pen pen = new(Brushes.Red, 0.26458333333333334);

        double logPositionOffset = this.YAxisLogarithmic ? this._LogMin : 0;
        foreach (DirPoint<FourierPoint, EmptyGeometry> point in points)
        {
            if (point == DirPoint<FourierPoint, EmptyGeometry>.Empty)
                continue;

            Point result = this.YAxisLogarithmic
                ? g3.TransformToPaper(point.Position + point.Direction)
                : g3.TransformToPaper(FormplotHelper.PerformErrorScaling(point, this.Scaling));

            TransformGroup group = new();
            Vector3D direction = point.Direction;
            if (direction.Y.IsGreaterThan(logPositionOffset))
            {
                group.Children.Add(new RotateTransform(180, result.X, result.Y));
                // The rotation centre is the tip before this shift. A flipped marker drawn 2
                // marker sizes below therefore ends up 2 sizes above the tip, while an unflipped
                // one stays below it.
                result.Y += 2.0 * marker.Size.AsMm;
            }
            else
                result.Y += 2.0 * marker.Size.AsMm;

            // Push and Pop wrap each marker, so the rotation affects only that marker.
            dc.PushTransform(group);
            marker.DrawPeak(pen, dc, result);
            dc.Pop();
        }
    }

    /// <summary>
    /// Turns one tolerance level into paper points, projected the same way as the bars. Step adds a
    /// separate two-point line per bar. ConnectedStep appends both edge points to a single
    /// polyline, so neighbouring levels are joined. Curve adds one centre point per bar to a single
    /// polyline.
    /// </summary>
    protected override void AddToleranceLines(List<List<Point>> lines, ThreeDGraphics g3, Vector3D up, Vector3D positionOffset, Point3D position, double delta)
    {
        switch (this.ToleranceStyle)
        {
            case BarplotToleranceStyle.Step:
            case BarplotToleranceStyle.ConnectedStep:
            {
                DirPoint<FourierPoint, EmptyGeometry> start = new(position + positionOffset - this.HalfWidth, up * delta);
                DirPoint<FourierPoint, EmptyGeometry> end = new(position + positionOffset + this.HalfWidth, up * delta);
                Point paperStart = this.YAxisLogarithmic 
                    ? g3.TransformToPaper(start.Position + start.Direction) 
                    : g3.TransformToPaper(FormplotHelper.PerformErrorScaling(start, this.Scaling));
                Point paperEnd = this.YAxisLogarithmic 
                    ? g3.TransformToPaper(end.Position + end.Direction) 
                    : g3.TransformToPaper(FormplotHelper.PerformErrorScaling(end, this.Scaling));

                if (this.ToleranceStyle == BarplotToleranceStyle.Step)
                {
                    // We add each line to a unique line list
                    lines.Add(new List<Point> { paperStart, paperEnd });
                    break;
                }

                // We add all lines together in one list of lines
                if (lines.IsEmpty())
                    lines.Add(new List<Point>());

                lines[0].AddRange(new List<Point> { paperStart, paperEnd });
                break;
            }
            case BarplotToleranceStyle.Curve:
            {
                DirPoint<FourierPoint, EmptyGeometry> middlePos = new(position + positionOffset, up * delta);
                Point paperMiddle = this.YAxisLogarithmic 
                    ? g3.TransformToPaper(middlePos.Position + middlePos.Direction) 
                    : g3.TransformToPaper(FormplotHelper.PerformErrorScaling(middlePos, this.Scaling));

                if (lines.IsEmpty())
                    lines.Add(new List<Point>());

                lines[0].Add(paperMiddle);
                break;
            }
            default:
                // Any other style value throws InvalidOperationException, so new enum members need
                // a case here.
                throw new InvalidOperationException($"Unknown tolerance style: {this.ToleranceStyle}");
        }
    }

    /// <summary>
    /// Hides the base plane and the not-evaluated line, and removes the not-evaluated line from the
    /// legend.
    /// </summary>
    protected override void InitializePenMagazine()
    {
        base.InitializePenMagazine();
        this.PenMagazine.SetVisibility(BasePlanePen, false);
        this.PenMagazine.SetVisibility(NotEvaluatedLinePen, false);
        this.PenMagazine.SetLegendVisibility(NotEvaluatedLinePen, false);
    }
    #endregion

    #region Serialization
    public override void Serialize(IWritableNode node)
    {
        base.Serialize(node);
        // Writes the log-axis flag as a boolean element after everything the base writes.
        node.WriteBooleanElement(nameof(this.YAxisLogarithmic), this.YAxisLogarithmic);
    }

    public override bool Deserialize(IReadableNode node)
    {
        // The base gets the first chance at each node. A false result means the node name is not
        // recognised at any level.
        if (base.Deserialize(node))
            return true;

        if (node.Name == nameof(this.YAxisLogarithmic))
        {
            // Written to the field directly rather than through the setter.
            this._YAxisLogarithmic = node.ReadBooleanElement();
            return true;
        }

        return false;
    }
    #endregion
    /// <summary>
    /// Moves the log-axis editor directly after the AxisPen entry. In log mode it hides error
    /// scaling and forces it to Auto. It always removes the bar border and fill editors and hides
    /// the nominal line option.
    /// </summary>
    public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
    {
        base.AdjustProperties(propertyDescriptors);
        propertyDescriptors[nameof(this.YAxisLogarithmic)].EditorProperties.Position = propertyDescriptors[AxisPen].EditorProperties.Position + 1;
        if (this.YAxisLogarithmic)
        {
            propertyDescriptors.Remove(nameof(this.ErrorScaling));
            this.ErrorScaling.Auto = true;
        }
        propertyDescriptors.Remove(nameof(this.BarsBorder));
        propertyDescriptors.Remove(nameof(this.BarsFilled));

        propertyDescriptors[nameof(this.NominalLineVisible)].IsVisible = false;
    }
}
