/*
 * Draws a measured circle-in-profile formplot as a round chart in a fixed square from -1 to 1.
 * Each measured point sits on a nominal circle at its angle and is pushed outward or inward along
 * that angle by its scaled deviation. The host base class calls the overrides here in its own
 * order: it builds the grid spokes and plot points, turns them into paper positions, then draws
 * tolerances, the nominal circle with its guides, connection lines, markers and angle labels. A
 * second curve can be drawn with its own scaling. Properties, pens and the property grid layout
 * are set up here and saved through the node serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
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
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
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
using ContentAlignment = System.Drawing.ContentAlignment;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
  /// <summary>
  /// Polar formplot element. It shares Data, Scaling, ProjectionScaling and PenMagazine with
  /// GenericFormplotBase and only changes how points are placed, scaled, drawn and shown in the
  /// editor.
  /// </summary>
  [ToolboxVisible(true)]
  [RuntimeModifier(typeof (RotatablePlotViewModel))]
  [Zenlelio.WELVIREL.NGPS.Attributes.Icon(typeof (CircleprofileplotElement))]
  [Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NTooltip("Tooltip", typeof (CircleprofileplotElement))]
  [Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NDescription("Description", typeof (CircleprofileplotElement))]
  [TooltipHandler(typeof (CircleProfilePlotElementTooltipProvider))]
  public sealed class CircleprofileplotElement : GenericFormplotBase<CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry>
  {
    /// <summary>
    /// A square from -1 to 1 on both axes. Nominal radii from 0.3 to 0.7 and grid spokes of length
    /// 0.95 all fit inside it.
    /// </summary>
    private static readonly Rect DefaultProjectionRect = new Rect(-1.0, -1.0, 2.0, 2.0);
    /// <summary>
    /// Number of straight pieces used for each drawn circle. The angle step 0.08975979010256552
    /// used below equals 2π/70, so 70 steps make one full turn in radians.
    /// </summary>
    private const int NominalCircleResolution = 70;
    /// <summary>
    /// Pen keys are string constants so the Deserialize switch can use them as case labels. They
    /// must match the literal names passed to CreatePen and SetPosition, or saved pen styles will
    /// not be restored.
    /// </summary>
    private const string TouchingPointGuidePen = "TouchingpointGuidePen";
    private const string TouchingNominalPointGuidePen = "TouchingNominalpointGuidePen";
    private const string TouchingGuidePen = "TouchingGuidePen";
    private const string TouchingParallelGuidePen = "TouchingParallelGuidePen";
    private const string TouchingPointTolerancePen = "TouchingpointTolerancePen";
    private const string OrientationGuidePen = "OrientationGuidePen";
    private const string BendingCirclePen = "BendingCirclePen";
    /// <summary>
    /// Number of angular grid spokes. The property metadata limits it to 2..1000 with a default of
    /// 8.
    /// </summary>
    private int _GridSegmentCount = 8;
    private bool _DrawSecondCurve = true;
    /// <summary>
    /// Extra scaling factor for the second curve. The constructor subscribes to this default
    /// instance, so edits to it raise a change notification before any setter runs.
    /// </summary>
    private AutoValue _SecondErrorScaling = new AutoValue();

    /// <summary>
    /// The attribute limits rotation to the Z axis, which keeps the circle flat in the drawing
    /// plane. Get and set pass straight through to the base.
    /// </summary>
    [AllowedRotationAttribute(AllowedRotation.Z)]
    public override Vector3D Rotation
    {
      get
      {
        return base.Rotation;
      }
      set
      {
        base.Rotation = value;
      }
    }

    /// <summary>
    /// Peaks are never shown on this plot. Hiding the property from the browser stops the grid from
    /// offering a switch that has no effect.
    /// </summary>
    [Browsable(false)]
    public override bool PeaksVisible
    {
      get
      {
        return false;
      }
    }

    [I18NName("Prop.SecondErrorScaling", typeof (CircleprofileplotElement))]
    [I18NDescription("SecondErrorScaling", typeof (CircleprofileplotElement))]
    [Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorProperty]
    [NumericPropertyMetadata]
    [I18NCategory("General", typeof (WellKnownCategories))]
    public AutoValue SecondErrorScaling
    {
      get
      {
        return this._SecondErrorScaling;
      }
      // A null value is ignored and the current object is kept. The old instance is unsubscribed
      // before the new one is attached, so only the current instance's Changed events reach
      // SecondErrorScaling_Changed.
      set
      {
        if (value == null)
          return;
        if (this._SecondErrorScaling != null)
          this._SecondErrorScaling.Changed -= new EventHandler(this.SecondErrorScaling_Changed);
        this._SecondErrorScaling = value;
        this._SecondErrorScaling.Changed += new EventHandler(this.SecondErrorScaling_Changed);
        this.OnChanged("SecondErrorScaling");
      }
    }

    [I18NDescription("DrawSecondCurve", typeof (CircleprofileplotElement))]
    [Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorProperty]
    [I18NCategory("General", typeof (WellKnownCategories))]
    [I18NName("Prop.DrawSecondCurve", typeof (CircleprofileplotElement))]
    public bool DrawSecondCurve
    {
      get
      {
        return this._DrawSecondCurve;
      }
      // Set is given the property name, so the base can compare the values and raise a
      // notification under that name.
      set
      {
        this.Set<bool>(ref this._DrawSecondCurve, value, "DrawSecondCurve");
      }
    }

    /// <summary>
    /// The effective scale of the second curve: ProjectionScaling times the second factor, with a
    /// floor of 1E-12 so it is never zero or negative. For example, ProjectionScaling 5 and factor
    /// 2 give 10, and a factor of 0 gives 1E-12.
    /// </summary>
    [Browsable(false)]
    private double SecondScaling
    {
      get
      {
        return Math.Max(this.ProjectionScaling * this.SecondErrorScaling.Factor, 1E-12);
      }
    }

    /// <summary>
    /// This plot draws one data set at a time, so the multi-plot, segment selection and segment
    /// connection features are all turned off.
    /// </summary>
    public override bool SupportsMultiPlots
    {
      get
      {
        return false;
      }
    }

    public override bool SupportsSegmentSelection
    {
      get
      {
        return false;
      }
    }

    public override bool SupportsSegmentConnection
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// The radius of the nominal circle, in projection units. It is 0.6 by default. When Data.Data
    /// passes the IsMultiple check, it becomes 0.3 + CurrentDataIndex × 0.4 / Length. With 4 data
    /// sets and index 2 that is 0.3 + 0.2 = 0.5, so the values stay in the range 0.3 to 0.7.
    /// </summary>
    private double NominalCircleRadius
    {
      get
      {
        double result = 0.6;
        if (this.Data != null && this.Data.Data != null && this.Data.Data.IsMultiple<GenericFormplotData<CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry>>())
          result = 0.3 + (double) this.Data.CurrentDataIndex * 0.39999999999999997 / (double) this.Data.Data.Length;
        return result;
      }
    }

    [NumericPropertyMetadata(Default = 8, MinValue = 2.0, MaxValue = 1000.0)]
    [I18NCategory("General", typeof (WellKnownCategories))]
    [I18NDescription("GridSegmentCount", typeof (CircleprofileplotElement))]
    [Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorProperty]
    [I18NName("Prop.GridSegmentCount", typeof (CircleprofileplotElement))]
    public int GridSegmentCount
    {
      get
      {
        return this._GridSegmentCount;
      }
      set
      {
        this.Set<int>(ref this._GridSegmentCount, value, "GridSegmentCount");
      }
    }

    protected override Rect ProjectionRect
    {
      get
      {
        return CircleprofileplotElement.DefaultProjectionRect;
      }
    }

    /// <summary>
    /// Sets a 4 by 4 grid, attaches the change handler to the default second scaling, and raises a
    /// change notification so the element is refreshed after it is built.
    /// </summary>
    public CircleprofileplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
      : base(inspectionPlanService, formplotProvider, dataBindingService)
    {
      this.GridDimensionX = this.GridDimensionY = 4;
      this._SecondErrorScaling.Changed += new EventHandler(this.SecondErrorScaling_Changed);
      this.OnChanged("");
    }

    /// <summary>
    /// Uses the base result unless it is NaN. Without current data the result is 1. Otherwise the
    /// deviations of the visible, filter-passing points and the tolerance limits give the largest
    /// absolute deviation d. The scale is 0.9 × half the gap left between the circle and the edge,
    /// divided by ProjectionScaling × d. For r = 0.6 the gap term is 0.5 × (1 − 0.6) = 0.2, giving
    /// 0.18. With d = 0.02 and ProjectionScaling 1 the raw value is 9, before RoundValue.
    /// </summary>
    protected internal override double CalculateAutoScale(int status)
    {
      double autoScale = base.CalculateAutoScale(status);
      if (!double.IsNaN(autoScale))
        return autoScale;
      if (this.Data == null || this.Data.CurrentData == null)
        return 1.0;
      IEnumerable<CircleInProfilePoint> visiblePoints = ((IEnumerable<Segment<CircleInProfilePoint, CircleInProfileGeometry>>) ((Formplot<CircleInProfilePoint, CircleInProfileGeometry>) this.Data.CurrentData.Formplot.Data).Segments).Where<Segment<CircleInProfilePoint, CircleInProfileGeometry>>(new Func<Segment<CircleInProfilePoint, CircleInProfileGeometry>, bool>(this.IsSegmentVisible)).SelectMany<Segment<CircleInProfilePoint, CircleInProfileGeometry>, CircleInProfilePoint>((Func<Segment<CircleInProfilePoint, CircleInProfileGeometry>, IEnumerable<CircleInProfilePoint>>) (seg => ((IEnumerable<CircleInProfilePoint>) seg.Points).Where<CircleInProfilePoint>((Func<CircleInProfilePoint, bool>) (p => p.CheckFilter(status)))));
      double? min;
      double? max;
      (min, max) = this.CalculateRange(visiblePoints);
      // Both values are null only when there are no points and no tolerance limits, and then the
      // scale stays at 1.
      if (min.HasValue && max.HasValue)
      {
        double maxDeviation = Math.Max(Math.Abs(max.Value), Math.Abs(min.Value));
        return PlotBaseHelper.RoundValue(0.9 * (0.5 * (1.0 - Math.Max(this.NominalCircleRadius, 1.0 - this.NominalCircleRadius))) / (this.ProjectionScaling * maxDeviation));
      }
      return 1.0;
    }

    /// <summary>
    /// Returns the smallest and largest deviation among the given points. Each tolerance limit that
    /// is present widens both ends, so the range always covers the tolerance band. It reads
    /// Data.CurrentData directly, so the caller must have checked that it is not null.
    /// </summary>
    private (double? min, double? max) CalculateRange(IEnumerable<CircleInProfilePoint> points)
    {
      double? min = new double?();
      double? max = new double?();
      foreach (CircleInProfilePoint point in points)
      {
        max = new double?(max.HasValue ? Math.Max(max.Value, point.Deviation) : point.Deviation);
        min = new double?(min.HasValue ? Math.Min(min.Value, point.Deviation) : point.Deviation);
      }
      if (this.Data.CurrentData.Formplot.Data.Tolerance != null && !this.Data.CurrentData.Formplot.Data.Tolerance.IsEmpty)
      {
        if (this.Data.CurrentData.Formplot.Data.Tolerance.Upper.HasValue)
        {
          max = new double?(max.HasValue ? Math.Max(max.Value, this.Data.CurrentData.Formplot.Data.Tolerance.Upper.Value) : this.Data.CurrentData.Formplot.Data.Tolerance.Upper.Value);
          min = new double?(min.HasValue ? Math.Min(min.Value, this.Data.CurrentData.Formplot.Data.Tolerance.Upper.Value) : this.Data.CurrentData.Formplot.Data.Tolerance.Upper.Value);
        }
        if (this.Data.CurrentData.Formplot.Data.Tolerance.Lower.HasValue)
        {
          max = new double?(max.HasValue ? Math.Max(max.Value, this.Data.CurrentData.Formplot.Data.Tolerance.Lower.Value) : this.Data.CurrentData.Formplot.Data.Tolerance.Lower.Value);
          min = new double?(min.HasValue ? Math.Min(min.Value, this.Data.CurrentData.Formplot.Data.Tolerance.Lower.Value) : this.Data.CurrentData.Formplot.Data.Tolerance.Lower.Value);
        }
      }
      return (min, max);
    }

    /// <summary>
    /// Builds a 4 by 4 table. Row 0 is the header, rows 1 and 2 are the two touching points and row
    /// 3 is the center point. The columns hold the unit label and X, Y and Z. Every value cell
    /// starts as a formatted zero vector component. The second row is created with a dark gray
    /// dotted divider, and so is the unit column.
    /// </summary>
    protected override void InitializeDataTable()
    {
      this.DataTable.TableData = new MiniTableData(0);
      this.DataTable.TableData.CreateRow((MiniTableDivider) null, (MiniTableDivider) null, true, (string) null);
      this.DataTable.TableData.CreateRow(new MiniTableDivider(new Color?(Colors.DarkGray), DashStyles.Dot, 0.1), (MiniTableDivider) null, true, (string) null);
      this.DataTable.TableData.CreateRow((MiniTableDivider) null, (MiniTableDivider) null, true, (string) null);
      this.DataTable.TableData.CreateRow((MiniTableDivider) null, (MiniTableDivider) null, true, (string) null);
      MiniTableStyle headerStyle = new MiniTableStyle((FontStyle) null, new FontWeight?(FontWeights.Bold), new Color?(), new Color?(), new ContentAlignment?(ContentAlignment.MiddleCenter), (Padding) null);
      MiniTableStyle valueStyle = new MiniTableStyle((FontStyle) null, new FontWeight?(), new Color?(), new Color?(), new ContentAlignment?(ContentAlignment.MiddleRight), (Padding) null);
      MiniTableColumn unit = this.DataTable.TableData.CreateColumn(MiniTableColumnSizeBehavior.Percent, "unit", (string) null, true, (MiniTableDivider) null, new MiniTableDivider(new Color?(Colors.DarkGray), DashStyles.Dot, 0.1));
      MiniTableColumn columnX = this.DataTable.TableData.CreateColumn(MiniTableColumnSizeBehavior.Percent, "x", (string) null, true, (MiniTableDivider) null, (MiniTableDivider) null);
      MiniTableColumn columnY = this.DataTable.TableData.CreateColumn(MiniTableColumnSizeBehavior.Percent, "y", (string) null, true, (MiniTableDivider) null, (MiniTableDivider) null);
      MiniTableColumn columnZ = this.DataTable.TableData.CreateColumn(MiniTableColumnSizeBehavior.Percent, "z", (string) null, true, (MiniTableDivider) null, (MiniTableDivider) null);
      this.DataTable.TableData[unit, 0] = new MiniTableDataItem(UnitValue.DisplayUnitString, headerStyle);
      this.DataTable.TableData[columnX, 0] = new MiniTableDataItem("X", headerStyle);
      this.DataTable.TableData[columnY, 0] = new MiniTableDataItem("Y", headerStyle);
      this.DataTable.TableData[columnZ, 0] = new MiniTableDataItem("Z", headerStyle);
      this.DataTable.TableData[unit, 1] = new MiniTableDataItem(ResourceHelper.Get(typeof (CircleprofileplotElement), "TouchingPoint1_Text"));
      this.DataTable.TableData[unit, 2] = new MiniTableDataItem(ResourceHelper.Get(typeof (CircleprofileplotElement), "TouchingPoint2_Text"));
      this.DataTable.TableData[unit, 3] = new MiniTableDataItem(ResourceHelper.Get(typeof (CircleprofileplotElement), "CenterPoint_Text"));
      this.DataTable.TableData[columnX, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().X, false, -1, false), valueStyle);
      this.DataTable.TableData[columnY, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Y, false, -1, false), valueStyle);
      this.DataTable.TableData[columnZ, 1] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Z, false, -1, false), valueStyle);
      this.DataTable.TableData[columnX, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().X, false, -1, false), valueStyle);
      this.DataTable.TableData[columnY, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Y, false, -1, false), valueStyle);
      this.DataTable.TableData[columnZ, 2] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Z, false, -1, false), valueStyle);
      this.DataTable.TableData[columnX, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().X, false, -1, false), valueStyle);
      this.DataTable.TableData[columnY, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Y, false, -1, false), valueStyle);
      this.DataTable.TableData[columnZ, 3] = new MiniTableDataItem(FormatUnitOfLengthPlotValue(new Vector3D().Z, false, -1, false), valueStyle);
    }

    /// <summary>
    /// The base pens are set up first, so the nominal pen can be renamed here as the circular line
    /// pen. Seven guide pens are then added, and the tolerances pen is given a transparent brush.
    /// The touching nominal point guide is created with a transparent brush, so it is invisible
    /// until a user gives it a color.
    /// </summary>
    protected override void InitializePenMagazine()
    {
      base.InitializePenMagazine();
      this.PenMagazine.SetI18nName(NominalValuePen, ResourceHelper.Get<CircleprofileplotElement>("Prop.CircularLinePen"));
      this.PenMagazine.SetDescription(NominalValuePen, ResourceHelper.Get<CircleprofileplotElement>("CircularLinePen"));
      this.PenMagazine.SetLegendText(NominalValuePen, ResourceHelper.Get<CircleprofileplotElement>("Prop.CircularLinePen"));
      this.PenMagazine.CreatePen("TouchingNominalpointGuidePen", new PenStyle(Brushes.Transparent, 0.3), typeof (CircleprofileplotElement), WellKnownCategories.General, true, PenLegendCategory.Ordinate, 0);
      this.PenMagazine.CreatePen("TouchingpointGuidePen", new PenStyle(Brushes.Black, 0.3, DashStyle.Dash), typeof (CircleprofileplotElement), WellKnownCategories.General, true, PenLegendCategory.Ordinate, 0);
      this.PenMagazine.CreatePen("TouchingpointTolerancePen", new PenStyle(Brushes.Black, 0.3, DashStyle.DashDotDot), typeof (CircleprofileplotElement), WellKnownCategories.General, true, PenLegendCategory.Tolerances, 0);
      this.PenMagazine.CreatePen("TouchingGuidePen", new PenStyle(Brushes.Black, 0.30000001192092896, DashStyle.Dot), typeof (CircleprofileplotElement), WellKnownCategories.Appearance, true, PenLegendCategory.Ordinate, 0);
      this.PenMagazine.CreatePen("TouchingParallelGuidePen", new PenStyle(Brushes.Black, 0.3, DashStyle.Dot), typeof (CircleprofileplotElement), WellKnownCategories.Appearance, true, PenLegendCategory.Ordinate, 0);
      this.PenMagazine.CreatePen("OrientationGuidePen", new PenStyle(Brushes.Black, 0.3, DashStyle.DashDot), typeof (CircleprofileplotElement), WellKnownCategories.General, true, PenLegendCategory.Ordinate, 0);
      this.PenMagazine.CreatePen("BendingCirclePen", new PenStyle(Brushes.Black, 0.3), typeof (CircleprofileplotElement), WellKnownCategories.General, true, PenLegendCategory.Abscissa, 0);
      this.PenMagazine.UpdatePen(TolerancesPen, new PenStyle(this.PenMagazine.GetPenStyle(TolerancesPen), Brushes.Transparent));
      this.PenMagazine.SetDescription(BasePlanePen, ResourceHelper.Get<CircleprofileplotElement>(BasePlanePen));
      this.PenMagazine.SetLegendText(BasePlanePen, ResourceHelper.Get<CircleprofileplotElement>("Prop.BasePlanePen"));
      this.PenMagazine.SetLegendText(ConnectionLinePen, ResourceHelper.Get(typeof (CircleprofileplotElement), "ConnectionLinePenLegendText"));
    }

    /// <summary>
    /// Runs after the base adjustment, so these pens stay hidden whatever the base set. The axis,
    /// tolerance, peak and not-evaluated pens are switched off, and so are the legend entries named
    /// here.
    /// </summary>
    protected override void AdjustPlot()
    {
      base.AdjustPlot();
      this.PenMagazine.SetVisibility(AxisPen, false);
      this.PenMagazine.SetVisibility(TolerancesPen, false);
      this.PenMagazine.SetVisibility(PositivePeakPen, false);
      this.PenMagazine.SetVisibility(NegativePeakPen, false);
      this.PenMagazine.SetLegendVisibility(PositivePeakPen, false);
      this.PenMagazine.SetLegendVisibility(NegativePeakPen, false);
      this.PenMagazine.SetLegendVisibility(TolerancesPen, false);
      this.PenMagazine.SetVisibility(NotEvaluatedLinePen, false);
      this.PenMagazine.SetLegendVisibility(NotEvaluatedLinePen, false);
    }

    protected override DirLine<CircleInProfilePoint, CircleInProfileGeometry>[] CreateBaseGrid()
    {
      List<DirLine<CircleInProfilePoint, CircleInProfileGeometry>> result = new List<DirLine<CircleInProfilePoint, CircleInProfileGeometry>>();
      this.CreateBaseGrid(result);
      return result.ToArray();
    }

    /// <summary>
    /// Adds one spoke from the origin per grid segment at multiples of 360 / GridSegmentCount
    /// degrees. With 8 segments that is 45°, 90°, and so on up to 360°. The 360° spoke ends up at
    /// 0° after the angle is reduced in GetCurrentGridSegmentEndPoint.
    /// </summary>
    private void CreateBaseGrid(ICollection<DirLine<CircleInProfilePoint, CircleInProfileGeometry>> result)
    {
      double angleStep = 360.0 / (double) this.GridSegmentCount;
      DirPoint<CircleInProfilePoint, CircleInProfileGeometry> start = new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(0.0, 0.0, 0.0), new Vector3D());
      for (int index = 1; index <= this.GridSegmentCount; ++index)
      {
        double angle = angleStep * (double) index;
        result.Add(new DirLine<CircleInProfilePoint, CircleInProfileGeometry>(start, this.GetCurrentGridSegmentEndPoint(angle)));
      }
    }

    /// <summary>
    /// Turns each filter-passing point of the visible segments into a DirPoint. Its position is on
    /// the nominal circle at the point's angle, and its direction is the deviation along that same
    /// angle. Error scaling later moves the point along this direction. Without current data it
    /// returns an empty array.
    /// </summary>
    protected override DirPoint<CircleInProfilePoint, CircleInProfileGeometry>[] CreatePlotPoints(int filterStatus)
    {
      if (this.Data == null || this.Data.CurrentData == null)
        return new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>[0];
      List<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>> points = new List<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>>();
      foreach (CircleInProfilePoint point in ((IEnumerable<Segment<CircleInProfilePoint, CircleInProfileGeometry>>) ((Formplot<CircleInProfilePoint, CircleInProfileGeometry>) this.Data.CurrentData.Formplot.Data).Segments).Where<Segment<CircleInProfilePoint, CircleInProfileGeometry>>(new Func<Segment<CircleInProfilePoint, CircleInProfileGeometry>, bool>(this.IsSegmentVisible)).SelectMany<Segment<CircleInProfilePoint, CircleInProfileGeometry>, CircleInProfilePoint>((Func<Segment<CircleInProfilePoint, CircleInProfileGeometry>, IEnumerable<CircleInProfilePoint>>) (s => ((IEnumerable<CircleInProfilePoint>) s.Points).Where<CircleInProfilePoint>((Func<CircleInProfilePoint, bool>) (value => value.CheckFilter(filterStatus))))))
      {
        Vector3D position = (Vector3D) VectorTools.FromCylinder(this.NominalCircleRadius, point.Angle);
        Vector3D direction = VectorTools.FromCylinder(point.Deviation, point.Angle);
        points.Add(new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>((Point3D) position, direction, point, point.Deviation, GetToleranceUsage(point, point.Deviation), this.GetDirPointType(point, point.Deviation)));
      }
      return points.ToArray();
    }

    /// <summary>
    /// The base registers the paper positions for the main curve. Here a second position is added
    /// for each point, scaled with SecondScaling, so every point can be found on both curves. This
    /// is done whether or not DrawSecondCurve is set.
    /// </summary>
    protected override void GeneratePagePositions(ThreeDGraphics g3, DirPoint<CircleInProfilePoint, CircleInProfileGeometry>[] plotPoints, bool performErrorScaling = true)
    {
      base.GeneratePagePositions(g3, plotPoints, performErrorScaling);
      foreach (DirPoint<CircleInProfilePoint, CircleInProfileGeometry> plotPoint in plotPoints)
      {
        Point position = g3.TransformToPaper(performErrorScaling ? FormplotHelper.PerformErrorScaling<CircleInProfilePoint, CircleInProfileGeometry>(plotPoint, this.SecondScaling) : plotPoint.Position);
        this.AddPagePosition(position, plotPoint);
      }
    }

    /// <summary>
    /// A unit line from the origin along X, with zero directions at both ends.
    /// </summary>
    protected override DirLine<CircleInProfilePoint, CircleInProfileGeometry> GetOneDeltaLine()
    {
      return new DirLine<CircleInProfilePoint, CircleInProfileGeometry>(new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(0.0, 0.0, 0.0), new Vector3D()), new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(0.0, 0.0, 0.0), new Vector3D(1.0, 0.0, 0.0)));
    }

    /// <summary>
    /// Ignores the bounding rect, anchor and transform, and returns the largest square centered in
    /// the viewport so the circle is not squashed. A 400×300 viewport at (0,0) has its center at
    /// (200,150) and a side of 300, giving the rect (50, 0, 300, 300).
    /// </summary>
    protected override Rect CalculateAspectCorrectedViewport(Rect logicalViewPort, Rect boundingRect, PlotAnchor anchor, Matrix3D transformAndProjectToDIC)
    {
      Point center = new Point(logicalViewPort.Left + logicalViewPort.Width / 2.0, logicalViewPort.Top + logicalViewPort.Height / 2.0);
      double size = Math.Min(logicalViewPort.Width, logicalViewPort.Height);
      return new Rect(center.X - size / 2.0, center.Y - size / 2.0, size, size);
    }

    /// <summary>
    /// Reduces the angle to the range 0..360, then builds the point at 0.95 of the unit radius.
    /// Each quadrant uses cos and sin of its reference angle and restores the signs, which gives
    /// 0.95 × (cos a, sin a). At 135° the reference angle is 45°, so the point is (-0.67, 0.67).
    /// Taking Abs means a negative input is mirrored, not wrapped.
    /// </summary>
    private DirPoint<CircleInProfilePoint, CircleInProfileGeometry> GetCurrentGridSegmentEndPoint(
      double currentAngle)
    {
      currentAngle = Math.Abs(currentAngle % 360.0);
      if (currentAngle.IsLessThan(90.0))
      {
        Point point = new Point(Math.Cos(currentAngle * Math.PI / 180.0), Math.Sin(currentAngle * Math.PI / 180.0));
        return new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(point.X * 0.95, point.Y * 0.95, 0.0), new Vector3D());
      }
      if (currentAngle.IsGreaterThanOrEqualTo(90.0) && currentAngle.IsLessThan(180.0))
      {
        Point point = new Point(Math.Cos((180.0 - currentAngle) * Math.PI / 180.0), Math.Sin((180.0 - currentAngle) * Math.PI / 180.0));
        return new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(-point.X * 0.95, point.Y * 0.95, 0.0), new Vector3D());
      }
      if (currentAngle.IsGreaterThanOrEqualTo(180.0) && currentAngle.IsLessThan(270.0))
      {
        Point point = new Point(Math.Cos((currentAngle - 180.0) * Math.PI / 180.0), Math.Sin((currentAngle - 180.0) * Math.PI / 180.0));
        return new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(-point.X * 0.95, -point.Y * 0.95, 0.0), new Vector3D());
      }
      Point endPoint = new Point(Math.Cos((360.0 - currentAngle) * Math.PI / 180.0), Math.Sin((360.0 - currentAngle) * Math.PI / 180.0));
      return new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>(new Point3D(endPoint.X * 0.95, -endPoint.Y * 0.95, 0.0), new Vector3D());
    }

    /// <summary>
    /// Draws nothing when the base grid is hidden. Otherwise it labels each spoke with its angle,
    /// rounded to 2 decimals in invariant culture, so 360 reduces to "0°".
    /// </summary>
    protected override void DrawText(ThreeDGraphics g3, DrawingContext dc)
    {
      if (!this.BaseGridVisible)
        return;
      double angleStep = 360.0 / (double) this.GridSegmentCount;
      for (int index = 1; index <= this.GridSegmentCount; ++index)
      {
        double angle = Math.Abs(angleStep * (double) index % 360.0);
        Point point = g3.TransformToPaper(FormplotHelper.PerformErrorScaling<CircleInProfilePoint, CircleInProfileGeometry>(this.GetCurrentGridSegmentEndPoint(angle), this.Scaling));
        StringBuilder text = new StringBuilder(Math.Round(angle, 2).ToString(CultureInfo.InvariantCulture)).Append("°");
        FormattedText formattedText = this.AxisTextFont.CreateFormattedText(text.ToString());
        formattedText.TextAlignment = TextAlignment.Center;
        // Moves the label outward along the spoke direction by the text height plus one unit. The
        // height-based upward shift is applied only below 180°, the upper half, so lower labels
        // are not pushed further into the plot.
        Point origin = new Point(point.X + Math.Cos(0.017453292519943295 * angle) * formattedText.Height + Math.Cos(0.017453292519943295 * angle), point.Y - (angle.IsLessThan(180.0) ? Math.Sin(0.017453292519943295 * angle) * formattedText.Height : 0.0) - Math.Sin(0.017453292519943295 * angle));
        dc.DrawText(formattedText, origin);
      }
    }

    /// <summary>
    /// Draws two rings, one on each side of the nominal circle. The band width is |Upper|, or
    /// |−Lower| when Upper is missing, and each ring is offset by ±Scaling × width / 2. With
    /// Scaling 10, Upper 0.02 and r 0.6, the offset is 0.1, so the rings are at 0.5 and 0.7. Both
    /// rings use the tolerances pen, which the pen setup and AdjustPlot make transparent and
    /// hidden.
    /// </summary>
    protected override void DrawTolerances(
      ThreeDGraphics g3,
      DrawingContext dc,
      DirPoint<CircleInProfilePoint, CircleInProfileGeometry>[] plotPoints)
    {
      if (this.Data == null || this.Data.CurrentData == null || this.Data.CurrentData.Formplot.Data.Tolerance == null || this.Data.CurrentData.Formplot.Data.Tolerance.IsEmpty)
        return;
      double? toleranceValue = this.Data.CurrentData.Formplot.Data.Tolerance.Upper ?? -this.Data.CurrentData.Formplot.Data.Tolerance.Lower;
      double toleranceWidth = Math.Abs(toleranceValue.GetValueOrDefault());
      double outerOffset = this.Scaling * toleranceWidth / 2.0;
      double innerOffset = -this.Scaling * toleranceWidth / 2.0;
      Point innerStart = g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius + innerOffset, 0.0));
      Point outerStart = g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius + outerOffset, 0.0));
      List<Point> innerPoints = new List<Point>();
      List<Point> outerPoints = new List<Point>();
      // Each of the 70 steps adds its start and end point, so each ring list ends up with 140
      // points. The last end point is at 70 × 2π/70 = 2π, which closes the ring.
      for (int index = 1; index <= NominalCircleResolution; ++index)
      {
        Point innerEnd = g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius + innerOffset, 0.08975979010256552 * (double) index));
        Point outerEnd = g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius + outerOffset, 0.08975979010256552 * (double) index));
        innerPoints.Add(innerStart);
        innerPoints.Add(innerEnd);
        outerPoints.Add(outerStart);
        outerPoints.Add(outerEnd);
        innerStart = innerEnd;
        outerStart = outerEnd;
      }
      if (!innerPoints.IsMultiple<Point>())
        return;
      dc.DrawGeometry((Brush) null, this.PenMagazine.GetPen(TolerancesPen), WpfTools.CreatePolygonGeometry(false, true, innerPoints));
      dc.DrawGeometry((Brush) null, this.PenMagazine.GetPen(TolerancesPen), WpfTools.CreatePolygonGeometry(false, true, outerPoints));
    }

    /// <summary>
    /// Draws the nominal circle as 70 points plus the point at angle 0 again to close it, which is
    /// why the list holds 71. It then draws the guide lines and bending circles, so those appear
    /// only when this step runs.
    /// </summary>
    protected override void DrawNominalValue(
      ThreeDGraphics g3,
      DrawingContext dc,
      DirPoint<CircleInProfilePoint, CircleInProfileGeometry>[] plotPoints)
    {
      Pen pen = this.PenMagazine.GetPen(NominalValuePen);
      List<Point> points = new List<Point>(71);
      for (int index = 0; index < NominalCircleResolution; ++index)
        points.Add(g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius, 0.08975979010256552 * (double) index)));
      points.Add(g3.TransformToPaper((Point3D) VectorTools.FromCylinder(this.NominalCircleRadius, 0.0)));
      dc.DrawGeometry((Brush) null, pen, WpfTools.CreatePolygonGeometry(false, true, points));
      this.DrawGuidesAndMarkers(g3, dc);
    }

    /// <summary>
    /// Requires current data. It draws from CachedPlotPoints rather than the list passed in, and
    /// clips to the element outline. The second pass runs only if DrawSecondCurve is set and
    /// SecondErrorScaling differs from ErrorScaling by Equals. The Pop must match the PushClip, or
    /// the clip would carry over to later drawing.
    /// </summary>
    protected override void DrawConnectionLines(
      ThreeDGraphics g3,
      DrawingContext dc,
      IList<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>> plotPoints)
    {
      if (this.Data == null || this.Data.CurrentData == null)
        return;
      dc.PushClip(this.CalculateElementPath(this.Transform.Size));
      this.DrawConnectionLines(g3, dc, this.Scaling, this.CachedPlotPoints);
      if (this.DrawSecondCurve && !object.Equals(this.SecondErrorScaling, this.ErrorScaling))
        this.DrawConnectionLines(g3, dc, this.SecondScaling, this.CachedPlotPoints);
      dc.Pop();
    }

    /// <summary>
    /// Walks the points and treats DirPoint.Empty as a break. At each break, the points collected
    /// so far are drawn as one polyline if they pass IsMultiple, and then the list is cleared. The
    /// last run is drawn after the loop. Each point is scaled with the given factor, so one method
    /// serves both curves.
    /// </summary>
    private void DrawConnectionLines(
      ThreeDGraphics g3,
      DrawingContext dc,
      double scaling,
      IList<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>> points)
    {
      if (points == null || !points.IsMultiple<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>>())
        return;
      Pen pen = this.PenMagazine.GetPen(ConnectionLinePen);
      List<Point> paperPoints = new List<Point>(points.Count);
      foreach (DirPoint<CircleInProfilePoint, CircleInProfileGeometry> plotPoint in (IEnumerable<DirPoint<CircleInProfilePoint, CircleInProfileGeometry>>) points)
      {
        if (plotPoint == DirPoint<CircleInProfilePoint, CircleInProfileGeometry>.Empty)
        {
          if (paperPoints.IsMultiple<Point>())
            dc.DrawGeometry((Brush) null, pen, WpfTools.CreatePolygonGeometry(false, true, paperPoints));
          paperPoints.Clear();
        }
        else
        {
          Point paperPosition = g3.TransformToPaper(FormplotHelper.PerformErrorScaling<CircleInProfilePoint, CircleInProfileGeometry>(plotPoint, scaling));
          paperPoints.Add(paperPosition);
        }
      }
      if (!paperPoints.IsMultiple<Point>())
        return;
      dc.DrawGeometry((Brush) null, pen, WpfTools.CreatePolygonGeometry(false, true, paperPoints));
    }

    /// <summary>
    /// Marks a point with a red circle at its main-scaled position. A second mark is drawn at the
    /// second-curve position only when DrawSecondCurve is set and the two paper positions are
    /// further apart than the pen width of 0.1, so a mark is not drawn twice on the same spot.
    /// </summary>
    private void DrawExtremePoint(
      ThreeDGraphics g3,
      DrawingContext dc,
      Point3D position,
      Vector3D direction)
    {
      Peak peak = new Peak(PeakType.Circle, false);
      Pen pen = new Pen(Brushes.Red, 0.1);
      Point paperPostion1 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(position, direction, this.Scaling));
      peak.DrawPeak(pen, dc, paperPostion1);
      if (!this.DrawSecondCurve)
        return;
      Point paperPostion2 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(position, direction, this.SecondScaling));
      if (!(paperPostion1 - paperPostion2).Length.IsGreaterThan(pen.Thickness))
        return;
      peak.DrawPeak(pen, dc, paperPostion2);
    }

    /// <summary>
    /// Marks the max gap point and both touching points of the actual geometry. Each one is
    /// optional and skipped when null. Nothing is drawn if extreme points are turned off or there
    /// is no actual geometry.
    /// </summary>
    protected override void MarkExtremePoints(ThreeDGraphics g3, DrawingContext dc)
    {
      if (!this.ShowExtremePoints || this.Data == null || this.Data.CurrentData == null)
        return;
      CircleInProfileGeometry actual = this.Data.CurrentData.Formplot.Data.Actual;
      if (actual == null)
        return;
      if (actual.MaxGapPoint != null)
      {
        Vector3D maxGapPosition = (Vector3D) VectorTools.FromCylinder(this.NominalCircleRadius, actual.MaxGapPoint.Angle);
        Vector3D maxGapDirection = VectorTools.FromCylinder(actual.MaxGapPoint.Deviation, actual.MaxGapPoint.Angle);
        this.DrawExtremePoint(g3, dc, (Point3D) maxGapPosition, maxGapDirection);
      }
      if (actual.FirstTouchingPoint != null)
      {
        Vector3D firstPosition = (Vector3D) VectorTools.FromCylinder(this.NominalCircleRadius, actual.FirstTouchingPoint.Angle);
        Vector3D firstDirection = VectorTools.FromCylinder(actual.FirstTouchingPoint.Deviation, actual.FirstTouchingPoint.Angle);
        this.DrawExtremePoint(g3, dc, (Point3D) firstPosition, firstDirection);
      }
      if (actual.SecondTouchingPoint == null)
        return;
      Vector3D secondPosition = (Vector3D) VectorTools.FromCylinder(this.NominalCircleRadius, actual.SecondTouchingPoint.Angle);
      Vector3D secondDirection = VectorTools.FromCylinder(actual.SecondTouchingPoint.Deviation, actual.SecondTouchingPoint.Angle);
      this.DrawExtremePoint(g3, dc, (Point3D) secondPosition, secondDirection);
    }

    /// <summary>
    /// Places a point on the nominal circle at its angle and applies error scaling along that
    /// angle. The scaling defaults to Scaling and the deviation to the point's own deviation.
    /// Overriding the deviation lets a nominal angle be shown with an actual deviation.
    /// </summary>
    private Point3D GetScaledPoint(
      CircleInProfilePoint point,
      double? scaling = null,
      double? deviation = null)
    {
      Point3D position = (Point3D) VectorTools.FromCylinder(this.NominalCircleRadius, point.Angle);
      Vector3D direction = VectorTools.FromCylinder(deviation ?? point.Deviation, point.Angle);
      double baseFactor = scaling ?? this.Scaling;
      return FormplotHelper.PerformErrorScaling(position, direction, baseFactor);
    }

    /// <summary>
    /// Needs both geometries and all five key points, or it draws nothing. The orientation guide
    /// runs through the origin and the midpoint of the two scaled touching points, at 1.2 × the max
    /// gap length under the larger of the two scalings, on both sides. The touching line passes
    /// through that midpoint at 1.5 × the first touching point's length, and a parallel copy passes
    /// through the origin.
    /// </summary>
    private void DrawCircleGuides(
      ThreeDGraphics g3,
      DrawingContext dc,
      CircleInProfileGeometry nominal,
      CircleInProfileGeometry actual)
    {
      if (nominal == null || actual == null)
        return;
      if (actual.FirstTouchingPoint == null || actual.SecondTouchingPoint == null || nominal.FirstTouchingPoint == null || nominal.SecondTouchingPoint == null || actual.MaxGapPoint == null)
        return;
      Point3D center = new Point3D();
      Point3D touchingCenter = (Point3D) (((Vector3D) this.GetScaledPoint(actual.FirstTouchingPoint) + (Vector3D) this.GetScaledPoint(actual.SecondTouchingPoint)) / 2.0);
      double orientationLength = ((Vector3D) this.GetScaledPoint(actual.MaxGapPoint, new double?(Math.Max(this.Scaling, this.SecondScaling)))).Length * 1.2;
      Vector3D orientation = touchingCenter - center;
      orientation.Normalize();
      Vector3D orientationGuide = orientation * orientationLength;
      dc.DrawLine(this.PenMagazine.GetPen("OrientationGuidePen"), g3.TransformToPaper(center + -1.0 * orientationGuide), g3.TransformToPaper(center + orientationGuide));
      Vector3D touchingDirection = this.GetScaledPoint(actual.FirstTouchingPoint) - this.GetScaledPoint(actual.SecondTouchingPoint);
      touchingDirection.Normalize();
      Vector3D touchingGuide = ((Vector3D) this.GetScaledPoint(actual.FirstTouchingPoint, new double?(Math.Max(this.Scaling, this.SecondScaling)))).Length * 1.5 * touchingDirection;
      dc.DrawLine(this.PenMagazine.GetPen("TouchingGuidePen"), g3.TransformToPaper(touchingCenter + touchingGuide), g3.TransformToPaper(touchingCenter + -1.0 * touchingGuide));
      dc.DrawLine(this.PenMagazine.GetPen("TouchingParallelGuidePen"), g3.TransformToPaper(center + touchingGuide), g3.TransformToPaper(center + -1.0 * touchingGuide));
      // Radial lines run from the origin to the actual touching points. The nominal guides use the
      // nominal angles with the actual deviations, so both end at the same distance and differ
      // only in angle.
      dc.DrawLine(this.PenMagazine.GetPen("TouchingpointGuidePen"), g3.TransformToPaper(center), g3.TransformToPaper(this.GetScaledPoint(actual.FirstTouchingPoint)));
      dc.DrawLine(this.PenMagazine.GetPen("TouchingpointGuidePen"), g3.TransformToPaper(center), g3.TransformToPaper(this.GetScaledPoint(actual.SecondTouchingPoint)));
      dc.DrawLine(this.PenMagazine.GetPen("TouchingNominalpointGuidePen"), g3.TransformToPaper(center), g3.TransformToPaper(this.GetScaledPoint(nominal.FirstTouchingPoint, new double?(actual.FirstTouchingPoint.Deviation))));
      dc.DrawLine(this.PenMagazine.GetPen("TouchingNominalpointGuidePen"), g3.TransformToPaper(center), g3.TransformToPaper(this.GetScaledPoint(nominal.SecondTouchingPoint, new double?(actual.SecondTouchingPoint.Deviation))));
      this.DrawTouchingPoint(g3, dc, nominal.FirstTouchingPoint, actual.FirstTouchingPoint);
      this.DrawTouchingPoint(g3, dc, nominal.SecondTouchingPoint, actual.SecondTouchingPoint);
    }

    /// <summary>
    /// Draws two radial lines from the origin at 1.25 × the scaled point's length. They are the
    /// scaled point's direction rotated about Z by the point's upper and lower tolerance. The
    /// Quaternion constructor takes degrees, and the factor 57.29577951308232 (180/π) means the
    /// tolerance values are read as radians. A missing bound counts as 0, which gives no rotation.
    /// It returns without drawing when the tolerance is null or empty.
    /// </summary>
    private void DrawTouchingPoint(
      ThreeDGraphics g3,
      DrawingContext dc,
      CircleInProfilePoint nominal,
      CircleInProfilePoint actual)
    {
      if (nominal == null || actual == null)
        return;
      Vector3D scaledPoint = (Vector3D) this.GetScaledPoint(nominal, deviation: new double?(actual.Deviation));
      Tolerance tolerance = actual.GetTolerance();
      if (tolerance == null || tolerance.IsEmpty)
        return;
      Point3D center = new Point3D();
      Vector3D upperAxis = VectorTools.AxisZ;
      double upperAngle = 57.29577951308232 * tolerance.Upper.GetValueOrDefault();
      Matrix3D upperRotation = new RotateTransform3D(new QuaternionRotation3D(new Quaternion(upperAxis, upperAngle))).Value;
      Vector3D lowerAxis = VectorTools.AxisZ;
      double lowerAngle = 57.29577951308232 * tolerance.Lower.GetValueOrDefault();
      Matrix3D lowerRotation = new RotateTransform3D(new QuaternionRotation3D(new Quaternion(lowerAxis, lowerAngle))).Value;
      Vector3D upperDirection = upperRotation.Transform(scaledPoint);
      Vector3D lowerDirection = lowerRotation.Transform(scaledPoint);
      upperDirection.Normalize();
      lowerDirection.Normalize();
      Vector3D upperGuide = upperDirection * (scaledPoint.Length * 1.25);
      Vector3D lowerGuide = lowerDirection * (scaledPoint.Length * 1.25);
      dc.DrawLine(this.PenMagazine.GetPen("TouchingpointTolerancePen"), g3.TransformToPaper(center), g3.TransformToPaper(center + upperGuide));
      dc.DrawLine(this.PenMagazine.GetPen("TouchingpointTolerancePen"), g3.TransformToPaper(center), g3.TransformToPaper(center + lowerGuide));
    }

    /// <summary>
    /// Draws the circle guides first. Then, for each point of the visible Circle-type segments, it
    /// draws a bending circle. The circle is centered on the point's scaled position and passes
    /// through its unscaled nominal position, so it grows with Scaling.
    /// </summary>
    private void DrawGuidesAndMarkers(ThreeDGraphics g3, DrawingContext dc)
    {
      if (this.Data == null || this.Data.CurrentData == null)
        return;
      CircleInProfileGeometry actual = ((Formplot<CircleInProfilePoint, CircleInProfileGeometry>) this.Data.CurrentData.Formplot.Data).Actual;
      CircleInProfileGeometry nominal = ((Formplot<CircleInProfilePoint, CircleInProfileGeometry>) this.Data.CurrentData.Formplot.Data).Nominal;
      if (nominal == null || actual == null)
        return;
      this.DrawCircleGuides(g3, dc, nominal, actual);
      foreach (Segment<CircleInProfilePoint, CircleInProfileGeometry> segment in ((IEnumerable<Segment<CircleInProfilePoint, CircleInProfileGeometry>>) ((Formplot<CircleInProfilePoint, CircleInProfileGeometry>) this.Data.CurrentData.Formplot.Data).Segments).Where<Segment<CircleInProfilePoint, CircleInProfileGeometry>>(new Func<Segment<CircleInProfilePoint, CircleInProfileGeometry>, bool>(this.IsSegmentVisible)))
      {
        if (((Segment) segment).SegmentType == SegmentTypes.Circle)
        {
          foreach (CircleInProfilePoint point in segment.Points)
          {
            Vector3D position = (Vector3D) VectorTools.FromCylinder(this.NominalCircleRadius, point.Angle);
            // The direction here is the nominal radius, not the deviation. Scaling therefore moves
            // the center outward in proportion to the radius.
            Vector3D direction = VectorTools.FromCylinder(this.NominalCircleRadius, point.Angle);
            DirPoint<CircleInProfilePoint, CircleInProfileGeometry> dirPoint = new DirPoint<CircleInProfilePoint, CircleInProfileGeometry>((Point3D) position, direction, point, 0.0, 0.0, DirPointType.None);
            Point paperPostion = g3.TransformToPaper(FormplotHelper.PerformErrorScaling<CircleInProfilePoint, CircleInProfileGeometry>(dirPoint, this.Scaling));
            Point edgePoint = g3.TransformToPaper(dirPoint.Position);
            dc.DrawEllipse((Brush) null, this.PenMagazine.GetPen("BendingCirclePen"), paperPostion, new Vector3D(edgePoint.X - paperPostion.X, edgePoint.Y - paperPostion.Y, 0.0).Length, new Vector3D(edgePoint.X - paperPostion.X, edgePoint.Y - paperPostion.Y, 0.0).Length);
          }
        }
      }
    }

    /// <summary>
    /// Forwards any change inside the AutoValue as a change of the SecondErrorScaling property.
    /// </summary>
    private void SecondErrorScaling_Changed(object sender, EventArgs e)
    {
      this.OnChanged("SecondErrorScaling");
    }

    /// <summary>
    /// Writes the second scaling as a child node, then the flag and the segment count. The element
    /// names must stay the same as the cases in Deserialize, or the values will not load.
    /// </summary>
    public override void Serialize(IWritableNode node)
    {
      base.Serialize(node);
      node.PushNode("SecondErrorScaling");
      this.SecondErrorScaling.Serialize(node);
      node.PopNode();
      node.WriteBooleanElement("DrawSecondCurve", this.DrawSecondCurve);
      node.WriteIntegerElement("GridSegmentCount", this.GridSegmentCount);
    }

    /// <summary>
    /// The base gets the first chance at every node. These cases write the fields directly, so no
    /// property change notifications are raised. The second scaling is read into the existing
    /// instance, so its Changed subscription is kept. Saved styles for the seven guide pens are
    /// applied through UpdatePen. Returning false tells the caller that the node was not
    /// recognized.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
      if (base.Deserialize(node))
        return true;
      switch (node.Name)
      {
        case "SecondErrorScaling":
          node.Deserialize((ISerializable) this._SecondErrorScaling);
          return true;
        case "DrawSecondCurve":
          this._DrawSecondCurve = node.ReadBooleanElement();
          return true;
        case "GridSegmentCount":
          this._GridSegmentCount = node.ReadIntegerElement();
          return true;
        case TouchingPointGuidePen:
        case TouchingNominalPointGuidePen:
        case TouchingGuidePen:
        case TouchingParallelGuidePen:
        case OrientationGuidePen:
        case BendingCirclePen:
        case TouchingPointTolerancePen:
          this.PenMagazine.UpdatePen(node.Name, PenStyle.Deserialize(node));
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// The custom groups take the positions from 32 upward, in this order: contact point 32,
    /// contact 33, orientation pen 34, bending pen 35 and second curve 36. The base grid group is
    /// placed at 100. The dummy extreme point and connection line groups copy the positions of the
    /// base groups, which are then hidden, so they appear in their place.
    /// </summary>
    public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
    {
      base.AdjustProperties(propertyDescriptors);
      int position = 32;
      propertyDescriptors.Add(new PropertyDescriptor("DummyExtremePoints_Group")
      {
        Category = WellKnownCategories.General,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[1]
        {
          "ShowExtremePoints"
        })
        {
          EntryType = EditorPropertyEntryType.Button,
          Position = propertyDescriptors[ExtremePointsGroup].EditorProperties.Position
        }
      });
      propertyDescriptors.Add(new PropertyDescriptor("ContactPoint_Group")
      {
        Name = ResourceHelper.Get<CircleprofileplotElement>("Prop.ContactPoint_Group"),
        Description = ResourceHelper.Get<CircleprofileplotElement>("ContactPoint_Group"),
        Category = WellKnownCategories.General,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[3]
        {
          "PenMagazine.TouchingNominalpointGuidePen",
          "PenMagazine.TouchingpointGuidePen",
          "PenMagazine.TouchingpointTolerancePen"
        })
        {
          Position = position++,
          CollapseChildrenByDefault = true,
          SortChildren = false
        }
      });
      propertyDescriptors.Add(new PropertyDescriptor("Contact_Group")
      {
        Name = ResourceHelper.Get<CircleprofileplotElement>("Prop.Contact_Group"),
        Description = ResourceHelper.Get<CircleprofileplotElement>("Contact_Group"),
        Category = WellKnownCategories.General,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[2]
        {
          "PenMagazine.TouchingGuidePen",
          "PenMagazine.TouchingParallelGuidePen"
        })
        {
          Position = position++,
          CollapseChildrenByDefault = true,
          SortChildren = false
        }
      });
      propertyDescriptors.Add(new PropertyDescriptor("DummyConnectionLine_Group")
      {
        Name = ResourceHelper.Get<FormplotBase>("Prop.ConnectionLine_Group"),
        Description = ResourceHelper.Get<FormplotBase>(ConnectionLineGroup),
        Category = WellKnownCategories.General,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[1]
        {
          "PenMagazine.ConnectionLinePen"
        })
        {
          Position = propertyDescriptors[ConnectionLineGroup].EditorProperties.Position,
          GroupProperty = ConnectionLinePen,
          CollapseChildrenByDefault = true,
          SortChildren = false
        }
      });
      this.PenMagazine.SetPosition("OrientationGuidePen", position++);
      this.PenMagazine.SetPosition("BendingCirclePen", position++);
      propertyDescriptors.Add(new PropertyDescriptor("SecondCurce_Group")
      {
        Name = ResourceHelper.Get<CircleprofileplotElement>("Prop.DrawSecondCurve"),
        Description = ResourceHelper.Get<CircleprofileplotElement>("DrawSecondCurve"),
        Category = WellKnownCategories.General,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[2]
        {
          "DrawSecondCurve",
          "SecondErrorScaling"
        })
        {
          Position = position,
          GroupProperty = "DrawSecondCurve",
          SortChildren = false
        }
      });
      position = 100;
      propertyDescriptors.Add(new PropertyDescriptor("CircleprofileplotBaseGrid_Group")
      {
        Name = ResourceHelper.Get<CircleprofileplotElement>("Prop.CircleprofileplotBaseGrid_Group"),
        Description = ResourceHelper.Get<CircleprofileplotElement>("CircleprofileplotBaseGrid_Group"),
        Category = WellKnownCategories.Appearance,
        EditorProperties = new CompositeEditorPropertyAttribute(new string[4]
        {
          "BaseGridVisible",
          "GridSegmentCount",
          "PenMagazine.BasePlanePen",
          "AxisTextVisible"
        })
        {
          Position = position,
          GroupProperty = "BaseGridVisible",
          CollapseChildrenByDefault = true,
          SortChildren = false
        }
      });
      propertyDescriptors.With("AxisTextVisible", (Action<PropertyDescriptor>) (p =>
      {
        p.Name = ResourceHelper.Get<CircleprofileplotElement>("Prop.ShowAngles");
        p.Description = ResourceHelper.Get<CircleprofileplotElement>("ShowAngles");
      }));
      ((Dictionary<string, PropertyDescriptor>) propertyDescriptors).Remove("Rotation");
      propertyDescriptors[BaseGridGroup].IsVisible = false;
      propertyDescriptors[PeakGroup].IsVisible = false;
      propertyDescriptors[ExtremePointsGroup].IsVisible = false;
      propertyDescriptors[ConnectionLineGroup].IsVisible = false;
      propertyDescriptors[AxisTextGroup].IsVisible = false;
      propertyDescriptors["ToleranceVisible"].IsVisible = false;
    }
  }
}
