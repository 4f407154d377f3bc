/*
 * Turns the formplot points of one or more curve plots into a flat two-dimensional drawing. It
 * picks which pair of coordinate axes forms the drawing plane, permutes point coordinates into
 * that plane, and draws the nominal curve, tolerance bands, axes with tick labels, an optional
 * helper grid and optional polar helper circles. The projection rectangle and barycentre are
 * caches: OnChanged clears them on every change, and their getters rebuild them on next use.
 * OnChanged recomputes the drawing plane only when Data changes. DrawCoordinateAxes must run
 * before the scale and grid routines, because it sets the offsets they read.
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
using Zenlelio.WELVIREL.NGPS.Globals;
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
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots;

/// <summary>
///   The base class for the profile and roundness plot elements.
/// </summary>
[ToolboxVisible(false)]
public abstract partial class CurveplotElementBase<TPlot, TPoint, TGeometry> : GenericFormplotBase<TPlot, TPoint, TGeometry> where TPlot : Formplot<TPoint, TGeometry>, new() where TPoint : CurvePointBase<TPoint, TGeometry>, new() where TGeometry : CurveGeometry, new()
{
    /// <summary>
    /// Key of the dashed polar-plot pen; the same string is the resource key for its description
    /// and the pen path inside the polar-plot property group.
    /// </summary>
    private const string PolarPlotLinesPen = "PolarPlotLinesPen";
    /// <summary>
    /// Inset divisor: axes, ticks and helper lines stay 1/20 of the projection rectangle's width or
    /// height inside each edge, e.g. a rectangle 40 wide puts the y axis 2 units inside its left
    /// edge. It also multiplies the tick spacing estimate and is the upper ratio bound in
    /// MinimumMaximumPoints.
    /// </summary>
    private const int ProjectionRectDimensionCorrectionFactor = 20;
    /// <summary>
    /// Resolution handed to FormPlotRadialBaseGridHelper when it draws each helper circle.
    /// </summary>
    private const int NominalCircleResolution = 70;

    /// <summary>
    /// Id of the property-grid group that shows the three axis scalings side by side.
    /// </summary>
    protected const string AxisScalingGroup = "AxisScaling_Group";

    /// <summary>
    /// Id of the property-grid group that bundles the helper-grid switch, its line distance and its
    /// pen.
    /// </summary>
    protected const string CurveplotGuideLinesGroup = "CurveplotGuideLines_Group";
    /// <summary>
    /// Unit rectangle used whenever no usable extent can be derived from the data.
    /// </summary>
    protected readonly Rect DefaultProjectionRect = new(0.0, 0.0, 1.0, 1.0);
    /// <summary>
    /// Cached mean of all point positions; null means the BaryCentre getter must recompute it.
    /// </summary>
    private Point3D? _BaryCentre;
    private LocationOfOrigin _LocationOfOrigin;
    private bool _ShowHelperGrid;
    private bool _ShowPolarPlot;

    /// <summary>
    /// Cached projection rectangle; Rect.Empty marks it as stale so the ProjectionRect getter
    /// rebuilds it.
    /// </summary>
    private Rect _ProjectionRect = Rect.Empty;
    private ProjectionPlane _ProjectionPlane = ProjectionPlane.Auto;
    private string _XText = string.Empty;
    private string _YText = string.Empty;
    private double _XAxisScaling = 1.0;
    private double _YAxisScaling = 1.0;
    private double _ZAxisScaling = 1.0;
    /// <summary>
    /// Concrete plane actually used for drawing, set from ProjectionPlane by
    /// SetCalculatedProjectionPlane, which resolves Auto and AutoMirror to one of the six fixed
    /// planes. Until that first runs it holds Auto, which the transformation matrix treats like XY.
    /// </summary>
    protected ProjectionPlane CalculatedProjectionPlane = ProjectionPlane.Auto;
    private double _HelperGridlineDistance = 0.5;
    private int _RadialHelperLinesCount = 12;
    private int _CircularHelperLinesCount = 10;
    private double _PolarPlotRadius = 1;
    /// <summary>
    /// Written by the ProjectionRect getter when aspect ratio is not preserved but a minimum width
    /// or height would have applied; CalculateAutoScale divides by it, so it reflects the rectangle
    /// computed most recently.
    /// </summary>
    private double _AutoScalingCorrectionFactor = 1.0;

    /// <summary>
    ///   Initializes a new instance of the <see cref="CurveplotElementBase{TPlot,TPoint,TGeometry}" /> class.
    /// </summary>
    protected CurveplotElementBase(IInspectionPlanService inspectionPlanService,
        IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
        : base(inspectionPlanService, formplotProvider, dataBindingService)
    {
        SupportsDistortion = true;
    }

    /// <summary>
    ///   The ProjectionPlane
    /// </summary>
    /// <resource
    ///   ref="CurveplotElementBase.ProjectionPlane">Defines the plane of the projection of the profile / roundness plot to
    ///   the item that is displayed.</resource>
    [I18NName("Prop.ProjectionPlane", typeof(CurveplotElementBase))]
    [I18NDescription("ProjectionPlane", typeof(CurveplotElementBase))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty]
    [EnumPropertyMetadata(ResourceType = typeof(ProjectionPlane), Default = ProjectionPlane.Auto)]
    public ProjectionPlane ProjectionPlane
    {
        get => _ProjectionPlane;
        set => Set(ref _ProjectionPlane, value);
    }

    /// <summary>
    ///   LocationOfOrigin
    /// </summary>
    /// <resource ref="CurveplotElementBase.LocationOfOrigin">LocationOfOrigin</resource>
    [I18NName("Prop.LocationOfOrigin", typeof(CurveplotElementBase))]
    [I18NDescription("LocationOfOrigin", typeof(CurveplotElementBase))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty]
    [EnumPropertyMetadata(ResourceType = typeof(LocationOfOrigin), Default = LocationOfOrigin.Standard)]
    public LocationOfOrigin LocationOfOrigin
    {
        get => _LocationOfOrigin;
        set
        {
            Set(ref _LocationOfOrigin, value);

            // Choosing Standard also turns the polar plot off by writing the field directly, not
            // through the ShowPolarPlot setter; polar drawing and the polar property group are
            // only active for LocationOfOrigin.Origin.
            if (_LocationOfOrigin == LocationOfOrigin.Standard)
            {
                _ShowPolarPlot = false;
            }
        }
    }

    /// <summary>
    ///   The ShowHelperGrid
    /// </summary>
    /// <resource ref="CurveplotElementBase.ShowHelperGrid">Switch the helper grid on or off.</resource>
    [Style(false)]
    [I18NName("Prop.ShowGridWithHelperLines", typeof(CurveplotElementBase))]
    [I18NDescription("ShowGridWithHelperLines", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [PropertyMetadata(Default = false)]
    public bool ShowHelperGrid
    {
        get => _ShowHelperGrid;
        set => Set(ref _ShowHelperGrid, value);
    }

    /// <summary>
    ///  OnPolarPlot
    /// </summary>
    /// <resource ref="CurveplotElementBase.ShowPolarPlot">Show the polar plot.</resource>
    [Style(false)]
    [I18NName("Prop.ShowPolarPlot", typeof(CurveplotElementBase))]
    [I18NDescription("ShowPolarPlot", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [PropertyMetadata(Default = false)]
    public bool ShowPolarPlot
    {
        get => _ShowPolarPlot;
        set => Set(ref _ShowPolarPlot, value);
    }

    /// <summary>
    /// PolarPlot Radius
    /// </summary>
    /// <resource ref="CurveplotElementBase.PolarPlotRadius">Radius of the polar plot.</resource>
    [Style( false )]
    [I18NName("Prop.PolarPlotRadius", typeof(CurveplotElementBase))]
    [I18NDescription("PolarPlotRadius", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [NumericPropertyMetadata( Default = 1.0, MinValue = 0, MaxValue = 100, Step = 0.1 )]
    public double PolarPlotRadius
    {
        get => _PolarPlotRadius;
        set => Set( ref _PolarPlotRadius, value );
    }

    /// <summary>
    /// RadialHelperLinesCount
    /// </summary>
    /// <resource ref="CurveplotElementBase.RadialHelperLinesCount">Count of the radial helper lines.</resource>
    [I18NName("Prop.RadialHelperLinesCount", typeof(CurveplotElementBase))]
    [I18NDescription("RadialHelperLinesCount", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [NumericPropertyMetadata(Default = 0, MinValue = 0, MaxValue = 720)]
    public int RadialHelperLinesCount
    {
        get => _RadialHelperLinesCount;
        set => Set(ref _RadialHelperLinesCount, value);
    }

    /// <summary>
    /// CircularHelperLinesCount
    /// </summary>
    /// <resource ref="CurveplotElementBase.CircularHelperLinesCount">Count of the circular helper lines.</resource>
    [I18NName("Prop.CircularHelperLinesCount", typeof(CurveplotElementBase))]
    [I18NDescription("CircularHelperLinesCount", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [NumericPropertyMetadata(Default = 0, MinValue = 0, MaxValue = 720)]
    public int CircularHelperLinesCount
    {
        get => _CircularHelperLinesCount;
        set => Set(ref _CircularHelperLinesCount, value);
    }

    /// <summary>
    /// True only if the current formplot carries a connectStartEnd property whose string value
    /// equals "true" ignoring case; any other value, or no current data, gives false.
    /// CreatePlotPoints, DrawNominalValue and DrawTolerances use it to close the curve.
    /// </summary>
    private bool ConnectStartEnd
    {
        get
        {
            var connectFirstAndLast = false;
            var connectStartEndPropertyValue = Data?.CurrentData?.Formplot.Data?.Properties?["connectStartEnd"];
            if (connectStartEndPropertyValue != null)
            {
                // The null-conditional chain above has already shown every step exists, so the
                // chain is indexed again without checks; ToLower on both sides makes the
                // comparison case-insensitive.
                connectFirstAndLast = bool.TrueString.ToLower().Equals(Data.CurrentData.Formplot.Data.Properties["connectStartEnd"].GetStringValue().ToLower());
            }

            return connectFirstAndLast;
        }
    }

    public override bool SupportsMultiPlots => true;

    protected override bool SupportsColoredVisualization => true;

    protected override bool SupportsColoredVisualizationStyleOnPeak => true;

    [System.ComponentModel.Browsable(false)]
    public override Vector3D Rotation => default;

    /// <summary>
    /// Data-space rectangle the plot is fitted into, built lazily from the extents of every point
    /// in all loaded plots, not just the current one, after the plane permutation. Outside polar
    /// mode it bounds the extents, with a minimum width or height when aspect ratio is preserved
    /// and one side exceeds the other by more than 20 times. In polar mode it is a square of side
    /// 2r around the origin. The result is padded and cached until OnChanged clears it.
    /// </summary>
    protected override Rect ProjectionRect
    {
        get
        {
            if (_ProjectionRect != Rect.Empty)
            {
                return _ProjectionRect;
            }

            // The default is stored before any early return, so missing or empty data also caches
            // the unit rectangle until the next change.
            _ProjectionRect = DefaultProjectionRect;

            if (Data == null)
            {
                return _ProjectionRect;
            }

            var matrix = CreatePlotPointTransformationMatrix();

            // Positions are permuted by the matrix but not stretched by the axis scalings or moved
            // about the barycentre.
            var modifiedPoints =
                Data.Data.SelectMany(data => data.Formplot.Data.Segments)
                    .SelectMany(segment => segment.Points);

            var dimensions = GetDimensions(matrix, modifiedPoints);

            if (dimensions.IsEmpty)
            {
                return _ProjectionRect;
            }

            // Reset on every rebuild so a factor from an earlier rectangle does not carry over.
            _AutoScalingCorrectionFactor = 1.0;
            if( ShowPolarPlot == false )
            {
                // Example: extents 100 wide and 2 high give an X/Y ratio of 50, above 20, and X is
                // the larger side. With PreserveAspectRatio on, the minimum height 0.2 × 100 = 20
                // replaces 2 while the width stays 100.
                var width = dimensions.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio
                    ? dimensions.GetMinimumProjectRectWidth()
                    : dimensions.GetProjectRectWidth();

                var height = dimensions.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio
                    ? dimensions.GetMinimumProjectRectHeight()
                    : dimensions.GetProjectRectHeight();

                // Without aspect preservation the rectangle keeps the real extents, and the
                // stretch that the minimum would have applied is recorded instead: in the example
                // above 20 / 2 = 10, which CalculateAutoScale later divides out.
                if( PreserveAspectRatio == false )
                {
                    if( dimensions.IsMinimumProjectRectWidthNeeded() )
                    {
                        _AutoScalingCorrectionFactor = dimensions.GetMinimumProjectRectWidth() / dimensions.GetProjectRectWidth();
                    }
                    else if( dimensions.IsMinimumProjectRectHeightNeeded() )
                    {
                        _AutoScalingCorrectionFactor = dimensions.GetMinimumProjectRectHeight() / dimensions.GetProjectRectHeight();
                    }
                }

                // With a minimum size in effect the rectangle starts half that size below the data
                // minimum; e.g. minimum Y 3 and height 20 give a top of 3 − 10 = −7.
                var posX = dimensions.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio
                    ? dimensions.GetShiftedXPos()
                    : dimensions.MinimumX;

                var posY = dimensions.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio
                    ? dimensions.GetShiftedYPos()
                    : dimensions.MinimumY;

                _ProjectionRect = new Rect(posX, posY, width, height);
            }
            else
            {
                // Polar mode: the radius is the largest absolute coordinate among the extremes, so
                // −r..r reaches the farthest extreme in both directions. E.g. X from −4 to 6 and Y
                // from −3 to 2 give r = 6 and a 12 × 12 square at (−6, −6).
                var radius = Math.Max(Math.Abs(dimensions.MaximumX), Math.Abs(dimensions.MaximumY));
                radius = Math.Max(radius, Math.Abs(dimensions.MinimumX));
                radius = Math.Max(radius, Math.Abs(dimensions.MinimumY));

                // When a minimum side applies with aspect preservation, that side shrinks to 0.4 r
                // and is placed around the data minimum instead of the origin.
                var width = dimensions.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio
                    ? 0.4 * radius
                    : (2 * radius);

                var height = dimensions.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio
                    ? 0.4 * radius
                    : (2 * radius);

                var xPos = dimensions.IsMinimumProjectRectWidthNeeded() && PreserveAspectRatio
                    ? dimensions.MinimumX - (width / 2)
                    : -radius;

                var yPos = dimensions.IsMinimumProjectRectHeightNeeded() && PreserveAspectRatio
                    ? dimensions.MinimumY - (height / 2)
                    : -radius;

                _ProjectionRect = new Rect(xPos, yPos, width, height);
            }

            // Pads each side by 1/15 of the size, so a width of 30 grows to 34.
            _ProjectionRect.Inflate(_ProjectionRect.Width / 15.0,
                _ProjectionRect.Height / 15.0);

            // A degenerate rectangle, with NaN, infinite, or width or height within 1e-12 of zero,
            // is replaced by the unit rectangle, which keeps later divisions by Width and Height
            // finite.
            if (double.IsNaN(_ProjectionRect.Width) || double.IsNaN(_ProjectionRect.Height) ||
                double.IsInfinity(_ProjectionRect.Width) || double.IsInfinity(_ProjectionRect.Height) ||
                _ProjectionRect.Height.IsEqualTo(0, 1e-12) || _ProjectionRect.Width.IsEqualTo(0, 1e-12))
            {
                _ProjectionRect = DefaultProjectionRect;
            }

            return _ProjectionRect;
        }
    }

    /// <summary>
    /// Arithmetic mean of the positions of every non-null point in all loaded plots, used as the
    /// fixed centre for ScalePoint when the axis scalings stretch the drawing. It falls back to the
    /// origin when there is no data or no point, or when a coordinate sum fails GeoHelper.IsValid.
    /// It is cached until OnChanged clears it.
    /// </summary>
    protected Point3D BaryCentre
    {
        get
        {
            if (_BaryCentre != null)
            {
                return _BaryCentre.Value;
            }

            if (Data == null)
            {
                _BaryCentre = new Point3D();
                return _BaryCentre.Value;
            }

            var counter = 0;
            var sumX = 0.0;
            var sumY = 0.0;
            var sumZ = 0.0;

            foreach (var data in Data.Data)
            {
                foreach (var point in data.Formplot.Data.Segments.SelectMany(seg => seg.Points))
                {
                    if (point == null)
                    {
                        continue;
                    }

                    var pos = point.Position;
                    sumX += pos.X;
                    sumY += pos.Y;
                    sumZ += pos.Z;
                    counter++;
                }
            }

            _BaryCentre =
                counter != 0 && GeoHelper.IsValid(sumX) && GeoHelper.IsValid(sumY) && GeoHelper.IsValid(sumZ)
                    ? new Point3D(sumX / counter, sumY / counter, sumZ / counter)
                    : new Point3D();

            return _BaryCentre.Value;
        }
    }

    /// <summary>
    ///   Gets or sets the x axis scaling.
    /// </summary>
    /// <value>The x axis scaling.</value>
    /// <resource ref="CurveplotElementBase.XAxisScaling">Sets the value to XAxisScaling.</resource>
    [I18NName("Prop.XAxisScaling", typeof(CurveplotElementBase))]
    [I18NDescription("XAxisScaling", typeof(CurveplotElementBase))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty]
    public double XAxisScaling
    {
        // Stored values at or below zero, which Deserialize can write into the field, are read as
        // 1.0; the setter silently ignores values that are not greater than zero.
        get => _XAxisScaling.IsGreaterThan(0, 1e-12) ? _XAxisScaling : 1.0;

        set
        {
            if (value.IsGreaterThan(0, 1e-12))
            {
                Set(ref _XAxisScaling, value);
            }
        }
    }

    /// <summary>
    ///   Gets or sets the y axis scaling.
    /// </summary>
    /// <value>The y axis scaling.</value>
    /// <resource ref="CurveplotElementBase.YAxisScaling">Sets the value to YAxisScaling.</resource>
    [I18NName("Prop.YAxisScaling", typeof(CurveplotElementBase))]
    [I18NDescription("YAxisScaling", typeof(CurveplotElementBase))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty]
    public double YAxisScaling
    {
        // Same guard as XAxisScaling: stored values at or below zero read as 1.0 and are never
        // accepted by the setter.
        get => _YAxisScaling.IsGreaterThan(0, 1e-12) ? _YAxisScaling : 1.0;

        set
        {
            if (value.IsGreaterThan(0, 1e-12))
            {
                Set(ref _YAxisScaling, value);
            }
        }
    }

    /// <summary>
    ///   Gets or sets the z axis scaling.
    /// </summary>
    /// <value>The z axis scaling.</value>
    /// <resource ref="CurveplotElementBase.ZAxisScaling">Sets the value to ZAxisScaling.</resource>
    [I18NName("Prop.ZAxisScaling", typeof(CurveplotElementBase))]
    [I18NDescription("ZAxisScaling", typeof(CurveplotElementBase))]
    [I18NCategory("Axis", typeof(WellKnownCategories))]
    [EditorProperty]
    public double ZAxisScaling
    {
        // Same guard as the other axes; Z scaling still matters because the plane permutation can
        // move Z onto a screen axis.
        get => _ZAxisScaling.IsGreaterThan(0, 1e-12) ? _ZAxisScaling : 1.0;

        set
        {
            if (value.IsGreaterThan(0, 1e-12))
            {
                Set(ref _ZAxisScaling, value);
            }
        }
    }

    /// <summary>
    /// Shifts applied to tick and grid positions. DrawCoordinateAxes resets both to zero on every
    /// call and, in Origin mode, sets them to the negated axis coordinates so ticks follow axes
    /// that pass through zero.
    /// </summary>
    private double OffsetYDirection { get; set; }

    private double OffsetXDirection { get; set; }

    /// <summary>
    ///   Gets or sets the helper grid's gridline distance.
    /// </summary>
    /// <value>The helper gridline distance.</value>
    /// <resource ref="CurveplotElementBase.HelperGridlineDistance">Sets the value to  HelperGridlineDistance.</resource>
    [Style(false)]
    [I18NName("Prop.IntervalSubdivision", typeof(CurveplotElementBase))]
    [I18NDescription("IntervalSubdivision", typeof(CurveplotElementBase))]
    [I18NCategory("Appearance", typeof(WellKnownCategories))]
    [EditorProperty]
    [NumericPropertyMetadata(Default = 1, Step = 0.1)]
    public double HelperGridlineDistance
    {
        get => _HelperGridlineDistance;

        // Values not above 0.01 are ignored, which keeps the helper-grid loops stepping by a
        // positive distance; Deserialize writes the field without this check.
        set
        {
            if (value.IsGreaterThan(0.01, 1e-12))
            {
                Set(ref _HelperGridlineDistance, value);
            }
        }
    }



    /// <summary>
    /// Collects the smallest and largest X, Y and Z over every non-null point after the matrix
    /// transform. Each point adds its nominal position, its deviated position (position + deviation
    /// × direction) and, where a tolerance exists, both tolerance ends, a missing bound counting as
    /// zero. With no non-null point it returns Empty, all zeros, which reports IsEmpty and makes
    /// callers fall back to defaults.
    /// </summary>
    public static MinimumMaximumPoints GetDimensions(Matrix3D matrix, IEnumerable<TPoint> values)
    {
        var hasValues = false;
        // Each minimum starts at double.MaxValue and each maximum at double.MinValue, so the first
        // point overwrites them and IsValid can tell untouched axes apart.
        var axisLength = new MinimumMaximumPoints(double.MaxValue, double.MinValue,
            double.MaxValue, double.MinValue,
            double.MaxValue, double.MinValue);

        foreach (var point in values.FilterNull())
        {
            hasValues = true;

            var center = matrix.Transform(point.Position.ToPoint3D());
            var dir = matrix.Transform(point.Direction.ToVector3D());

            // Example with an identity matrix: position (10, 0, 0), direction (1, 0, 0) and
            // deviation 0.2 give (10.2, 0, 0), so both 10 and 10.2 enter the X range.
            var relativePoint = center + (point.Deviation * dir);

            axisLength.MinimumX = Math.Min(axisLength.MinimumX, center.X);
            axisLength.MinimumX = Math.Min(axisLength.MinimumX, relativePoint.X);

            var tolerance = point.GetTolerance();
            if (tolerance != null)
            {
                var upper = center + (tolerance.Upper ?? 0) * dir;
                var lower = center + (tolerance.Lower ?? 0) * dir;

                axisLength.MinimumX = Math.Min(axisLength.MinimumX, upper.X);
                axisLength.MinimumX = Math.Min(axisLength.MinimumX, lower.X);

                axisLength.MaximumX = Math.Max(axisLength.MaximumX, upper.X);
                axisLength.MaximumX = Math.Max(axisLength.MaximumX, lower.X);

                axisLength.MinimumY = Math.Min(axisLength.MinimumY, upper.Y);
                axisLength.MinimumY = Math.Min(axisLength.MinimumY, lower.Y);

                axisLength.MaximumY = Math.Max(axisLength.MaximumY, upper.Y);
                axisLength.MaximumY = Math.Max(axisLength.MaximumY, lower.Y);

                axisLength.MinimumZ = Math.Min(axisLength.MinimumZ, upper.Z);
                axisLength.MinimumZ = Math.Min(axisLength.MinimumZ, lower.Z);

                axisLength.MaximumZ = Math.Max(axisLength.MaximumZ, upper.Z);
                axisLength.MaximumZ = Math.Max(axisLength.MaximumZ, lower.Z);
            }

            axisLength.MaximumX = Math.Max(axisLength.MaximumX, center.X);
            axisLength.MaximumX = Math.Max(axisLength.MaximumX, relativePoint.X);

            axisLength.MinimumY = Math.Min(axisLength.MinimumY, center.Y);
            axisLength.MinimumY = Math.Min(axisLength.MinimumY, relativePoint.Y);

            axisLength.MaximumY = Math.Max(axisLength.MaximumY, center.Y);
            axisLength.MaximumY = Math.Max(axisLength.MaximumY, relativePoint.Y);

            axisLength.MinimumZ = Math.Min(axisLength.MinimumZ, center.Z);
            axisLength.MinimumZ = Math.Min(axisLength.MinimumZ, relativePoint.Z);

            axisLength.MaximumZ = Math.Max(axisLength.MaximumZ, center.Z);
            axisLength.MaximumZ = Math.Max(axisLength.MaximumZ, relativePoint.Z);
        }

        //No empty enumerable could be found -> return empty
        return hasValues ? axisLength : MinimumMaximumPoints.Empty;
    }

    protected override void InitializePenMagazine()
    {
        base.InitializePenMagazine();

        // Hides the base plane pen and registers the dashed light-grey 0.1-wide pen that
        // DrawHelperCircles and DrawRadialHelperLines fetch by key.
        PenMagazine.SetVisibility(BasePlanePen, false);

        PenMagazine.CreatePen(PolarPlotLinesPen, new PenStyle(Brushes.LightGray, 0.1, DashStyle.Dash),
            typeof(CurveplotElementBase), WellKnownCategories.Appearance);
        PenMagazine.SetDescription(PolarPlotLinesPen, ResourceHelper.Get<CurveplotElementBase>(PolarPlotLinesPen));
    }

    /// <summary>
    /// The base result wins whenever it is not NaN. Otherwise the scale comes from the visible,
    /// status-filtered points of the current plot. The largest absolute deviation sets a base
    /// value, which the ratio of the largest tolerance to it adjusts. That value is divided by
    /// _AutoScalingCorrectionFactor, rounded up to an integer and passed to
    /// PlotBaseHelper.RoundValue. Without current data, without points, or with zero deviation it
    /// returns 1.0.
    /// </summary>
    protected internal override double CalculateAutoScale(int status)
    {
        var autoScale = base.CalculateAutoScale(status);
        var result = 1.0;

        if (!double.IsNaN(autoScale))
        {
            return autoScale;
        }

        if (Data?.CurrentData == null)
        {
            return result;
        }

        double? maximumDeviation = null;
        double? maximumTolerance = null;

        var points = Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible)
            .SelectMany(seg => seg.Points.Where(p => p.CheckFilter(status)));
        // Materialised once because the points are enumerated here and again for IsMultiple.
        var pointsList = points as IList<TPoint> ?? points.ToList();
        foreach (var p in pointsList)
        {
            maximumDeviation = maximumDeviation == null
                ? Math.Abs(p.Deviation)
                : Math.Max(maximumDeviation.Value, Math.Abs(p.Deviation));

            var tolerance = p.GetTolerance();
            // Only points with both tolerance bounds count towards the tolerance maximum, which
            // takes the larger absolute bound of each.
            if ((tolerance?.Lower == null) || (tolerance.Upper == null))
            {
                continue;
            }
            var minMaxTolerance = Math.Max(Math.Abs(tolerance.Lower.Value), Math.Abs(tolerance.Upper.Value));

            maximumTolerance = maximumTolerance == null
                ? minMaxTolerance
                : Math.Max(maximumTolerance.Value, minMaxTolerance);
        }      

        if (maximumDeviation == null || maximumDeviation.IsEqualTo(0, 1e-12))
        {
            return result;
        }

        // Several points: base scale 1 / (ProjectionScaling × max deviation). Example with
        // ProjectionScaling 1, max deviation 0.01 and max tolerance 1: base 100, ratio 100 > 40,
        // so 100 / (100 / 20) = 20. A ratio below 0.025 instead rescales from the tolerance: 0.9 /
        // (ProjectionScaling × tolerance) × ratio × 20.
        if (pointsList.IsMultiple())
        {
            result = Math.Abs(1.0 / (ProjectionScaling * maximumDeviation.Value));

            if (maximumTolerance.HasValue && maximumTolerance.IsGreaterThan(0, 1e-12))
            {
                var deltaRatio = Math.Abs(maximumTolerance.Value / maximumDeviation.Value);

                if (deltaRatio.IsGreaterThan(40, 1e-12))
                {
                    result = result / (deltaRatio / 20.0);
                }
                else if (deltaRatio.IsLessThan(0.025, 1e-12))
                {
                    result = 0.9 / (ProjectionScaling * maximumTolerance.Value);
                    result *= deltaRatio * 20.0;
                }
            }
        }
        else
        {
            // Single point: a deviation above 1 gives 1.0 and one within 1e-12 of 1 gives 1 /
            // (ProjectionScaling × deviation). Anything smaller gives
            // 10^−log10(ProjectionScaling), i.e. 1 / ProjectionScaling.
            if (maximumDeviation.IsGreaterThan(1, 1e-12))
            {
                result = 1.0;
            }
            else
            {
                result = (maximumDeviation - 1).IsEqualTo(0, 1e-12) ?
                    1.0 / (ProjectionScaling * maximumDeviation.Value) : Math.Pow(10, -Math.Log10(ProjectionScaling));
            }
        }

        // Example: result 20 with a correction factor of 10 gives Ceiling(2) = 2 before
        // RoundValue.
        return PlotBaseHelper.RoundValue(Math.Ceiling(result / _AutoScalingCorrectionFactor));
    }

    /// <summary>
    /// Builds the point list the base class draws, for the current plot only. Each visible
    /// segment's status-filtered points become DirPoints. Their position is scaled about BaryCentre
    /// and permuted into the drawing plane; their ray is the deviation along the permuted direction
    /// with Z dropped. Empty DirPoints separate segments unless ConnectSegments is on, and
    /// ConnectStartEnd repeats the first point at the end.
    /// </summary>
    protected override DirPoint<TPoint, TGeometry>[] CreatePlotPoints(int filterStatus)
    {
        if (Data?.CurrentData == null)
        {
            return [];
        }

        var plotPoints = new List<DirPoint<TPoint, TGeometry>>();
        var segmentCounter = 0;

        //Create a transformation matrix for the plot point coordinates.
        var matrix = CreatePlotPointTransformationMatrix();

        foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
        {
            foreach (var point in segment.Points)
            {
                if (!PointExtensions.CheckFilter( point, filterStatus ) )
                {
                    continue;
                }

                var normalizedPosition = point.Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling);
                // Directions are scaled by the inverse axis scalings, the rule for normals under a
                // diagonal stretch, so rays stay perpendicular to the stretched curve. Example:
                // direction (1, 1, 0) with X scaling 2 becomes (0.5, 1, 0) before normalising.
                var normalizedDirection = point.Direction.ToVector3D().ScaleVector(1.0 / XAxisScaling, 1.0 / YAxisScaling, 1.0 / ZAxisScaling);
                // A zero direction is left unnormalised, because normalising a zero vector would
                // produce NaN components.
                if (!normalizedDirection.Length.IsEqualTo(0, 1e-12))
                {
                    normalizedDirection.Normalize();
                }
                var transformedRay = matrix.Transform(point.Deviation * normalizedDirection);
                // Z is dropped so the ray lies in the drawing plane after permutation.
                transformedRay = new Vector3D(transformedRay.X, transformedRay.Y, 0.0);

                var dirPoint = new DirPoint<TPoint, TGeometry>(
                    matrix.Transform(normalizedPosition),
                    transformedRay,
                    point, point.Deviation, GetToleranceUsage(point, point.Deviation), GetDirPointType(point, point.Deviation));

                plotPoints.Add(dirPoint);
            }

            //Only connect the segments, if connectSegments is active AND if the segment has not yet reached the last index.
            if (!ConnectSegments &&
                (segmentCounter < Data.CurrentData.Formplot.Data.Segments.Count - 1))
            {
                // The empty DirPoint breaks the drawn line between this segment and the next.
                plotPoints.Add(DirPoint<TPoint, TGeometry>.Empty);
            }

            segmentCounter++;
        }

        //Checks if ConnectStartEnd must work. This is only possible if ConnectSegments is active.
        //If the start and end intersects to a Gap than no curve and tolerance connection is possible.
        //If there is no missing value between, then the lines are automatically connected via the former algorithm.
        if (ConnectStartEnd && !plotPoints.IsEmpty())
        {
            // Appending the first point again makes the line return to its start; the emptiness
            // check keeps index 0 from being read on an empty list.
            plotPoints.Add(plotPoints[0]);
        }

        return plotPoints.ToArray();
    }

    /// <summary>
    /// Delta line from an empty point to a point at the origin pointing along +Y.
    /// </summary>
    protected override DirLine<TPoint, TGeometry> GetOneDeltaLine() => new(
        DirPoint<TPoint, TGeometry>.Empty,
        new DirPoint<TPoint, TGeometry>(new Point3D(), VectorTools.AxisY));

    /// <summary>
    /// Every property change invalidates both caches. The plane is recomputed only for Data
    /// changes, and before base.OnChanged, so whatever the base triggers already sees the new
    /// plane.
    /// </summary>
    protected override void OnChanged([CallerMemberName] string? propertyName = null)
    {
        _ProjectionRect = Rect.Empty;
        _BaryCentre = null;
        if (propertyName == nameof(Data))
        {
            SetCalculatedProjectionPlane();
        }

        base.OnChanged(propertyName);
    }

    /// <summary>
    ///   Creates a transformation matrix that transforms plot points. Use this to draw points depending on the selected
    ///   projection plane.
    /// </summary>
    /// <returns>Permutation that swaps dimensions according to the selected projection plane.</returns>
    protected Matrix3D CreatePlotPointTransformationMatrix()
    {
        // Each plane maps its first named coordinate to the horizontal and its second to the
        // vertical, matching GetCorrectedBaryCentre and the labels from
        // DetermineAxisLabelByProjectionPlane. For example, XZ keeps X, puts Z on the vertical and
        // moves Y to depth. Auto and AutoMirror fall back to the identity.
        var permutation = CalculatedProjectionPlane switch
        {
            ProjectionPlane.XY => Permutation.Identity,
            ProjectionPlane.YX => new Permutation(CoordIdx.Y, CoordIdx.X, CoordIdx.Z),
            ProjectionPlane.XZ => new Permutation(CoordIdx.X, CoordIdx.Z, CoordIdx.Y),
            ProjectionPlane.ZX => new Permutation(CoordIdx.Z, CoordIdx.X, CoordIdx.Y),
            ProjectionPlane.YZ => new Permutation(CoordIdx.Y, CoordIdx.Z, CoordIdx.X),
            ProjectionPlane.ZY => new Permutation(CoordIdx.Z, CoordIdx.Y, CoordIdx.X),
            _ => Permutation.Identity
        };

        return permutation.ToMatrix();
    }

    /// <summary>
    /// Fixed planes are copied unchanged; Auto and AutoMirror are resolved from the data. Any other
    /// value leaves the previous result in place.
    /// </summary>
    private void SetCalculatedProjectionPlane()
    {
        switch (ProjectionPlane)
        {
            case ProjectionPlane.XY:
                CalculatedProjectionPlane = ProjectionPlane.XY;
                break;

            case ProjectionPlane.YX:
                CalculatedProjectionPlane = ProjectionPlane.YX;
                break;

            case ProjectionPlane.XZ:
                CalculatedProjectionPlane = ProjectionPlane.XZ;
                break;

            case ProjectionPlane.ZX:
                CalculatedProjectionPlane = ProjectionPlane.ZX;
                break;

            case ProjectionPlane.YZ:
                CalculatedProjectionPlane = ProjectionPlane.YZ;
                break;

            case ProjectionPlane.ZY:
                CalculatedProjectionPlane = ProjectionPlane.ZY;
                break;

            case ProjectionPlane.Auto:
            case ProjectionPlane.AutoMirror:
                SetCalculatedProjectionPlaneWithAutoProjectionPlane();
                break;
        }
    }

    /// <summary>
    /// Starts from XY, which is kept when there is no data or no non-null point; AutoMirror is not
    /// mirrored in those cases. Otherwise it measures per-axis position extents and
    /// deviation-offset spreads, picks a plane from them and, for AutoMirror, swaps the plane's two
    /// axes.
    /// </summary>
    private void SetCalculatedProjectionPlaneWithAutoProjectionPlane()
    {
        CalculatedProjectionPlane = ProjectionPlane.XY;
        if (Data?.Data == null)
        {
            return;
        }

        GetExtremePositionAndExtremeDeltaValues(out var extremePositionValues, out var extremeDeltaValues);

        // Extremes stay at their double.MaxValue/MinValue seeds when no non-null point exists,
        // which IsValid reports as false.
        if (!extremePositionValues.IsValid)
        {
            return;
        }

        GetExtremePositionSingleValues(extremePositionValues, out var xPosDelta, out var yPosDelta, out var zPosDelta);

        GetExtremeDeltaSingleValues(extremeDeltaValues, out var xDeviationDelta, out var yDeviationDelta,
            out var zDeviationDelta);

        CalculateProjectionPlaneWithExtremePositionAndDeltaValues(xDeviationDelta, yDeviationDelta, zDeviationDelta, xPosDelta,
            yPosDelta, zPosDelta);

        if (ProjectionPlane == ProjectionPlane.AutoMirror)
        {
            MirrorCalculatedProjectionPlane();
        }
    }

    /// <summary>
    /// Swaps the two axes of the computed plane, e.g. XZ becomes ZX; Auto values are left alone and
    /// any unknown value throws.
    /// </summary>
    private void MirrorCalculatedProjectionPlane()
    {
        switch (CalculatedProjectionPlane)
        {
            case ProjectionPlane.XY:
                CalculatedProjectionPlane = ProjectionPlane.YX;
                break;

            case ProjectionPlane.YX:
                CalculatedProjectionPlane = ProjectionPlane.XY;
                break;

            case ProjectionPlane.XZ:
                CalculatedProjectionPlane = ProjectionPlane.ZX;
                break;

            case ProjectionPlane.ZX:
                CalculatedProjectionPlane = ProjectionPlane.XZ;
                break;

            case ProjectionPlane.YZ:
                CalculatedProjectionPlane = ProjectionPlane.ZY;
                break;

            case ProjectionPlane.ZY:
                CalculatedProjectionPlane = ProjectionPlane.YZ;
                break;

            case ProjectionPlane.Auto:
            case ProjectionPlane.AutoMirror:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Picks a plane containing the axis with the largest deviation spread, ties favouring X, then
    /// Y. The second axis comes from comparing position extents or deviation spreads of the
    /// remaining axes. Example: a circle of radius 10 in the XY plane with radial deviations has X
    /// and Y spreads above a zero Z spread and extents 20, 20, 0, so the first branch picks XY.
    /// </summary>
    private void CalculateProjectionPlaneWithExtremePositionAndDeltaValues(double xDeviationDelta, double yDeviationDelta,
        double zDeviationDelta, double xPosDelta, double yPosDelta, double zPosDelta)
    {
        CalculatedProjectionPlane = ProjectionPlane == ProjectionPlane.Auto
            ? ProjectionPlane.XY
            : ProjectionPlane.YX;

        // X deviation spread is largest. If X also has the largest extent, the partner is
        // whichever of Y or Z has the larger deviation spread; otherwise it is whichever has the
        // larger extent.
        if (xDeviationDelta.IsGreaterThanOrEqualTo(yDeviationDelta, 1e-12) && xDeviationDelta.IsGreaterThanOrEqualTo(zDeviationDelta, 1e-12))
        {
            CalculatedProjectionPlane = xPosDelta.IsGreaterThanOrEqualTo(yPosDelta, 1e-12) && xPosDelta.IsGreaterThanOrEqualTo(zPosDelta, 1e-12)
                ? (yDeviationDelta.IsGreaterThanOrEqualTo(zDeviationDelta, 1e-12)
                    ? ProjectionPlane.XY
                    : ProjectionPlane.XZ)
                : (yPosDelta.IsGreaterThanOrEqualTo(zPosDelta, 1e-12)
                    ? ProjectionPlane.XY
                    : ProjectionPlane.XZ);
        }
        else if (yDeviationDelta.IsGreaterThanOrEqualTo(zDeviationDelta, 1e-12))
        {
            // Y deviation spread is largest: the partner is X or Z, chosen the same way, and Z is
            // placed horizontally as ZY.
            CalculatedProjectionPlane = yPosDelta.IsGreaterThanOrEqualTo(xPosDelta, 1e-12) && yPosDelta.IsGreaterThanOrEqualTo(zPosDelta, 1e-12)
                ? (xDeviationDelta.IsGreaterThanOrEqualTo(zDeviationDelta, 1e-12)
                    ? ProjectionPlane.XY
                    : ProjectionPlane.ZY)
                : (xPosDelta.IsGreaterThanOrEqualTo(zPosDelta, 1e-12)
                    ? ProjectionPlane.XY
                    : ProjectionPlane.ZY);
        }
        else if (zPosDelta.IsGreaterThanOrEqualTo(yPosDelta, 1e-12) && zPosDelta.IsGreaterThanOrEqualTo(xPosDelta, 1e-12))
        {
            // Z deviation spread is largest and Z has the largest extent: the partner is whichever
            // of X or Y has the larger deviation spread.
            CalculatedProjectionPlane = xDeviationDelta.IsGreaterThanOrEqualTo(yDeviationDelta, 1e-12)
                ? ProjectionPlane.XZ
                : ProjectionPlane.ZY;
        }
        else
        {
            // Z deviation spread is largest but another axis has the largest extent: the partner
            // is whichever of X or Y has the larger extent.
            CalculatedProjectionPlane = xPosDelta.IsGreaterThanOrEqualTo(yPosDelta, 1e-12)
                ? ProjectionPlane.XZ
                : ProjectionPlane.ZY;
        }
    }

    /// <summary>
    /// Per-axis spread of the deviation offsets (direction × deviation); spreads within 1e-12 of
    /// zero are snapped to exactly zero before the plane comparison.
    /// </summary>
    private static void GetExtremeDeltaSingleValues(MinimumMaximumPoints extremeDeltaValues,
        out double xDeviationDelta, out double yDeviationDelta, out double zDeviationDelta)
    {
        xDeviationDelta = Math.Abs(extremeDeltaValues.MaximumX - extremeDeltaValues.MinimumX);
        if (xDeviationDelta.IsEqualTo(0, 1e-12))
        {
            xDeviationDelta = 0;
        }

        yDeviationDelta = Math.Abs(extremeDeltaValues.MaximumY - extremeDeltaValues.MinimumY);
        if (yDeviationDelta.IsEqualTo(0, 1e-12))
        {
            yDeviationDelta = 0;
        }

        zDeviationDelta = Math.Abs(extremeDeltaValues.MaximumZ - extremeDeltaValues.MinimumZ);
        if (zDeviationDelta.IsEqualTo(0, 1e-12))
        {
            zDeviationDelta = 0;
        }
    }

    /// <summary>
    /// Per-axis extent of positions, deviated positions included, snapped to zero in the same way.
    /// </summary>
    private static void GetExtremePositionSingleValues(MinimumMaximumPoints extremePositionValues,
        out double xDelta, out double yDelta, out double zDelta)
    {
        xDelta = Math.Abs(extremePositionValues.MaximumX - extremePositionValues.MinimumX);
        if (xDelta.IsEqualTo(0, 1e-12))
        {
            xDelta = 0;
        }

        yDelta = Math.Abs(extremePositionValues.MaximumY - extremePositionValues.MinimumY);
        if (yDelta.IsEqualTo(0, 1e-12))
        {
            yDelta = 0;
        }

        zDelta = Math.Abs(extremePositionValues.MaximumZ - extremePositionValues.MinimumZ);
        if (zDelta.IsEqualTo(0, 1e-12))
        {
            zDelta = 0;
        }
    }

    /// <summary>
    /// Scans every non-null point of all loaded plots once. Position extremes come from both the
    /// nominal and the deviated position; offset extremes come from direction × deviation per axis.
    /// </summary>
    private void GetExtremePositionAndExtremeDeltaValues(out MinimumMaximumPoints extremePositionValues,
        out MinimumMaximumPoints extremeDeltaValues)
    {
        var xMax = double.MinValue;
        var yMax = double.MinValue;
        var zMax = double.MinValue;
        var xMin = double.MaxValue;
        var yMin = double.MaxValue;
        var zMin = double.MaxValue;

        var xDeltaMax = double.MinValue;
        var yDeltaMax = double.MinValue;
        var zDeltaMax = double.MinValue;
        var xDeltaMin = double.MaxValue;
        var yDeltaMin = double.MaxValue;
        var zDeltaMin = double.MaxValue;

        foreach (var data in Data.Data)
        {
            foreach (var value in data.Formplot.Data.Segments.SelectMany(seg => seg.Points).FilterNull())
            {
                var pos = value.Position;
                var dir = value.Direction;
                var dev = value.Deviation;
                xMax = Math.Max(xMax, pos.X);
                xMin = Math.Min(xMin, pos.X);
                yMax = Math.Max(yMax, pos.Y);
                yMin = Math.Min(yMin, pos.Y);
                zMax = Math.Max(zMax, pos.Z);
                zMin = Math.Min(zMin, pos.Z);

                xMax = Math.Max(xMax, pos.X + (dir.X * dev));
                xMin = Math.Min(xMin, pos.X + (dir.X * dev));
                yMax = Math.Max(yMax, pos.Y + (dir.Y * dev));
                yMin = Math.Min(yMin, pos.Y + (dir.Y * dev));
                zMax = Math.Max(zMax, pos.Z + (dir.Z * dev));
                zMin = Math.Min(zMin, pos.Z + (dir.Z * dev));

                xDeltaMax = Math.Max(xDeltaMax, dir.X * dev);
                xDeltaMin = Math.Min(xDeltaMin, dir.X * dev);
                yDeltaMax = Math.Max(yDeltaMax, dir.Y * dev);
                yDeltaMin = Math.Min(yDeltaMin, dir.Y * dev);
                zDeltaMax = Math.Max(zDeltaMax, dir.Z * dev);
                zDeltaMin = Math.Min(zDeltaMin, dir.Z * dev);
            }

            // A plot with exactly one point has equal offset minimum and maximum, so the running
            // minima are reset to zero, including those from earlier plots. Example: one point
            // with direction (1, 0, 0) and deviation 0.2 then gives an X offset spread of 0.2
            // instead of 0.
            if (data.Formplot.Data.Segments.Sum(seg => seg.Points.Count) == 1)
            {
                xDeltaMin = 0;
                yDeltaMin = 0;
                zDeltaMin = 0;
            }
        }

        extremePositionValues = new MinimumMaximumPoints(xMin, xMax, yMin, yMax, zMin, zMax);
        extremeDeltaValues = new MinimumMaximumPoints(xDeltaMin, xDeltaMax, yDeltaMin, yDeltaMax, zDeltaMin, zDeltaMax);
    }

    /// <summary>
    /// Fallback axis captions for DrawXAxisLabel and DrawYAxisLabel when Abscissa or Ordinate is
    /// empty; Auto values give X and Y.
    /// </summary>
    private void DetermineAxisLabelByProjectionPlane()
    {
        switch (CalculatedProjectionPlane)
        {
            case ProjectionPlane.XY:
                _XText = "X";
                _YText = "Y";
                break;

            case ProjectionPlane.YX:
                _XText = "Y";
                _YText = "X";
                break;

            case ProjectionPlane.XZ:
                _XText = "X";
                _YText = "Z";
                break;

            case ProjectionPlane.ZX:
                _XText = "Z";
                _YText = "X";
                break;

            case ProjectionPlane.YZ:
                _XText = "Y";
                _YText = "Z";
                break;

            case ProjectionPlane.ZY:
                _XText = "Z";
                _YText = "Y";
                break;

            case ProjectionPlane.Auto:
            case ProjectionPlane.AutoMirror:
                _XText = "X";
                _YText = "Y";
                break;
        }
    }

    /// <summary>
    /// Draws the base grid, then, if axis text is visible, the polar helpers (Origin mode with plot
    /// points only), both axes, their ticks and labels, and the optional helper grid.
    /// DrawCoordinateAxes runs first because it sets the offsets all later steps read. first and
    /// last are reused, so the vertical grid lines get the x-axis values before the y-axis call
    /// overwrites them.
    /// </summary>
    protected override void DrawBaseGrid(DirLine<TPoint, TGeometry>[] grid, ThreeDGraphics g3, DrawingContext dc)
    {
        base.DrawBaseGrid(grid, g3, dc);

        // With axis text hidden only the base grid is drawn: no axes, ticks, helper grid or polar
        // lines.
        if (!AxisTextVisible)
        {
            return;
        }

        if (LocationOfOrigin == LocationOfOrigin.Origin && !CachedPlotPoints.IsEmpty())
        {
            if (ShowPolarPlot)
            {
                //Draw polar plot circles, radial helper lines and their angle texts.
                DrawHelperCircles(g3, dc);
                DrawRadialHelperLines(g3, dc);
                DrawRadialHelperLineAngleText(g3, dc);
            }
        }

        var axisData = GetAxesPositionAndOrientationRelativeToProjectionRect();

        var xAxisStart = DrawCoordinateAxes(g3, dc, axisData, out var xAxisEnd, out var yAxisEnd, out var yAxisStart);
        var transformationMatrix = CreatePlotPointTransformationMatrix();
        // The axis scalings are permuted like the points, so xScaling and yScaling belong to
        // whichever coordinates sit on the horizontal and vertical axes.
        Vector3D permutedScaling = transformationMatrix.Transform(new Vector3D(XAxisScaling, YAxisScaling, ZAxisScaling));
        DetermineAxisLabelByProjectionPlane();

        var xScaling = permutedScaling.X;
        var yScaling = permutedScaling.Y;

        // Tick spacing, tick range and label precision for the horizontal axis; first and last
        // come back as the inset axis ends in data units.
        var step = CalculateIdealXAxisScaleDistance(xAxisStart, xAxisEnd, xScaling, axisData.XAxisYCoordinate, out var first,
            out var last, out var firstXAxisStroke, out var lastXAxisStroke, out var precision);
        DrawXAxisScale(g3, dc, axisData.ReverseYAxis, firstXAxisStroke, lastXAxisStroke, step, axisData.XAxisYCoordinate,
            xScaling, precision);

        DrawXAxisLabel(dc, xAxisStart, axisData.ReverseXAxis);

        if (ShowHelperGrid)
        {
            DrawVerticalLinesOfHelperGrid(g3, dc, axisData.YAxisXCoordinate, axisData.ReverseYAxis,
                firstXAxisStroke, last, xScaling, first);
        }

        step = CalculateIdealYAxisScaleDistance(yAxisStart, yAxisEnd, yScaling, axisData.YAxisXCoordinate, out first, out last,
            out var firstYAxisStroke, out var lastYAxisStroke, out precision);
        DrawYAxisScale(g3, dc, axisData.ReverseXAxis, firstYAxisStroke, lastYAxisStroke, step, axisData.YAxisXCoordinate,
            yScaling, precision);

        DrawYAxisLabel(dc, yAxisStart, axisData.ReverseYAxis);

        if (ShowHelperGrid)
        {
            DrawHorizontalLinesOfHelperGrid(g3, dc, axisData.XAxisYCoordinate, firstYAxisStroke, last, yScaling, first,
                axisData.ReverseXAxis);
        }
    }

    /// <summary>
    /// Circles around the data origin. The radius is the smaller of the rectangle's width and
    /// height, each reduced by 1/30, times PolarPlotRadius. Example: a 34 × 20 rectangle with
    /// radius factor 1 gives 20 − 0.67 ≈ 19.33.
    /// </summary>
    private void DrawHelperCircles(ThreeDGraphics g3, DrawingContext dc)
    {
        var circlePen = PenMagazine.GetPen(PolarPlotLinesPen);
        var circleWidth = ProjectionRect.Width - (ProjectionRect.Width / 30);
        var circleHeight = ProjectionRect.Height - (ProjectionRect.Height / 30);
        var circleRadius = Math.Min(circleWidth, circleHeight) * PolarPlotRadius;
        var circlePoint = new Point3D(0, 0, 0);

        FormPlotRadialBaseGridHelper.DrawHelperCircles(g3, dc, circlePoint, circlePen, circleRadius,CircularHelperLinesCount, NominalCircleResolution);
    }

    private void DrawRadialHelperLines(ThreeDGraphics g3, DrawingContext dc)
    {
        // A zero-size rectangle at the origin is the reference point the radial lines start from.
        var referencePoint = new Rect(new Point(0, 0), new System.Windows.Size(0, 0));

        var polarPlotPen = PenMagazine.GetPen(PolarPlotLinesPen);
        var circleWidth = ProjectionRect.Width - (ProjectionRect.Width / 30);
        var circleHeight = ProjectionRect.Height - (ProjectionRect.Height / 30);
        var circleRadius = Math.Min(circleWidth, circleHeight) * PolarPlotRadius;

        FormPlotRadialBaseGridHelper.DrawRadialHelperLines<TPoint, TGeometry>(g3, dc, polarPlotPen, referencePoint, circleRadius,
            RadialHelperLinesCount);
    }

    private void DrawRadialHelperLineAngleText(ThreeDGraphics g3, DrawingContext dc)
    {
        var referencePoint = new Rect(new Point(0, 0), new System.Windows.Size(0, 0));

        var circleWidth = ProjectionRect.Width - (ProjectionRect.Width / 30);
        var circleHeight = ProjectionRect.Height - (ProjectionRect.Height / 30);
        var circleRadius = Math.Min(circleWidth, circleHeight) * PolarPlotRadius;

        // The helper returns points paired with their angles for the same radius and line count;
        // each angle is then written with the axis text font.
        var groupedPointsWithAngles = FormPlotRadialBaseGridHelper.GetGroupedPointsWithAngles<TPoint, TGeometry>(g3, referencePoint, circleRadius,
            RadialHelperLinesCount);

        foreach (var pointWithAngle in groupedPointsWithAngles)
        {
            FormPlotRadialBaseGridHelper.DrawAngleAsTextAtPoint(dc, pointWithAngle, AxisTextFont);
        }
    }

    /// <summary>
    /// Draws lines of constant vertical value across the plot. It steps outward from
    /// firstYAxisStroke by HelperGridlineDistance in both directions until each side leaves the
    /// open range between firstPoint.Y and lastPoint.Y. firstPoint and lastPoint are structs passed
    /// by value, so widening them here does not affect the caller.
    /// </summary>
    private void DrawHorizontalLinesOfHelperGrid(ThreeDGraphics g3, DrawingContext dc, double xAxisYCoordinate,
        double firstYAxisStroke, Point3D lastPoint, double yScaling, Point3D firstPoint, bool reverseX)
    {
        var pen = PenMagazine.GetPen(AuxiliaryLinesPen);

        //the coordinates from which the helper grid lines should not start
        var currentLeftTopValueBeforeTransform =
            new Point3D(ProjectionRect.Left + (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                xAxisYCoordinate + OffsetYDirection, 0).ScalePoint(BaryCentre);
        var currentRightTopValueBeforeTransform =
            new Point3D(ProjectionRect.Right - (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                xAxisYCoordinate + OffsetYDirection, 0).ScalePoint(BaryCentre);

        // For a reversed x axis the left and right ends swap, so the Origin clamp below adjusts
        // the correct end.
        if (reverseX)
        {
            (currentLeftTopValueBeforeTransform, currentRightTopValueBeforeTransform) = (
                currentRightTopValueBeforeTransform, currentLeftTopValueBeforeTransform);
        }

        // In Origin mode the line start moves to the horizontal position of the origin point when
        // that lies beyond the current start: left of it, or right of it for a reversed axis. The
        // vertical range is widened to include the rows computed above.
        if (LocationOfOrigin == LocationOfOrigin.Origin)
        {
            if (!reverseX)
            {
                if (new Point3D(0.0, xAxisYCoordinate, 0).ScalePoint(BaryCentre, 1.0, yScaling, 1.0).X.IsLessThan(
                        currentLeftTopValueBeforeTransform.X, 1e-12))
                {
                    currentLeftTopValueBeforeTransform.X = new Point3D(0.0, xAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yScaling, 1.0)
                        .X;
                }
            }

            if (reverseX)
            {
                if (new Point3D(0.0, xAxisYCoordinate, 0).ScalePoint(BaryCentre, 1.0, yScaling, 1.0)
                    .X.IsGreaterThan(currentLeftTopValueBeforeTransform.X, 1e-12))
                {
                    currentLeftTopValueBeforeTransform.X = new Point3D(0.0, xAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yScaling, 1.0)
                        .X;
                }
            }

            if (currentLeftTopValueBeforeTransform.Y.IsLessThan(firstPoint.Y, 1e-12))
            {
                firstPoint.Y = currentLeftTopValueBeforeTransform.Y;
            }

            if (currentRightTopValueBeforeTransform.Y.IsGreaterThan(lastPoint.Y, 1e-12))
            {
                lastPoint.Y = currentRightTopValueBeforeTransform.Y;
            }
        }

        var counter = 0;
        var drawPositiveHelperGridLines = true;
        var drawNegativeHelperGridLines = true;

        // Example: firstYAxisStroke 0, distance 0.5, range −1.2..1.2. The positive side draws 0,
        // 0.5 and 1.0 and stops at 1.5. The negative side is skipped at counter 0, so zero is not
        // drawn twice; it draws −0.5 and −1.0 and stops at −1.5.
        do
        {
            if (drawPositiveHelperGridLines)
            {
                if ((firstYAxisStroke +
                        (counter *
                         HelperGridlineDistance)).IsLessThan(
                        lastPoint.Y, 1e-12))
                {
                    if ((firstYAxisStroke +
                            (counter *
                             HelperGridlineDistance)).IsGreaterThan(
                            firstPoint.Y, 1e-12))
                    {
                        // Only the vertical coordinate is scaled by yScaling about BaryCentre
                        // before the point goes to paper space.
                        var startPoint = g3.TransformToPaper(
                            new Point3D(currentLeftTopValueBeforeTransform.X,
                                firstYAxisStroke + (counter * HelperGridlineDistance), 0)
                                .ScalePoint(BaryCentre, 1.0, yScaling, 1.0));

                        var lastPoint3D = g3.TransformToPaper(
                            new Point3D(currentRightTopValueBeforeTransform.X,
                                firstYAxisStroke + (counter * HelperGridlineDistance), 0)
                                .ScalePoint(BaryCentre, 1.0, yScaling, 1.0));

                        dc.DrawLine(pen, startPoint, lastPoint3D);
                    }
                }
                else
                {
                    drawPositiveHelperGridLines = false;
                }
            }

            if (drawNegativeHelperGridLines && counter != 0)
            {
                if ((firstYAxisStroke -
                        (counter * HelperGridlineDistance)).IsGreaterThan(firstPoint.Y,
                        1e-12))
                {
                    if ((firstYAxisStroke -
                            (counter * HelperGridlineDistance)).IsLessThan(lastPoint.Y, 1e-12))
                    {
                        var startPoint3D = g3.TransformToPaper(
                            new Point3D(currentLeftTopValueBeforeTransform.X,
                                    firstYAxisStroke -
                                    (counter * HelperGridlineDistance), 0)
                                .ScalePoint(BaryCentre, 1.0, yScaling, 1.0));

                        var lastPoint3D = g3.TransformToPaper(
                            new Point3D(currentRightTopValueBeforeTransform.X,
                                    firstYAxisStroke -
                                    (counter * HelperGridlineDistance), 0)
                                .ScalePoint(BaryCentre, 1.0, yScaling, 1.0));

                        dc.DrawLine(pen, startPoint3D, lastPoint3D);
                    }
                }
                else
                {
                    drawNegativeHelperGridLines = false;
                }
            }

            counter++;
        } while (drawPositiveHelperGridLines || drawNegativeHelperGridLines);
    }

    /// <summary>
    /// Counterpart of DrawHorizontalLinesOfHelperGrid for lines of constant horizontal value. It
    /// steps from firstXAxisStroke across the range between firstPoint.X and lastPoint.X, each line
    /// running between the top and bottom insets.
    /// </summary>
    private void DrawVerticalLinesOfHelperGrid(ThreeDGraphics g3, DrawingContext dc, double yAxisXCoordinate,
        bool reverseY, double firstXAxisStroke, Point3D lastPoint, double xScaling, Point3D firstPoint)
    {
        var pen = PenMagazine.GetPen(AuxiliaryLinesPen);

        //the coordinates from which the helper grid lines should not start
        var currentStartPoint =
            new Point3D(yAxisXCoordinate + OffsetXDirection,
                    ProjectionRect.Top + (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0)
                .ScalePoint(BaryCentre);
        var currentLastPoint =
            new Point3D(yAxisXCoordinate,
                    ProjectionRect.Bottom - (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0)
                .ScalePoint(BaryCentre);

        // A reversed y axis swaps the top and bottom ends before the Origin clamp below.
        if (reverseY)
        {
            (currentStartPoint, currentLastPoint) = (currentLastPoint, currentStartPoint);
        }

        // In Origin mode the far end moves to the vertical position of the origin point when that
        // lies beyond it, and the horizontal range is widened to the inset ends.
        if (LocationOfOrigin == LocationOfOrigin.Origin)
        {
            if (!reverseY)
            {
                if (new Point3D(yAxisXCoordinate, 0, 0).ScalePoint(BaryCentre, xScaling, 1.0, 1.0).Y
                    .IsGreaterThan(currentLastPoint.Y, 1e-12))
                {
                    currentLastPoint.Y = new Point3D(yAxisXCoordinate, 0, 0).ScalePoint(BaryCentre, xScaling, 1.0, 1.0)
                        .Y;
                }
            }

            if (reverseY)
            {
                if (new Point3D(yAxisXCoordinate, 0, 0).ScalePoint(BaryCentre, xScaling, 1.0, 1.0).Y
                    .IsGreaterThan(Math.Abs(currentLastPoint.Y), 1e-12))
                {
                    currentLastPoint.Y = new Point3D(yAxisXCoordinate, 0, 0).ScalePoint(BaryCentre, xScaling).Y;
                }
            }

            if (currentStartPoint.X.IsLessThan(firstPoint.X, 1e-12))
            {
                firstPoint.X = currentStartPoint.X;
            }

            if (currentLastPoint.X.IsGreaterThan(lastPoint.X, 1e-12))
            {
                lastPoint.X = currentLastPoint.X;
            }
        }

        var counter = 0;
        var drawPositiveHelperGridLines = true;
        var drawNegativeHelperGridLines = true;

        do
        {
            if (drawPositiveHelperGridLines)
            {
                if ((firstXAxisStroke + (counter * HelperGridlineDistance)).IsLessThan(lastPoint.X,
                        1e-12))
                {
                    if ((firstXAxisStroke +
                            (counter * HelperGridlineDistance)).IsGreaterThan(firstPoint.X, 1e-12))
                    {
                        var startPoint = g3.TransformToPaper(
                            new Point3D(firstXAxisStroke + (counter * HelperGridlineDistance),
                                currentStartPoint.Y, 0).ScalePoint(BaryCentre, xScaling));

                        var lastPoint3D = g3.TransformToPaper(
                            new Point3D(firstXAxisStroke + (counter * HelperGridlineDistance),
                                currentLastPoint.Y, 0).ScalePoint(BaryCentre, xScaling));

                        dc.DrawLine(pen, startPoint, lastPoint3D);
                    }
                }
                else
                {
                    drawPositiveHelperGridLines = false;
                }
            }

            if (drawNegativeHelperGridLines && counter != 0)
            {
                if ((firstXAxisStroke -
                        (counter * HelperGridlineDistance)).IsGreaterThan(firstPoint.X,
                        1e-12))
                {
                    if ((firstXAxisStroke -
                            (counter * HelperGridlineDistance)).IsLessThan(lastPoint.X, 1e-12))
                    {
                        var startPoint3D = g3.TransformToPaper(
                            new Point3D(firstXAxisStroke - (counter * HelperGridlineDistance),
                                    currentStartPoint.Y, 0)
                                .ScalePoint(BaryCentre, xScaling));

                        var lastPoint3D = g3.TransformToPaper(
                            new Point3D(firstXAxisStroke - (counter * HelperGridlineDistance),
                                    currentLastPoint.Y, 0)
                                .ScalePoint(BaryCentre, xScaling));

                        dc.DrawLine(pen, startPoint3D, lastPoint3D);
                    }
                }
                else
                {
                    drawNegativeHelperGridLines = false;
                }
            }

            counter++;
        } while (drawPositiveHelperGridLines || drawNegativeHelperGridLines);
    }


    /// <summary>
    /// Draws ticks and value labels along the y axis from firstYAxisStroke to lastYAxisStroke every
    /// step. Values whose scaled position falls within the top or bottom inset margin are skipped;
    /// if none remains, the step is halved and the pass repeats. Example: strokes 0 and 1 with step
    /// 0.5 give floor(1 / 0.5) = 2, so values 0, 0.5 and 1.
    /// </summary>
    private void DrawYAxisScale(ThreeDGraphics g3, DrawingContext dc, bool reverseX, double firstYAxisStroke,
        double lastYAxisStroke, double step, double yAxisXCoordinate, double yScaling, int precision)
    {
        var pen = PenMagazine.GetPen(AxisPen);
        var countSteps = 0;

        //Defines that the min value is left
        if (lastYAxisStroke.IsLessThan(firstYAxisStroke, 1e-12))
        {
            (lastYAxisStroke, firstYAxisStroke) = (firstYAxisStroke, lastYAxisStroke);
        }

        do
        {
            var amountOfSteps = (int)Math.Floor(Math.Abs(lastYAxisStroke - firstYAxisStroke) / step);

            for (var i = 0; i <= amountOfSteps; i++)
            {
                var currentValue = firstYAxisStroke + (i * step);
                // Scaling uses the barycentre permuted into the drawing plane, because these
                // values are already in permuted coordinates.
                var referencePoint = new Point3D(yAxisXCoordinate + OffsetXDirection, currentValue, 0)
                    .ScalePoint(GetCorrectedBaryCentre(), 1.0, yScaling);

                if (referencePoint.Y.IsLessThanOrEqualTo(
                        ProjectionRect.Top + (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 1e-12))
                {
                    continue;
                }

                if (referencePoint.Y.IsGreaterThanOrEqualTo(
                        ProjectionRect.Bottom - (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor),
                        1e-12))
                {
                    continue;
                }

                var textPoint = g3.TransformToPaper(referencePoint);
                // Ticks are 1.5 paper units long, pointing left normally and right for a reversed
                // x axis. The label sits 2.5 units from the tick point; on the left side it is
                // shifted by its own width so it ends there.
                dc.DrawLine(pen, textPoint, new Point(textPoint.X + (reverseX ? 1.5 : -1.5), textPoint.Y));

                var formattedText = AxisTextFont.CreateFormattedText(
                    FormatUnitOfLengthPlotValue(currentValue, false, precision, false),
                    Size.Empty, false);

                dc.DrawText(formattedText,
                    new Point(textPoint.X + (reverseX ? 2.5 : -(2.5 + formattedText.Width)),
                        textPoint.Y - formattedText.Height / 2));

                countSteps++;
            }

            // countSteps stays zero only if every value was skipped; halving the step adds values
            // in between.
            step *= 0.5;
        } while (countSteps == 0);
    }

    /// <summary>
    /// Caption is Ordinate with system variables resolved, or the plane's axis letter. It is
    /// centred on the axis start and offset by a quarter of its height, or by 1.25 heights the
    /// other way for a reversed y axis.
    /// </summary>
    private void DrawYAxisLabel(DrawingContext dc, Point yAxisStart, bool reverseY)
    {
        var formattedText = AxisTextFont.CreateFormattedText(
            string.IsNullOrEmpty(Ordinate) ? _YText : ResolveSystemVariable(Ordinate), Size.Empty, false);

        var point = new Point(yAxisStart.X - formattedText.Width / 2, yAxisStart.Y + (reverseY
            ? -1.25 * formattedText.Height
            : 0.25 * formattedText.Height));

        dc.DrawText(formattedText, point);
    }

    /// <summary>
    /// Counterpart of DrawYAxisScale for the x axis: 1.5-unit ticks point up, or down for a
    /// reversed y axis, and labels are centred on their tick.
    /// </summary>
    private void DrawXAxisScale(ThreeDGraphics g3, DrawingContext dc, bool reverseY, double firstXAxisStroke,
        double lastXAxisStroke, double step, double xAxisYCoordinate, double xScaling, int precision)
    {
        var pen = PenMagazine.GetPen(AxisPen);
        var countSteps = 0;

        //Defines that the min value is left
        if (lastXAxisStroke.IsLessThan(firstXAxisStroke, 1e-12))
        {
            (lastXAxisStroke, firstXAxisStroke) = (firstXAxisStroke, lastXAxisStroke);
        }

        do
        {
            var amountOfSteps = (int)Math.Floor(Math.Abs(lastXAxisStroke - firstXAxisStroke) / step);

            for (var i = 0; i <= amountOfSteps; i++)
            {
                var currentValue = firstXAxisStroke + (i * step);
                var referencePoint = new Point3D(currentValue, xAxisYCoordinate + OffsetYDirection, 0)
                    .ScalePoint(GetCorrectedBaryCentre(),  xScaling);

                if (referencePoint.X.IsLessThanOrEqualTo(
                        ProjectionRect.Left + (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                        1e-12))
                {
                    continue;
                }

                if (referencePoint.X.IsGreaterThanOrEqualTo(
                        ProjectionRect.Right - (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                        1e-12))
                {
                    continue;
                }

                var textPoint = g3.TransformToPaper(referencePoint);
                dc.DrawLine(pen, textPoint, new Point(textPoint.X, textPoint.Y + (reverseY ? 1.5 : -1.5)));

                var formattedText = AxisTextFont.CreateFormattedText(
                    FormatUnitOfLengthPlotValue(currentValue, false, precision, false),
                    Size.Empty, false);
                formattedText.TextAlignment = TextAlignment.Center;

                // Outside reversal the label's top lies its height plus 2.5 units above the tick
                // point, so the label clears the tick.
                dc.DrawText(formattedText,
                    new Point(textPoint.X,
                        textPoint.Y + (reverseY ? 2.5 : -1 * (formattedText.Height + 1.5 + 1))));

                countSteps++;
            }

            step *= 0.5;
        } while (countSteps == 0);
    }

    /// <summary>
    /// Caption is Abscissa or the plane's axis letter. It is placed one text width beyond the axis
    /// start, or two widths before it for a reversed x axis, so it clears the axis end either way.
    /// </summary>
    private void DrawXAxisLabel(DrawingContext dc, Point xAxisStart, bool reverseX)
    {
        var formattedText = AxisTextFont.CreateFormattedText(
            string.IsNullOrEmpty(Abscissa) ? _XText : ResolveSystemVariable(Abscissa), Size.Empty, false);

        var point = new Point(xAxisStart.X + (reverseX ? -2 * formattedText.Width : formattedText.Width),
            xAxisStart.Y - formattedText.Height / 2);

        dc.DrawText(formattedText, point);
    }

    /// <summary>
    /// Chooses the y-axis tick distance from how many data units fall on the axis's paper length,
    /// rounded to a neat value by PlotBaseHelper.RoundValueToNearest. It also returns the inset
    /// axis ends in data units and the first and last tick values. It halves the distance until
    /// those two values differ and reports the larger of the two precisions.
    /// </summary>
    private double CalculateIdealYAxisScaleDistance(Point yAxisStart, Point yAxisEnd, double yScaling,
        double yAxisXCoordinate, out Point3D first, out Point3D last, out double firstYAxisStroke,
        out double lastYAxisStroke, out int precision)
    {
        var distanceInScreenPixel = (new Vector3D(yAxisStart.X, yAxisStart.Y, 0) -
                                     new Vector3D(yAxisEnd.X, yAxisEnd.Y, 0)).Length;

        // A zero-length axis is replaced by 1e-12 so the division below stays finite.
        if (distanceInScreenPixel.IsEqualTo(0, 1e-12))
        {
            distanceInScreenPixel = 1e-12;
        }

        // Example: rectangle height 10, yScaling 1 and an axis 100 paper units long give 10 / 1 ×
        // 20 / 100 = 2 before rounding.
        var idealUnitValue =
            PlotBaseHelper.RoundValueToNearest(Math.Abs(ProjectionRect.Height) / yScaling * ProjectionRectDimensionCorrectionFactor / distanceInScreenPixel, out precision);

        // In inch mode the distance is rounded as inches and converted back with 25.4, so ticks
        // fall on round inch values.
        if (GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch)
        {
            idealUnitValue =
                PlotBaseHelper.RoundValueToNearest(idealUnitValue / 25.4,
                    out precision) * 25.4;
        }

        // Inset ends of the y axis, taken back to data units by the inverse scaling about the
        // permuted barycentre; swapped below so first is the smaller.
        first = new Point3D(yAxisXCoordinate + OffsetXDirection,
                ProjectionRect.Top + (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0)
            .ScalePoint(GetCorrectedBaryCentre(), 1.0, 1 / yScaling);

        last = new Point3D(yAxisXCoordinate + OffsetXDirection,
                ProjectionRect.Bottom - (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0)
            .ScalePoint(GetCorrectedBaryCentre(), 1.0, 1 / yScaling);

        if (first.Y.IsGreaterThan(last.Y, 1e-12))
        {
            (last, first) = (first, last);
        }

        //Ensures that there is always at least one value
        var onlyOneValueInGrid = true;
        var additionalPrecision = 0;
        // Example: ends 0.1 and 0.9 with distance 0.5 give ticks 0.5 and 0.5, which are equal, so
        // the distance halves to 0.25, giving 0.25 and 0.75. The continue jumps to the loop
        // condition, now false, which ends the loop.
        do
        {
            firstYAxisStroke = Math.Ceiling(first.Y / idealUnitValue) * idealUnitValue;
            lastYAxisStroke = Math.Floor(last.Y / idealUnitValue) * idealUnitValue;

            if (!firstYAxisStroke.IsEqualTo(lastYAxisStroke, 1e-12))
            {
                onlyOneValueInGrid = false;
                continue;
            }

            idealUnitValue = PlotBaseHelper.RoundValueToNearest(idealUnitValue * 0.5, out additionalPrecision);
        } while (onlyOneValueInGrid);

        // Halving can need more decimals than the first rounding, so the larger precision is kept
        // for the labels.
        if (additionalPrecision > precision)
        {
            precision = additionalPrecision;
        }

        return idealUnitValue;
    }

    /// <summary>
    /// Same procedure as CalculateIdealYAxisScaleDistance, using the rectangle width, xScaling and
    /// the left and right inset ends.
    /// </summary>
    private double CalculateIdealXAxisScaleDistance(Point xAxisStart, Point xAxisEnd, double xScaling, double xAxisYCoordinate,
        out Point3D first, out Point3D last, out double firstXAxisStroke, out double lastXAxisStroke, out int precision)
    {
        var distanceInScreenPixel = (new Vector3D(xAxisStart.X, xAxisStart.Y, 0) -
                                     new Vector3D(xAxisEnd.X, xAxisEnd.Y, 0)).Length;

        if (distanceInScreenPixel.IsEqualTo(0, 1e-12))
        {
            distanceInScreenPixel = 1e-12;
        }

        var idealUnitValue =
            PlotBaseHelper.RoundValueToNearest(Math.Abs(ProjectionRect.Width) / xScaling * ProjectionRectDimensionCorrectionFactor / distanceInScreenPixel, out precision);

        if (GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch)
        {
            idealUnitValue =
                PlotBaseHelper.RoundValueToNearest(idealUnitValue / 25.4,
                    out precision) * 25.4;
        }

        first = new Point3D(ProjectionRect.Left + (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                xAxisYCoordinate + OffsetYDirection, 0)
            .ScalePoint(GetCorrectedBaryCentre(), 1 / xScaling);

        last = new Point3D(ProjectionRect.Right - (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                xAxisYCoordinate + OffsetYDirection, 0)
            .ScalePoint(GetCorrectedBaryCentre(), 1 / xScaling);

        if (first.X.IsGreaterThan(last.X, 1e-12))
        {
            (last, first) = (first, last);
        }

        //Ensures that there is always at least one value
        var onlyOneValueInGrid = true;
        var additionalPrecision = 0;
        do
        {
            firstXAxisStroke = Math.Ceiling(first.X / idealUnitValue) * idealUnitValue;
            lastXAxisStroke = Math.Floor(last.X / idealUnitValue) * idealUnitValue;

            if (!firstXAxisStroke.IsEqualTo(lastXAxisStroke, 1e-12))
            {
                onlyOneValueInGrid = false;
                continue;
            }

            idealUnitValue = PlotBaseHelper.RoundValueToNearest(idealUnitValue * 0.5, out additionalPrecision);
        } while (onlyOneValueInGrid);

        if (additionalPrecision > precision)
        {
            precision = additionalPrecision;
        }

        return idealUnitValue;
    }

    /// <summary>
    /// Draws the x axis between the left and right insets at XAxisYCoordinate and the y axis
    /// between the top and bottom insets at YAxisXCoordinate, swapping ends for reversed axes. It
    /// returns the x-axis start and passes the other ends out. In Origin mode each axis moves onto
    /// the other coordinate's zero, its end moves to the crossing when that lies beyond it, and the
    /// tick offsets are set.
    /// </summary>
    private Point DrawCoordinateAxes(ThreeDGraphics g3, DrawingContext dc,
        AxisDataRelativeToProjectionRect axisData, out Point xAxisEnd, out Point yAxisEnd, out Point yAxisStart)
    {
        var axisPen = PenMagazine.GetPen(AxisPen);

        var xAxisDirectionInScreenPixel = g3.TransformVector(new Vector3D(1, 0, 0));
        var yAxisDirectionInScreenPixel = g3.TransformVector(new Vector3D(0, -1, 0)); //y axis points up

        xAxisDirectionInScreenPixel.Normalize();
        yAxisDirectionInScreenPixel.Normalize();

        var xAxisStart = g3.TransformToPaper(new Point3D(
            ProjectionRect.Right - (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor), axisData.XAxisYCoordinate,
            0));
        xAxisEnd =
            g3.TransformToPaper(new Point3D(ProjectionRect.Left + (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor),
                axisData.XAxisYCoordinate, 0));
        yAxisEnd = g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate,
            ProjectionRect.Bottom - (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0));
        yAxisStart = g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate,
            ProjectionRect.Top + (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor), 0));

        if (axisData.ReverseXAxis)
        {
            (xAxisStart, xAxisEnd) = (xAxisEnd, xAxisStart);
        }

        if (axisData.ReverseYAxis)
        {
            (yAxisStart, yAxisEnd) = (yAxisEnd, yAxisStart);
        }

        var transformationMatrix = CreatePlotPointTransformationMatrix();

        // Offsets reset on every call, so leaving Origin mode leaves no stale shift.
        OffsetYDirection = 0;
        OffsetXDirection = 0;

        if (LocationOfOrigin == LocationOfOrigin.Origin)
        {
            var scaleVector = transformationMatrix.Transform(new Vector3D(XAxisScaling, YAxisScaling, ZAxisScaling));

            var xAxisScaling = scaleVector.X;
            var yAxisScaling = scaleVector.Y;

            // The x-axis row becomes the paper Y of the point with vertical value zero, so the
            // axis passes through the data origin.
            xAxisEnd.Y = xAxisStart.Y = g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate, 0, 0)
                .ScalePoint(BaryCentre, xAxisScaling)).Y;

            if (!axisData.ReverseXAxis)
            {
                if (g3.TransformToPaper(new Point3D(0, axisData.XAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yAxisScaling)).X.IsLessThan(
                        xAxisEnd.X, 1e-12))
                {
                    xAxisEnd.X = g3.TransformToPaper(new Point3D(0, axisData.XAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yAxisScaling)).X;
                }
            }

            if (axisData.ReverseXAxis)
            {
                if (g3.TransformToPaper(new Point3D(0, axisData.XAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yAxisScaling)).X.IsGreaterThan(xAxisEnd.X, 1e-12))
                {
                    xAxisEnd.X = g3.TransformToPaper(new Point3D(0, axisData.XAxisYCoordinate, 0)
                        .ScalePoint(BaryCentre, 1.0, yAxisScaling)).X;
                }
            }

            // Later ticks at XAxisYCoordinate + OffsetYDirection thus land on vertical value zero,
            // the moved x axis.
            OffsetYDirection = -axisData.XAxisYCoordinate;

            yAxisEnd.X = yAxisStart.X = g3.TransformToPaper(new Point3D(0, axisData.XAxisYCoordinate, 0)
                .ScalePoint(BaryCentre, 1.0, yAxisScaling)).X;

            if (!axisData.ReverseYAxis)
            {
                if (g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate, 0, 0)
                        .ScalePoint(BaryCentre, xAxisScaling)).Y.IsLessThan(
                        yAxisEnd.Y, 1e-12))
                {
                    yAxisEnd.Y = g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate, 0, 0)
                        .ScalePoint(BaryCentre, xAxisScaling)).Y;
                }
            }

            if (axisData.ReverseYAxis)
            {
                if (g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate, 0, 0)
                        .ScalePoint(BaryCentre, xAxisScaling)).Y.IsGreaterThan(yAxisEnd.Y, 1e-12))
                {
                    yAxisEnd.Y = g3.TransformToPaper(new Point3D(axisData.YAxisXCoordinate, 0, 0)
                        .ScalePoint(BaryCentre, xAxisScaling)).Y;
                }
            }

            // Likewise, ticks on the y axis land on horizontal value zero.
            OffsetXDirection = -axisData.YAxisXCoordinate;
        }

        dc.DrawLine(axisPen, xAxisStart, xAxisEnd);
        dc.DrawLine(axisPen, yAxisStart, yAxisEnd);

        return xAxisStart;
    }

    /// <summary>
    /// Permutes BaryCentre the same way CreatePlotPointTransformationMatrix permutes points, so it
    /// can be the scaling centre for values already in drawing-plane coordinates. Example: YZ turns
    /// (1, 2, 3) into (2, 3, 1).
    /// </summary>
    private Point3D GetCorrectedBaryCentre()
    {
        return CalculatedProjectionPlane switch
        {
            ProjectionPlane.XY => new Point3D(BaryCentre.X, BaryCentre.Y, BaryCentre.Z),
            ProjectionPlane.YX => new Point3D(BaryCentre.Y, BaryCentre.X, BaryCentre.Z),
            ProjectionPlane.XZ => new Point3D(BaryCentre.X, BaryCentre.Z, BaryCentre.Y),
            ProjectionPlane.ZX => new Point3D(BaryCentre.Z, BaryCentre.X, BaryCentre.Y),
            ProjectionPlane.YZ => new Point3D(BaryCentre.Y, BaryCentre.Z, BaryCentre.X),
            ProjectionPlane.ZY => new Point3D(BaryCentre.Z, BaryCentre.Y, BaryCentre.X),
            _ => BaryCentre
        };
    }

    /// <summary>
    /// Puts the y axis at the inset of whichever vertical edge has the smaller absolute value,
    /// flagging it reversed when that is the right edge. Example: Left −10, Right 2 and width 12
    /// give a reversed axis at 2 − 0.6 = 1.4. The x axis is placed the same way between Top, the
    /// smaller Y of a Rect, and Bottom.
    /// </summary>
    private AxisDataRelativeToProjectionRect GetAxesPositionAndOrientationRelativeToProjectionRect()
    {
        var axisData = new AxisDataRelativeToProjectionRect
        {
            XAxisYCoordinate = 0,
            YAxisXCoordinate = 0,
            ReverseXAxis = false,
            ReverseYAxis = false
        };

        if (Math.Abs(ProjectionRect.Right).IsGreaterThanOrEqualTo(Math.Abs(ProjectionRect.Left), 1e-12))
        {
            axisData.YAxisXCoordinate =
                ProjectionRect.Left + (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor);
        }
        else
        {
            axisData.ReverseXAxis = true;
            axisData.YAxisXCoordinate =
                ProjectionRect.Right - (ProjectionRect.Width / ProjectionRectDimensionCorrectionFactor);
        }

        if (Math.Abs(ProjectionRect.Top).IsGreaterThanOrEqualTo(Math.Abs(ProjectionRect.Bottom), 1e-12))
        {
            axisData.XAxisYCoordinate =
                ProjectionRect.Bottom - (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor);
        }
        else
        {
            axisData.ReverseYAxis = true;
            axisData.XAxisYCoordinate =
                ProjectionRect.Top + (ProjectionRect.Height / ProjectionRectDimensionCorrectionFactor);
        }

        return axisData;
    }

    /// <summary>
    /// Draws the nominal curve. Each list from GetDataForDrawingNominalValue is scaled about
    /// BaryCentre, permuted, sent to paper space and drawn as an open polyline. With
    /// ConnectStartEnd a line then joins the first point of the first list to the last point of the
    /// last list.
    /// </summary>
    protected override void DrawNominalValue(ThreeDGraphics g3, DrawingContext dc,
        DirPoint<TPoint, TGeometry>[] plotPoints)
    {
        if (Data?.CurrentData == null)
        {
            return;
        }

        var nominalValueData = GetDataForDrawingNominalValue();

        var pen = PenMagazine.GetPen(NominalValuePen);
        var points = new List<Point>();
        var matrix = CreatePlotPointTransformationMatrix();

        //Draw the curves.
        foreach (var values in nominalValueData.NominalValueDataList)
        {
            points.AddRange(values.Select(
                value => g3.TransformToPaper(
                    matrix.Transform(
                        value.Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling)))));
            // Lists with fewer than two points are skipped without clearing, so their points stay
            // and are joined with the next list's points.
            if (!points.IsMultiple())
            {
                continue;
            }

            // A list is drawn if ShouldDrawGeometryWithPoints accepts it or the current
            // characteristic is the last of its identical ones.
            if (!ShouldDrawGeometryWithPoints(points) && !IsCharacteristicOfCurrentDataLastOfIdenticalCharacteristics())
            {
                continue;
            }

            dc.DrawGeometry(null, pen, WpfTools.CreatePolygonGeometry(false, true, points));

            points.Clear();
            if (ConnectSegments)
            {
                // Removes the list's last point from the list held in nominalValueData, which the
                // start-end line below reads.
                values.RemoveAt(values.Count - 1);
            }
        }

        // No closing line without ConnectStartEnd, without lists, or when a single list holds a
        // single point.
        if (!ConnectStartEnd || nominalValueData.IsEmpty ||
            (nominalValueData.Count == 1 && nominalValueData.First.IsSingle()))
        {
            return;
        }

        //Draw start-end connection
        var firstPoint = g3.TransformToPaper(
            matrix.Transform(nominalValueData.First[0].Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling)));

        var lastPoint = g3.TransformToPaper(
            matrix.Transform(nominalValueData.Last[nominalValueData.Last.Count - 1].Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling)));

        dc.DrawLine(pen, firstPoint, lastPoint);
    }

    /// <summary>
    /// Splits the visible segments of the current plot into one point list per segment. With
    /// ConnectSegments each list after the first starts with the last point of the previous one, so
    /// the drawn curves join: segments [a, b] and [c, d] give [a, b] and [b, c, d]. Each list is a
    /// copy, so clearing tmpPoints does not touch it.
    /// </summary>
    private NominalValueData GetDataForDrawingNominalValue()
    {
        var tmpPoints = new List<TPoint>();
        var nominalValueData = new NominalValueData( [] );

        foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
        {
            if (ConnectSegments && !tmpPoints.IsEmpty() )
            {
                var storeValue = tmpPoints.Last();
                tmpPoints.Clear();
                tmpPoints.Add(storeValue);
            }
            else
            {
                tmpPoints.Clear();
            }

            tmpPoints.AddRange(segment.Points);
            nominalValueData.NominalValueDataList.Add( [..tmpPoints] );
        }

        return nominalValueData;
    }

    /// <summary>
    ///   Draws the tolerances.
    /// </summary>
    /// <param name="g3">The ThreeDGraphics.</param>
    /// <param name="dc">The Drawingcontext.</param>
    /// <param name="plotPoints">The status filtered plotpoints.</param>
    protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc,
        DirPoint<TPoint, TGeometry>[] plotPoints)
    {
        if (Data?.CurrentData == null)
        {
            return;
        }

        var pen = PenMagazine.GetPen(TolerancesPen);
        var absolutMatrix = CreatePlotPointTransformationMatrix();
        var lowerPoints = new List<Point>();
        var upperPoints = new List<Point>();
        var lowerCurvePoints = new List<Point>();
        var upperCurvePoints = new List<Point>();

        // With ConnectSegments both lists keep the previous segment's last point as a seed, which
        // GetRange(1, …) leaves out again when drawing.
        foreach (var segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
        {
            if (ConnectSegments && !lowerPoints.IsEmpty())
            {
                var storePoint = lowerPoints.Last();
                lowerPoints.Clear();
                lowerPoints.Add(storePoint);
                storePoint = upperPoints.Last();
                upperPoints.Clear();
                upperPoints.Add(storePoint);
            }
            else
            {
                lowerPoints.Clear();
                upperPoints.Clear();
            }

            //Upper tolerance
            foreach (var point in segment.Points)
            {
                // Tolerance offsets use the same inverse-scaled, normalised direction as the plot
                // rays. A missing tolerance or bound makes the nullable product null and the
                // offset zero, so that point lies on the nominal curve.
                var normDir = point.Direction.ToVector3D().ScaleVector(1.0 / XAxisScaling, 1.0 / YAxisScaling, 1.0 / ZAxisScaling);
                normDir.Normalize();

                var upperTran = absolutMatrix.Transform(point.GetTolerance()?.Upper * normDir ?? new Vector3D());
                upperTran = new Vector3D(upperTran.X, upperTran.Y, 0.0);

                var startPointUpper = new DirPoint<TPoint, TGeometry>(
                    absolutMatrix.Transform(
                        point.Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling)), upperTran);

                // The plot Scaling is applied to the DirPoint through PerformErrorScaling before
                // the point goes to paper space.
                var pointUpper =
                    g3.TransformToPaper(startPointUpper.PerformErrorScaling(Scaling));
                // lowerPoints collects the upper-bound points and upperPoints the lower-bound
                // points. Both are drawn with the same pen, so the naming only affects which band
                // each closing line joins.
                lowerPoints.Add(pointUpper);

                //Lower tolerance
                var normDir1 = point.Direction.ToVector3D().ScaleVector(1.0 / XAxisScaling, 1.0 / YAxisScaling, 1.0 / ZAxisScaling);
                normDir1.Normalize();

                var localLowerTran =
                    absolutMatrix.Transform(point.GetTolerance()?.Lower * normDir1 ?? new Vector3D());
                localLowerTran = new Vector3D(localLowerTran.X, localLowerTran.Y, 0.0);

                var startPointLower =
                    new DirPoint<TPoint, TGeometry>(
                        absolutMatrix.Transform(
                            point.Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling)),
                        localLowerTran);

                var pointLower =
                    g3.TransformToPaper(startPointLower.PerformErrorScaling(Scaling));
                upperPoints.Add(pointLower);
            }

            // Each band is drawn under the same condition as the nominal curve, and whatever is
            // drawn is kept for the closing lines.
            if (lowerPoints.IsMultiple())
            {
                if (ShouldDrawGeometryWithPoints(lowerPoints) || IsCharacteristicOfCurrentDataLastOfIdenticalCharacteristics())
                {
                    dc.DrawGeometry(null, pen,
                        WpfTools.CreatePolygonGeometry(false, true,
                            ConnectSegments ? lowerPoints.GetRange(1, lowerPoints.Count - 1) : lowerPoints));
                    lowerCurvePoints.AddRange(ConnectSegments
                        ? lowerPoints.GetRange(1, lowerPoints.Count - 1)
                        : lowerPoints);
                }
            }

            if (upperPoints.IsMultiple())
            {
                if (ShouldDrawGeometryWithPoints(upperPoints) || IsCharacteristicOfCurrentDataLastOfIdenticalCharacteristics())
                {
                    dc.DrawGeometry(null, pen,
                        WpfTools.CreatePolygonGeometry(false, true,
                            ConnectSegments ? upperPoints.GetRange(1, upperPoints.Count - 1) : upperPoints));
                    upperCurvePoints.AddRange(ConnectSegments
                        ? upperPoints.GetRange(1, upperPoints.Count - 1)
                        : upperPoints);
                }
            }
        }

        // Closing lines join the first and last drawn point of each band; they need
        // ConnectStartEnd and at least two accumulated points in upperCurvePoints.
        if (!ConnectStartEnd || !upperCurvePoints.IsMultiple() )
        {
            return;
        }

        dc.DrawLine(pen, upperCurvePoints[0],
             upperCurvePoints[upperCurvePoints.Count - 1]);

        dc.DrawLine(pen, lowerCurvePoints[0],
            lowerCurvePoints[lowerCurvePoints.Count - 1]);
    }

    /// <summary>
    /// Fills the element's full area in millimetres unless the brush is a solid transparent one.
    /// </summary>
    protected override void DrawBackground(ThreeDGraphics g3, DrawingContext dc)
    {
        if (!BackgroundBrush.IsSolidTransparentBrush())
        {
            dc.DrawRectangle(BackgroundBrush.CreateBrush(), null, new Rect(Transform.Size.AsMm));
        }
    }

    /// <summary>
    /// Applies the plane permutation only while the base coordinate system is drawn and restores
    /// the previous matrix afterwards, so later drawing is unaffected.
    /// </summary>
    protected override void DrawCoordinateSystem(ThreeDGraphics g3, DrawingContext dc)
    {
        var storedMatrix = g3.CurrentMatrix;
        g3.MultiplyMatrix(CreatePlotPointTransformationMatrix());
        base.DrawCoordinateSystem(g3, dc);
        g3.SetMatrix(storedMatrix);
    }

    /// <summary>
    /// Moves ProjectionPlane and LocationOfOrigin to fixed positions and adds three composite
    /// groups: axis scalings in three columns, the helper grid with its distance and pen, and the
    /// polar plot with its counts, radius and pen. It removes the Rotation entry and hides the
    /// base-grid group.
    /// </summary>
    public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
    {
        base.AdjustProperties(propertyDescriptors);

        propertyDescriptors[nameof(ProjectionPlane)].EditorProperties.Position = 4;
        propertyDescriptors[nameof(LocationOfOrigin)].EditorProperties.Position = 6;

        var propertyDescriptorForXYZAxisScaling = new PropertyDescriptor(AxisScalingGroup)
        {
            Name = ResourceHelper.Get<CurveplotElementBase>("Prop.AxisScaling_Group"),
            Description = ResourceHelper.Get<CurveplotElementBase>(AxisScalingGroup),
            Category = WellKnownCategories.Axis,
            EditorProperties = new CompositeEditorPropertyAttribute( nameof(XAxisScaling), nameof(YAxisScaling),
                nameof(ZAxisScaling))
            {
                EntryType = EditorPropertyEntryType.Properties,
                PresenterType = typeof(NumericValueListPropertyViewModel),
                Position = 7
            },
            Metadata = new NumericPropertyMetadataAttribute
            {
                ColumnCount = 3,
                ResourceType = typeof(CurveplotElementBase),
                Step = 0.1
            }
        };

        propertyDescriptors.Add(propertyDescriptorForXYZAxisScaling);

        var propertyDescriptorForCurveplotGuideLines = new PropertyDescriptor(CurveplotGuideLinesGroup)
        {
            // Name is using the same resource id as GuideLines_Group is already using and which belongs to FormplotBase. 
            Name = ResourceHelper.Get<FormplotBase>("Prop.GuideLines_Group"),
            Description = ResourceHelper.Get<CurveplotElementBase>("ShowGridWithHelperLines"),
            Category = WellKnownCategories.Appearance,
            EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowHelperGrid), nameof(HelperGridlineDistance), $"{nameof(PenMagazine)}.{nameof(AuxiliaryLinesPen)}")
            {
                Position = 15,
                GroupProperty = nameof(ShowHelperGrid),
                CollapseChildrenByDefault = true,
                SortChildren = false
            }
        };

        propertyDescriptors.Add(propertyDescriptorForCurveplotGuideLines);

        // The polar group is only shown in Origin mode, judged from LocationOfOrigin at the time
        // AdjustProperties runs.
        var propertyDescriptorPolarPlotGroup = new PropertyDescriptor("PolarPlotGroup")
        {
            Name = ResourceHelper.Get<CurveplotElementBase>("Prop.PolarPlotGroup"),
            Description = ResourceHelper.Get<CurveplotElementBase>(nameof(ShowPolarPlot)),
            Category = WellKnownCategories.Appearance,
            IsVisible = LocationOfOrigin == LocationOfOrigin.Origin,
            EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowPolarPlot), nameof(RadialHelperLinesCount), nameof(CircularHelperLinesCount), nameof(PolarPlotRadius),
                    $"{nameof(PenMagazine)}.{PolarPlotLinesPen}")
            {
                Position = 100,
                GroupProperty = nameof(ShowPolarPlot),
                CollapseChildrenByDefault = true,
                SortChildren = false
            }
        };

        propertyDescriptors.Add(propertyDescriptorPolarPlotGroup);

        propertyDescriptors.Remove(nameof(Rotation));
        propertyDescriptors[BaseGridGroup].IsVisible = false;
    }

    /// <summary>
    /// Two elements are named differently from their properties, ShowGridWithHelperLines and
    /// IntervalSubdivision, and Deserialize must match them. Axis scalings are written through
    /// their getters, so a stored value at or below zero is saved as 1.0.
    /// </summary>
    public override void Serialize(IWritableNode node)
    {
        base.Serialize(node);

        node.WriteEnumElement(nameof(ProjectionPlane), ProjectionPlane);

        node.WriteDoubleElement(nameof(XAxisScaling), XAxisScaling);
        node.WriteDoubleElement(nameof(YAxisScaling), YAxisScaling);
        node.WriteDoubleElement(nameof(ZAxisScaling), ZAxisScaling);

        node.WriteEnumElement(nameof(LocationOfOrigin), LocationOfOrigin);
        node.WriteBooleanElement("ShowGridWithHelperLines", ShowHelperGrid);
        node.WriteDoubleElement("IntervalSubdivision", _HelperGridlineDistance);
        node.WriteBooleanElement(nameof(ShowPolarPlot), ShowPolarPlot);
        node.WriteIntegerElement(nameof(RadialHelperLinesCount), RadialHelperLinesCount);
        node.WriteIntegerElement(nameof(CircularHelperLinesCount), CircularHelperLinesCount);
        node.WriteDoubleElement(nameof(PolarPlotRadius), PolarPlotRadius);
    }

    /// <summary>
    /// Returns true once the base or this class consumed the element, and false for unknown names.
    /// Values go straight into the fields, bypassing the setters' range checks and side effects
    /// such as LocationOfOrigin turning the polar plot off.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
        if (base.Deserialize(node))
        {
            return true;
        }

        switch (node.Name)
        {
            case nameof(ProjectionPlane):
                _ProjectionPlane = node.ReadEnumElement<ProjectionPlane>();
                return true;

            case nameof(XAxisScaling):
                _XAxisScaling = node.ReadDoubleElement();
                return true;

            case nameof(YAxisScaling):
                _YAxisScaling = node.ReadDoubleElement();
                return true;

            case nameof(ZAxisScaling):
                _ZAxisScaling = node.ReadDoubleElement();
                return true;

            case nameof(LocationOfOrigin):
                _LocationOfOrigin = node.ReadEnumElement<LocationOfOrigin>();
                return true;

            case "ShowGridWithHelperLines":
                _ShowHelperGrid = node.ReadBooleanElement();
                return true;

            case "IntervalSubdivision":
                _HelperGridlineDistance = node.ReadDoubleElement();
                return true;

            case nameof(ShowPolarPlot):
                _ShowPolarPlot = node.ReadBooleanElement(); 
                return true;

            case nameof(RadialHelperLinesCount):
                _RadialHelperLinesCount = node.ReadIntegerElement(); 
                return true;

            case nameof(CircularHelperLinesCount):
                _CircularHelperLinesCount = node.ReadIntegerElement(); 
                return true;

            case nameof(PolarPlotRadius):
                _PolarPlotRadius = node.ReadDoubleElement(); 
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Axis-aligned extents over X, Y and Z. Its ratio helpers decide when one side is so much
    /// smaller than the other, with a ratio outside 0.05..20, that ProjectionRect gives it a
    /// minimum size of 0.2 times the other side.
    /// </summary>
    public struct MinimumMaximumPoints
    {
        /// <summary>
        /// Ratio bounds: 20 above and its reciprocal 0.05 below.
        /// </summary>
        private const double UpperDeltaRatioBound = ProjectionRectDimensionCorrectionFactor;
        private const double LowerDeltaRatioBound = 0.05;
        /// <summary>
        /// Tolerance for treating an extent as zero.
        /// </summary>
        private const double DefaultPrecision = 1e-15;

        public MinimumMaximumPoints(double minimumX, double maximumX, double minimumY, double maximumY, double minimumZ,
            double maximumZ)
        {
            MinimumX = minimumX;
            MaximumX = maximumX;
            MinimumY = minimumY;
            MaximumY = maximumY;
            MinimumZ = minimumZ;
            MaximumZ = maximumZ;
        }

        public double MinimumX { get; set; }

        public double MaximumX { get; set; }

        public double MinimumY { get; set; }

        public double MaximumY { get; set; }

        public double MinimumZ { get; set; }

        public double MaximumZ { get; set; }

        /// <summary>
        /// An axis counts as empty when it is valid and its extent is within 1e-15 of zero.
        /// </summary>
        public bool IsEmptyX => IsValidX && (MaximumX - MinimumX).IsEqualTo(0, DefaultPrecision);

        public bool IsEmptyY => IsValidY && (MaximumY - MinimumY).IsEqualTo(0, DefaultPrecision);

        public bool IsEmptyZ => IsValidZ && (MaximumZ - MinimumZ).IsEqualTo(0, DefaultPrecision);

        public bool IsEmpty => IsEmptyX && IsEmptyY && IsEmptyZ;

        /// <summary>
        /// Valid once the axis has left its MaxValue/MinValue seeds; Empty, all zeros, counts as
        /// both valid and empty.
        /// </summary>
        public bool IsValidX => (MinimumX < double.MaxValue) && (MaximumX > double.MinValue);

        public bool IsValidY => (MinimumY < double.MaxValue) && (MaximumY > double.MinValue);

        public bool IsValidZ => (MinimumZ < double.MaxValue) && (MaximumZ > double.MinValue);

        public bool IsValid => IsValidX && IsValidY && IsValidZ;

        public static MinimumMaximumPoints Empty { get; } = new(0, 0, 0, 0, 0, 0);

        #region Tolerance interval helper functions

        /// <summary>
        /// Returns 1.0 for an invalid X axis or fully empty extents. A zero Y extent with a
        /// non-zero X extent divides to infinity, which lies outside the interval. Example: X 100
        /// and Y 2 give 50.
        /// </summary>
        private double GetXYRatio()
        {
            if (!IsValidX || IsEmpty)
            {
                return 1.0;
            }

            return Math.Abs((MaximumX - MinimumX) / (MaximumY - MinimumY));
        }

        private double GetYXRatio()
        {
            if (!IsValidX || IsEmpty)
            {
                return 1.0;
            }

            return Math.Abs((MaximumY - MinimumY) / (MaximumX - MinimumX));
        }

        private bool IsXYRatioOutOfInterval()
        {
            var XYRatio = GetXYRatio();

            return XYRatio.IsGreaterThan(UpperDeltaRatioBound, 1e-12) || XYRatio.IsLessThan(LowerDeltaRatioBound, 1e-12);
        }

        private bool IsXYRatioGreaterThanYXRatio()
        {
            return GetXYRatio().IsGreaterThan(GetYXRatio(), 1e-12);
        }

        /// <summary>
        /// Width needs a minimum when the ratio is out of the interval and X is not the larger
        /// side; height needs one when X is the larger side.
        /// </summary>
        public bool IsMinimumProjectRectWidthNeeded()
        {
            return IsXYRatioOutOfInterval() && !IsXYRatioGreaterThanYXRatio();
        }

        public bool IsMinimumProjectRectHeightNeeded()
        {
            return IsXYRatioOutOfInterval() && IsXYRatioGreaterThanYXRatio();
        }

        /// <summary>
        /// Minimum height is 0.2 of the X extent, or 1 if X is empty; minimum width mirrors this
        /// with the Y extent. Example: an X extent of 100 gives a height of 20.
        /// </summary>
        public double GetMinimumProjectRectHeight()
        {
            return IsEmptyX ? 1 : 0.2 * (MaximumX - MinimumX);
        }

        public double GetMinimumProjectRectWidth()
        {
            return IsEmptyY ? 1 : 0.2 * (MaximumY - MinimumY);
        }

        public double GetProjectRectHeight()
        {
            return IsEmptyY ? 1 : (MaximumY - MinimumY);
        }

        public double GetProjectRectWidth()
        {
            return IsEmptyX ? 1 : (MaximumX - MinimumX);
        }

        /// <summary>
        /// Start coordinate placing the minimum-size side half its size below the data minimum; 1
        /// when this axis's extent is empty.
        /// </summary>
        public double GetShiftedXPos()
        {
            return IsEmptyX ? 1 : (MinimumX - (GetMinimumProjectRectWidth() / 2));
        }

        public double GetShiftedYPos()
        {
            return IsEmptyY ? 1 : (MinimumY - (GetMinimumProjectRectHeight() / 2));
        }

        #endregion
    }

    /// <summary>
    /// Holds the per-segment nominal point lists; First and Last return a fresh empty list when
    /// there are none.
    /// </summary>
    private struct NominalValueData(List<List<TPoint>> nominalValueDataList)
    {
        public List<List<TPoint>> NominalValueDataList { get; } = nominalValueDataList;

        public bool IsEmpty => NominalValueDataList.IsEmpty();

        public int Count => NominalValueDataList.Count;

        public List<TPoint> First => IsEmpty ? [] : NominalValueDataList.First();

        public List<TPoint> Last => IsEmpty ? [] : NominalValueDataList.Last();
    }

    /// <summary>
    /// Axis positions in data coordinates and reversal flags, computed by
    /// GetAxesPositionAndOrientationRelativeToProjectionRect and read by the axis, tick and grid
    /// drawing.
    /// </summary>
    private struct AxisDataRelativeToProjectionRect
    {
        public double XAxisYCoordinate { get; set; }

        public double YAxisXCoordinate { get; set; }

        public bool ReverseXAxis { get; set; }

        public bool ReverseYAxis { get; set; }
    }
}
