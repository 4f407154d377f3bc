/*
 * Renders a cylinder form measurement as a rotatable 3D wire plot, with points placed on a unit
 * nominal cylinder and deviations carried as radial direction vectors. Reading ProjectionRect
 * refreshes the cached altitude span, and every later altitude normalization depends on that span.
 * CreatePlotPoints rebuilds the point list on each call: automatic surface lines first, then the
 * measured segments, separated by Empty markers. It also refills the segment-to-colour-section
 * maps used by the colour scheme overrides. Front and back side flags come from the current camera
 * matrix and are recomputed when the rotation changes. The drawing overrides then split polylines
 * wherever a side change occurs.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;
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
	using Zenlelio.WELVIREL.NGPS.Resources;
	using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.Common.Math;
	using Zenlelio.WELVIREL.PiWeb.Common.Util;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
	using Zenlelio.WELVIREL.PiWeb.UI.Util;
	using Point = System.Windows.Point;

	/// <summary>
	/// Cylinder form plot element whose grid, surface lines, optional cylinder axis and back-side
	/// fading all work on normalized coordinates: radius 1 and altitude in [-CylinderScaling,
	/// CylinderScaling].
	/// </summary>
	[ToolboxVisibleAttribute(true)]
	[IconAttribute(typeof(CylinderplotElement))]
	[RuntimeModifier(typeof(RotatablePlotViewModel))]
	[I18NTooltipAttribute("Tooltip", typeof(CylinderplotElement))]
	[I18NDescriptionAttribute("Description", typeof(CylinderplotElement))]
	[TooltipHandler(typeof(CylinderPlotElementTooltipProvider))]
	public class CylinderplotElement : GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		/// <summary>
		/// Radius of the nominal cylinder in plot units; plot point positions, grid lines and the
		/// bounding rect are all built on this radius.
		/// </summary>
		private const double NominalCircleRadius = 1;

		/// <summary>
		/// Number of chords used to approximate each horizontal grid circle; 40 chords means one
		/// every 9 degrees.
		/// </summary>
		private const int NominalCircleResolution = 40;

		/// <summary>
		/// Lower and upper bound applied by the CylinderScaling setter, so the normalized half
		/// height stays between 1 and 1000.
		/// </summary>
		private const double MinCylinderScaling = 1;
		private const double MaxCylinderScaling = 1000;

		/// <summary>
		/// Pen magazine key of the surface line pen; SelectConnectionLinePen returns it for points
		/// flagged AutoSurfaceLine.
		/// </summary>
		private const string SurfaceLinePen = "SurfaceLinePen";

		/// <summary>
		/// Pen magazine key of the pen used for the optional cylinder axis and its circle section
		/// ticks.
		/// </summary>
		private const string CylinderAxisPen = "CylinderAxisPen";

		private readonly PenStyle _SurfaceLinePen = new PenStyle(Brushes.CornflowerBlue, 0.2);

		private readonly PenStyle _CylinderAxisPen = new PenStyle(Brushes.Black, 0.1, System.Drawing.Drawing2D.DashStyle.Solid);

		/// <summary>
		/// Helper that measures the altitude range of the segments and draws the cylinder axis; it
		/// is re-initialized whenever the Data property changes.
		/// </summary>
		private readonly CylinderplotDataAxisHelper _CylinderPlotDataAxisHelper;

		/// <summary>
		/// Maps each visible segment to its consecutive colour section index. The reference
		/// comparer makes two distinct segment objects always get separate entries, whatever their
		/// Equals says.
		/// </summary>
		private readonly Dictionary<Segment<CylinderPoint, CylinderGeometry>, int> _SegmentSections = new Dictionary<Segment<CylinderPoint, CylinderGeometry>, int>(ReferenceEqualityComparer<Segment<CylinderPoint, CylinderGeometry>>.Instance);

		/// <summary>
		/// Display name of each colour section, keyed by the same index stored in _SegmentSections.
		/// </summary>
		private readonly Dictionary<int, string> _SegmentSectionNames = new Dictionary<int, string>();

		/// <summary>
		/// Angle gap in degrees between neighbouring points of a segment above which the connection
		/// line is broken.
		/// </summary>
		private double _SkipAngle = 3;

		private bool _HideBackSide;

		/// <summary>
		/// Opacity of the points on the back side of the cylinder: 0.15, or 0 when the back side is hidden.
		/// </summary>
		private double BackSideOpacity { get; set; } = 0.15;

		private bool _ShowCylinderAxis;

		/// <summary>
		/// Factor passed to the axis helper as the location of the cylinder axis.
		/// </summary>
		private double _LocationCylinderAxis = 1.35;

		private double _MaximumTickLabelDistanceFactor = 0.5;

		/// <summary>
		/// Cached projection rectangle; Rect.Empty means it must be recomputed, which also
		/// refreshes the altitude span fields below.
		/// </summary>
		private Rect _ProjectionRect = Rect.Empty;

		private double _CylinderScaling = 1.0;

		/// <summary>
		/// Altitude span of the data. The fields are only refreshed in the ProjectionRect getter,
		/// so normalization elsewhere uses whatever that getter last stored.
		/// </summary>
		private double _CylMinAltitude = -1.0;

		private double _CylMaxAltitude;

		/// <summary>
		/// Max minus min altitude, used as the divisor in normalization; it stays 1 when there is
		/// no data.
		/// </summary>
		private double _CylMinMaxAltitude = 1.0;

		/// <summary>
		/// Angular step in degrees between two automatic surface lines.
		/// </summary>
		private double _SurfaceConnectionAngle = 10;
		private bool _ShowSurfaceLines = true;
		/// <summary>
		/// Tolerance in degrees within which a point's section start may lie before a surface line
		/// angle and still be taken for that line.
		/// </summary>
		private double _AngleThreshold = 1;

		/// <summary>
		/// Initializes a new instance of the <see cref="CylinderplotElement"/> class.
		/// </summary>
		public CylinderplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
			: base(inspectionPlanService, formplotProvider, dataBindingService)
		{
			// 8 sectors give vertical grid lines every 45 degrees; 4 segments give 5 horizontal
			// circles.
			GridSectorCount = 8;
			GridSegmentCount = 4;
			// The generic formplot scale is hidden; AdjustProperties also hides its editor.
			FormplotScale.ScaleVisible = false;
			// Created after the base constructor has run, so base code that runs during
			// construction must not rely on the helper.
			_CylinderPlotDataAxisHelper = new CylinderplotDataAxisHelper();
		}

		/// <inheritdoc />
		protected override bool SupportsColoredVisualization => true;

		/// <inheritdoc />
		protected override bool SupportsColoredVisualizationStyleOnPeak => true;

		/// <inheritdoc />
		public override bool SupportsSegmentConnection => false;

		/// <inheritdoc />
		protected override bool SupportsExtendedColoredVisualizationStyle => true;

		/// <summary>
		/// Gets or sets the grid sector count (division of 360° to equal sectors).
		/// </summary>
		[I18NName("Prop.GridSectorCount", typeof(CylinderplotElement))]
		[I18NDescription("GridSectorCount", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Default = 8, MinValue = 0, MaxValue = 1000)]
		public int GridSectorCount
		{
			get { return GridDimensionX; }
			// Negative counts are raised to 0, and CreateBaseGrid then draws no vertical lines.
			set { GridDimensionX = Math.Max(0, value); }
		}

		/// <summary>
		/// Gets or sets the grid segment count (number of height sections of the cylinder).
		/// </summary>
		[I18NName("Prop.GridSegmentCount", typeof(CylinderplotElement))]
		[I18NDescription("GridSegmentCount", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Default = 4, MinValue = 0, MaxValue = 1000)]
		public int GridSegmentCount
		{
			get { return GridDimensionY; }
			// Negative values become 0; with 0 CreateBaseGrid skips the horizontal circles.
			set { GridDimensionY = Math.Max(0, value); }
		}

		/// <summary>
		/// Gets or sets the angle in degree to skip before drawing a connection line.
		/// </summary>
		[I18NName("Prop.SkipAngle", typeof(CylinderplotElement))]
		[I18NDescription("SkipAngle", typeof(CylinderplotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Format = "0 °", Default = 3)]
		public double SkipAngle
		{
			get { return _SkipAngle; }
			// Clamped to [0.001, 360] degrees; for example 0 becomes 0.001 and 720 becomes 360.
			set { Set(ref _SkipAngle, Math.Max(0.001, Math.Min(360, value))); }
		}

		/// <summary>
		/// Gets or sets the angle threshold which avoids gaps due to inaccuracies.
		/// </summary>
		[I18NName("Prop.AngleThreshold", typeof(CylinderplotElement))]
		[I18NDescription("AngleThreshold", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Format = "0 °", Default = 1)]
		public double AngleThreshold
		{
			get { return _AngleThreshold; }
			// Clamped to [0.001, 360] degrees; CreatePlotPoints converts the value to radians
			// before comparing.
			set { Set(ref _AngleThreshold, Math.Max(0.001, Math.Min(360, value))); }
		}

		/// <summary>
		/// Gets or sets the cylinder scaling factor.
		/// </summary>
		[I18NName("Prop.CylinderScaling", typeof(CylinderplotElement))]
		[I18NDescription("CylinderScaling", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Default = 1, Step = 0.1)]
		public double CylinderScaling
		{
			get { return _CylinderScaling; }
			// Clamped to [1, 1000]; the value is the half height of the normalized cylinder, so 2
			// yields altitudes from -2 to 2.
			set { Set(ref _CylinderScaling, Math.Max(MinCylinderScaling, Math.Min(MaxCylinderScaling, value))); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the backSide of the cylinder is drawn in the plot.
		/// </summary>
		[I18NName("Prop.HideBackSide", typeof(CylinderplotElement))]
		[I18NDescription("HideBackSide", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = false)]
		public bool HideBackSide
		{
			get { return _HideBackSide; }
			set
			{
				// Set is not used here because the back side opacity must change together with the
				// flag, so OnChanged is raised by hand.
				if (_HideBackSide != value)
				{
					_HideBackSide = value;
					// The opacity is applied to the cloned back side pen in DrawPoints; 0 makes
					// back side lines invisible without removing them.
					BackSideOpacity = value ? 0.0 : 0.15;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the surface lines are visible.
		/// </summary>
		[I18NName("Prop.ShowSurfaceLines", typeof(CylinderplotElement))]
		[I18NDescription("ShowSurfaceLines", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = true)]
		public bool ShowSurfaceLines
		{
			get { return _ShowSurfaceLines; }
			set { Set(ref _ShowSurfaceLines, value); }
		}

		/// <summary>
		/// Gets or sets the angle for connection lines in degree for the base plane.
		/// </summary>
		[I18NName("Prop.SurfaceConnectionAngle", typeof(CylinderplotElement))]
		[I18NDescription("SurfaceConnectionAngle", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Format = "0 °", Default = 10)]
		public double SurfaceConnectionAngle
		{
			get { return _SurfaceConnectionAngle; }
			set { Set(ref _SurfaceConnectionAngle, Math.Max(0.1, Math.Min(360, value))); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cylinder axis is visible.
		/// </summary>
		[I18NName("Prop.ShowCylinderAxis", typeof(CylinderplotElement))]
		[I18NDescription("ShowCylinderAxis", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[PropertyMetadata(Default = false)]
		public bool ShowCylinderAxis
		{
			get { return _ShowCylinderAxis; }
			set { Set(ref _ShowCylinderAxis, value); }
		}

		/// <summary>
		/// Gets or sets the cylinder axis localtion factor.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.LocationCylinderAxis", typeof(CylinderplotElement))]
		[I18NDescription("LocationCylinderAxis", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Default = 1.35, Step = 0.1)]
		public double LocationCylinderAxis
		{
			get { return _LocationCylinderAxis; }
			set { Set(ref _LocationCylinderAxis, value); }
		}

		/// <summary>
		/// Gets or sets the distance of labels relative to the area in which no labels should be placed.
		/// </summary>
		[I18NName("Prop.MaximumTickLabelDistanceFactor", typeof(CylinderplotElement))]
		[I18NDescription("MaximumTickLabelDistanceFactor", typeof(CylinderplotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[NumericPropertyMetadata(Default = 0.5, Step = 0.1)]
		public double MaximumTickLabelDistanceFactor
		{
			get { return _MaximumTickLabelDistanceFactor; }
			set { Set(ref _MaximumTickLabelDistanceFactor, value); }
		}

		/// <inheritdoc />
		public override bool HasDataTable => true;

		/// <inheritdoc />
		protected override Rect ProjectionRect
		{
			get
			{
				// Recompute only after OnChanged has reset the cache to Rect.Empty.
				if (_ProjectionRect == Rect.Empty)
				{
					// Defaults leave a span of 1 when Data is null, so normalization still divides
					// by a nonzero value.
					_CylMinAltitude = -1.0;
					_CylMaxAltitude = 0.0;
					_CylMinMaxAltitude = 1.0;
					if (Data != null)
					{
						// The third out value of the helper is not needed here.
						_CylinderPlotDataAxisHelper.GetCylinderDimensionsFromSegments(Data.CurrentData.Formplot.Data.Segments, out _CylMinAltitude, out _CylMaxAltitude, out var _);
						// Example: min 10 and max 30 give a span of 20.
						_CylMinMaxAltitude = _CylMaxAltitude - _CylMinAltitude;
					}

					// The rect spans x from -1 to 1 and the scaled height plus 0.5 margin on each
					// side; CylinderScaling 1 gives (-1, -1.5, 2, 3).
					_ProjectionRect = new Rect(-1, -CylinderScaling - 0.5, 2, 2 * CylinderScaling + 1);
				}

				return _ProjectionRect;
			}
		}

		/// <summary>
		/// Performs a function which calculates the auto scale by arguments.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <returns>The auto scale.</returns>
		protected internal override double CalculateAutoScale(int status)
		{
			// A non-NaN result from the base is returned unchanged; NaN lets the automatic
			// computation below run.
			double autoScaleManual = base.CalculateAutoScale(status);
			if (!double.IsNaN(autoScaleManual))
			{
				return autoScaleManual;
			}

			if (Data?.CurrentData == null)
			{
				// Without current data a neutral scale of 1 is used.
				return 1.0;
			}

			(double? minimum, double? maximum) = CalculateRange(status);

			if (minimum != null && maximum != null)
			{
				// Uses the larger absolute bound; for example min -0.02 and max 0.03 give 0.03.
				double rangeWidth = Math.Max(Math.Abs(maximum.Value), Math.Abs(minimum.Value));
				// With ProjectionScaling 1 and range 0.03 this gives 9 / 0.03 = 300. A zero range
				// produces a non-finite value that the validity check below replaces with 1.
				double autoScale = 9d / (ProjectionScaling * rangeWidth);
				if (!GeoHelper.IsValid(autoScale))
				{
					return 1;
				}

				// auto scale value is also the value of the scaling property -> round to property precision
				return PlotBaseHelper.RoundValue(autoScale);
			}

			return 1;
		}

		/// <summary>
		/// Collects the smallest and largest X and Y coordinates of nominal, actual and
		/// upper-tolerance vectors over the visible, filter-passing points. CalculateAutoScale
		/// reads these as the extent of the plot. Both results stay null when no point qualifies.
		/// </summary>
		private (double? minimum, double? maximum) CalculateRange(int status)
		{
			// Folds one point's three coordinates into the running minimum; a null running value
			// means this is the first point.
			static double CalculateMinimum(double? value, double nominalValue, double actualValue, double limitValue)
			{
				double check = Math.Min(nominalValue, Math.Min(actualValue, limitValue));
				if (value == null)
				{
					return check;
				}

				return Math.Min(value.Value, check);
			}

			static double CalculateMaximum(double? value, double nominalValue, double actualValue, double limitValue)
			{
				double check = Math.Max(nominalValue, Math.Max(actualValue, limitValue));
				if (value == null)
				{
					return check;
				}

				return Math.Max(value.Value, check);
			}

			double? minimal = null;
			double? maximum = null;
			foreach (Segment<CylinderPoint, CylinderGeometry> segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
			{
				// Point heights are relative values multiplied by the segment's actual height to
				// get absolute altitudes.
				double heightFactor = segment.Formplot.Actual.Height;

				foreach (CylinderPoint data in segment.Points.Where(p => p.CheckFilter(status)))
				{
					double angle = data.Angle;
					double normAltitude = GetNormalizedAltitudeOfCylinder(data.Height * heightFactor);

					// Deviation vector at the point's angle with zero altitude, so only the radial
					// X/Y extent counts.
					var pt = VectorTools.FromCylinder(data.Deviation, angle, 0);
					var nominal = (Point3D)VectorTools.FromCylinder(NominalCircleRadius, angle, normAltitude);
					// A point without tolerance contributes a zero upper bound.
					var tolerance = VectorTools.FromCylinder(data.GetTolerance()?.Upper ?? 0, 0, 0);
					minimal = CalculateMinimum(minimal, nominal.X, pt.X, tolerance.X);
					maximum = CalculateMaximum(maximum, nominal.X, pt.X, tolerance.X);
					minimal = CalculateMinimum(minimal, nominal.Y, pt.Y, tolerance.Y);
					maximum = CalculateMaximum(maximum, nominal.Y, pt.Y, tolerance.Y);
				}
			}

			return (minimal, maximum);
		}

		private double GetNormalizedAltitudeOfCylinder(double altitude)
		{
			// Maps the altitude span linearly onto [-CylinderScaling, CylinderScaling]. With min
			// 10, span 20 and scaling 1, altitude 10 gives -1, 20 gives 0 and 30 gives 1.
			double normAltitude = ((altitude - _CylMinAltitude) / _CylMinMaxAltitude * 2d * CylinderScaling) - CylinderScaling;
			// A zero span divides by zero; such non-finite results are placed at altitude 0.
			if (!GeoHelper.IsValid(normAltitude))
			{
				normAltitude = 0;
			}

			return normAltitude;
		}

		/// <inheritdoc/>
		protected override void InitializePenMagazine()
		{
			base.InitializePenMagazine();

			// Registers both extra pens under the appearance category so they appear in the pen
			// magazine editors.
			PenMagazine.CreatePen(SurfaceLinePen, _SurfaceLinePen, typeof(CylinderplotElement), WellKnownCategories.Appearance, false);

			PenMagazine.CreatePen(CylinderAxisPen, _CylinderAxisPen, typeof(CylinderplotElement), WellKnownCategories.Appearance, true);
			// The generic axis pen is hidden, because this element draws its own cylinder axis
			// instead.
			PenMagazine.SetVisibility(AxisPen, false);
		}

		/// <inheritdoc />
		protected override Rect CalculateBoundingRect(Matrix3D currentMatrix)
		{
			// Without data the base rectangle is used. Otherwise every point's nominal position,
			// not its deviation, decides the extent.
			if (Data == null)
			{
				return base.CalculateBoundingRect(currentMatrix);
			}

			double? left = null;
			double? right = null;
			double? top = null;
			double? bottom = null;

			foreach (Segment<CylinderPoint, CylinderGeometry> segment in Data.CurrentData.Formplot.Data.Segments)
			{
				double heightFactor = segment.Formplot.Actual.Height;

				foreach (CylinderPoint point in segment.Points)
				{
					double altitude = point.Height * heightFactor;
					double angle = point.Angle;
					// Same normalization as GetNormalizedAltitudeOfCylinder, using the cached
					// altitude span.
					altitude = (altitude - _CylMinAltitude) / _CylMinMaxAltitude * 2d * CylinderScaling - CylinderScaling;
					if (!GeoHelper.IsValid(altitude))
					{
						altitude = 0;
					}

					var vec = VectorTools.FromCylinder(NominalCircleRadius, angle, altitude);
					// Transforming by the current view matrix makes the rect follow rotation of
					// the plot.
					vec *= currentMatrix;

					left = left.HasValue ? Math.Min(left.Value, vec.X) : vec.X;
					right = right.HasValue ? Math.Max(right.Value, vec.X) : vec.X;
					top = top.HasValue ? Math.Min(top.Value, vec.Y) : vec.Y;
					bottom = bottom.HasValue ? Math.Max(bottom.Value, vec.Y) : vec.Y;
				}
			}

			// Empty when no segment has any point.
			if (!left.HasValue || !top.HasValue || !right.HasValue || !bottom.HasValue)
			{
				return Rect.Empty;
			}

			var rect = new Rect(new Point(left.Value, top.Value), new Point(right.Value, bottom.Value));
			// Grows the rect by a quarter of its size on each side; a 2 x 3 rect becomes 3 x 4.5.
			rect.Inflate(rect.Width / 4, rect.Height / 4);
			return rect;
		}

		/// <inheritdoc />
		protected override void OnChanged([CallerMemberName] string propertyName = null)
		{
			// Any change invalidates the cached projection rect, so the next read recomputes the
			// altitude span.
			_ProjectionRect = Rect.Empty;
			base.OnChanged(propertyName);
			switch (propertyName)
			{
				case "Data":
					// New data needs a fresh axis helper state.
					_CylinderPlotDataAxisHelper.InitializeDataHelper(this.Data);
					break;
				case "Rotation":
					// Rotation only changes which side of the cylinder each point is on, so the
					// cached points are re-flagged instead of rebuilt.
					UpdateCachedPlotPoints();
					break;
			}
		}

		/// <inheritdoc />
		protected override DirLine<CylinderPoint, CylinderGeometry> GetOneDeltaLine()
		{
			// Line from the origin with a zero direction to the origin with a unit X direction.
			return new DirLine<CylinderPoint, CylinderGeometry>(new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(0, 0, 0), new Vector3D(0, 0, 0)), new DirPoint<CylinderPoint, CylinderGeometry>(new Point3D(0, 0, 0), new Vector3D(1, 0, 0)));
		}

		/// <inheritdoc />
		protected override DirLine<CylinderPoint, CylinderGeometry>[] CreateBaseGrid()
		{
			// The grid is a flat list of line pieces: GridDimensionX vertical lines followed by
			// GridDimensionY + 1 closed circles.
			var grid = new List<DirLine<CylinderPoint, CylinderGeometry>>();

			if (GridDimensionX > 0)
			{
				// Create all the vertical lines.
				double step = 2 * Math.PI / GridDimensionX;
				// Example: 8 sectors give lines at 0, 45, ..., 315 degrees.
				for (var i = 0; i < GridDimensionX; i++)
				{
					// Vertical lines stop at 99% of the half height.
					var minPt = new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)VectorTools.FromCylinder(NominalCircleRadius, i * step, -CylinderScaling * 0.99), new Vector3D());
					var maxPt = new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)VectorTools.FromCylinder(NominalCircleRadius, i * step, CylinderScaling * 0.99), new Vector3D());

					grid.Add(new DirLine<CylinderPoint, CylinderGeometry>(minPt, maxPt));
				}
			}

			if (GridDimensionY > 0)
			{
				// Create all the horizontal circles.
				double altitude = -CylinderScaling;
				double horiStep = (2 * CylinderScaling) / GridDimensionY;
				// Loop runs GridDimensionY + 1 times, so both end circles are included; 4 segments
				// with scaling 1 give circles at -1, -0.5, 0, 0.5 and 1.
				for (int y = 0; y <= GridDimensionY; y++)
				{
					Vector3D vec1 = VectorTools.FromCylinder(NominalCircleRadius, 0, altitude);

					// Adds 39 chords from angle 0 onward; the chord after the loop closes the
					// circle back to angle 0.
					for (var i = 1; i < NominalCircleResolution; i++)
					{
						Vector3D vec2 = VectorTools.FromCylinder(NominalCircleRadius, ((2 * Math.PI) / NominalCircleResolution) * i, altitude);
						grid.Add(new DirLine<CylinderPoint, CylinderGeometry>(new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)vec1), new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)vec2)));
						vec1 = vec2;
					}

					grid.Add(new DirLine<CylinderPoint, CylinderGeometry>(new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)vec1), new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)VectorTools.FromCylinder(NominalCircleRadius, 0, altitude))));

					// Floating point accumulation can make the last circle differ slightly from
					// +CylinderScaling.
					altitude += horiStep;
				}
			}

			return grid.ToArray();
		}

		/// <inheritdoc />
		protected override ModificationHelper InitializeModificationHelper()
		{
			return new CylinderplotModificationHelper(this);
		}

		/// <inheritdoc />
		protected override DirPoint<CylinderPoint, CylinderGeometry>[] CreatePlotPoints(int filterStatus)
		{
			// The result is a sequence of DirPoints in which Empty entries separate polylines:
			// first one surface line per angle step, then one run per visible segment.
			if (Data?.CurrentData == null)
			{
				return new DirPoint<CylinderPoint, CylinderGeometry>[0];
			}

			List<DirPoint<CylinderPoint, CylinderGeometry>> dpList = new List<DirPoint<CylinderPoint, CylinderGeometry>>();

			// Refreshes the colour section maps before the colour scheme overrides read them.
			AssignSegments(Data.CurrentData);

			Segment<CylinderPoint, CylinderGeometry> segmentToDrawLineIn = null;
			if (!HideBackSide)
			{
				// When the back side is shown, points of this segment later get no side flags and
				// are drawn at full opacity from every viewing angle.
				segmentToDrawLineIn = FindClosestSegment();
			}

			List<Segment<CylinderPoint, CylinderGeometry>> circleSegmentsAndPointCloud = new List<Segment<CylinderPoint, CylinderGeometry>>(Data.CurrentData.Formplot.Data.Segments.Count);
			// Only visible circle and point cloud segments can contribute surface line points.
			circleSegmentsAndPointCloud.AddRange(Data.CurrentData.Formplot.Data.Segments.Where(segment => IsSegmentVisible(segment) && (segment.SegmentType == SegmentTypes.Circle || segment.SegmentType == SegmentTypes.PointCloud)));

			if (ShowSurfaceLines && !circleSegmentsAndPointCloud.IsEmpty())
			{
				var angleThreshold = Angle.Deg2Rad(_AngleThreshold);
				// Steps through the full turn; with SurfaceConnectionAngle 10 that gives 36 lines
				// at 0, 10, ..., 350 degrees.
				for (double currentDeg = 0; currentDeg.IsLessThan(360); currentDeg += SurfaceConnectionAngle)
				{
					var currentDegRad = Angle.Deg2Rad(currentDeg);

					foreach (var currentCircle in circleSegmentsAndPointCloud)
					{
						var heightFactor = currentCircle.Formplot.Actual.Height;
						var points = currentCircle.Points;
						// Segments with fewer than 3 points are skipped for surface lines.
						if (!points.HasAtLeast(3))
						{
							continue;
						}

						// Okay, now I just need to find the surrounding points.
						List<CylinderPoint> pointList = points.Where(v => v.CheckFilter(filterStatus)).ToList();
						for (var index = 0; index < pointList.Count - 1; index++)
						{
							CylinderPoint actPoint = pointList[index];
							double actPos = Angle.AdjustAngleRadiant(actPoint.Angle);
							// Width of the section between this point and the next, both
							// normalized with AdjustAngleRadiant.
							double sectionWidth = Angle.AdjustAngleRadiant(pointList[index + 1].Angle) - actPos;
							double distance = currentDegRad - actPos;

							// A negative width means the section crosses angle 0, so width and
							// distance are shifted by a full turn. Example: start 359.5 and next 2
							// degrees give width 2.5. For the line at 0 degrees the distance
							// becomes 0.5, which is inside a 1 degree threshold.
							if (sectionWidth.IsLessThan(0))
							{
								sectionWidth = (2 * Math.PI) + sectionWidth;
								distance = (2 * Math.PI) + distance;
							}

							// The line angle must lie at or after the section start, within the
							// threshold, and before the next point.
							if (distance.IsGreaterThanOrEqualTo(0) && distance.IsLessThanOrEqualTo(angleThreshold) && distance.IsLessThan(sectionWidth))
							{
								// Take the point at the start of the section.
								CylinderPoint p = actPoint;
								double posX = p.Angle;
								double altitude = p.Height * heightFactor;
								double r = p.Deviation;
								altitude = ((altitude - _CylMinAltitude) / _CylMinMaxAltitude * 2d * CylinderScaling) - CylinderScaling;
								if (!GeoHelper.IsValid(altitude))
								{
									altitude = 0;
								}

								var radialVec = VectorTools.FromCylinder(r, posX, 0);
								var pos = (Point3D)VectorTools.FromCylinder(NominalCircleRadius, posX, altitude);

								var type = GetDirPointType(p, p.Deviation);
								var tolerance = GetToleranceUsage(p, p.Deviation);

								// The AutoSurfaceLine flag makes these points use the surface line
								// pen, keep that mark after rotation, and be left out of the
								// tolerance drawing.
								DirPoint<CylinderPoint, CylinderGeometry> dp = new DirPoint<CylinderPoint, CylinderGeometry>(pos, radialVec, p, p.Deviation, tolerance, type) { Flags = DirPointFlags.AutoSurfaceLine };
								dpList.Add(dp);

								// Break if current circle is no point cloud.
								if (currentCircle.SegmentType == SegmentTypes.Circle)
								{
									// A circle contributes at most one point per line angle. A
									// point cloud keeps scanning and can add several.
									break;
								}
							}
						}
					}

					// Closes the surface line for this angle, so lines at different angles are not
					// joined.
					dpList.Add(DirPoint<CylinderPoint, CylinderGeometry>.Empty);
				}
			}

			// Create the base plane...
			double? prevAngle = null;
			// SkipAngle is stored in degrees but compared against point angles in radians.
			double skipAngle = Angle.Deg2Rad(SkipAngle);
			foreach (Segment<CylinderPoint, CylinderGeometry> segment in Data.CurrentData.Formplot.Data.Segments.Where(IsSegmentVisible))
			{
				double heightFactor = segment.Formplot.Actual.Height;

				foreach (CylinderPoint data in segment.Points.Where(p => p.CheckFilter(filterStatus)))
				{
					double posX = data.Angle;
					double altitude = data.Height * heightFactor;
					double r = data.Deviation;

					altitude = ((altitude - _CylMinAltitude) / _CylMinMaxAltitude * 2d * CylinderScaling) - CylinderScaling;
					if (!GeoHelper.IsValid(altitude))
					{
						altitude = 0;
					}

					var radialVec = VectorTools.FromCylinder(r, posX, 0);
					var pos = (Point3D)VectorTools.FromCylinder(NominalCircleRadius, posX, altitude);

					var type = GetDirPointType(data, data.Deviation);
					// Clears the side bits for the segment chosen by FindClosestSegment, matching
					// what UpdateCachedPlotPoints does after a rotation.
					if (!HideBackSide && ReferenceEquals(data.Segment, segmentToDrawLineIn))
					{
						// should be visible anyway
						type &= ~(DirPointType.FrontSide | DirPointType.BackSide);
					}

					var tolerance = GetToleranceUsage(data, data.Deviation);

					DirPoint<CylinderPoint, CylinderGeometry> dp = new DirPoint<CylinderPoint, CylinderGeometry>(pos, radialVec, data, data.Deviation, tolerance, type);

					// Breaks the line when consecutive points differ by more than the skip angle;
					// with 3 degrees, points at 10 and 14 degrees are not connected.
					if (prevAngle != null && Math.Abs(prevAngle.Value - data.Angle).IsGreaterThan(skipAngle))
					{
						dpList.Add(DirPoint<CylinderPoint, CylinderGeometry>.Empty);
					}

					dpList.Add(dp);
					prevAngle = data.Angle;
				}

				// Resetting the angle and adding Empty keeps one segment's run from joining the
				// next.
				prevAngle = null;
				dpList.Add(DirPoint<CylinderPoint, CylinderGeometry>.Empty);
			}

			return dpList.ToArray();
		}

		private void DrawCylinderAxisAsOrdinate(ThreeDGraphics g3, DrawingContext dc)
		{
			// Does nothing without current data; when no circle or point cloud segment exists,
			// nothing is drawn either.
			if (Data?.CurrentData == null)
			{
				return;
			}

			List<Segment<CylinderPoint, CylinderGeometry>> circleSegments = new List<Segment<CylinderPoint, CylinderGeometry>>(Data.CurrentData.Formplot.Data.Segments.Count);
			circleSegments.AddRange(Data.CurrentData.Formplot.Data.Segments.Where(segment => segment.SegmentType == SegmentTypes.Circle || segment.SegmentType == SegmentTypes.PointCloud));

			if (circleSegments.HasAtLeast(1))
			{
				// Parameters must be set before the draw calls, which use them.
				_CylinderPlotDataAxisHelper.SetAxisParameter(circleSegments, 1 * LocationCylinderAxis, _MaximumTickLabelDistanceFactor, _CylinderScaling, Rotation, AxisTextFont);
				_CylinderPlotDataAxisHelper.DrawAxis(g3, dc, PenMagazine.GetPen(CylinderAxisPen));
				_CylinderPlotDataAxisHelper.DrawAxisUnitLabel(g3, dc);
				_CylinderPlotDataAxisHelper.DrawCircleSectionsWithTicksAndUnits(g3, dc, circleSegments, TypeOfAltitudeEvaluation.ArithmeticMean, this.PenMagazine.GetPen(CylinderAxisPen));
			}
		}

		/// <summary>
		/// Returns the visible, non-empty circle segment that has the point with the smallest Z
		/// after transformation by the current matrix, or null if no such segment exists.
		/// </summary>
		private Segment<CylinderPoint, CylinderGeometry> FindClosestSegment()
		{
			if (Data?.CurrentData?.Formplot.Data.Segments == null)
			{
				return null;
			}

			Segment<CylinderPoint, CylinderGeometry> segment = null;
			double? bestZ = null;

			foreach (Segment<CylinderPoint, CylinderGeometry> currentSegment in Data.CurrentData.Formplot.Data.Segments)
			{
				double heightFactor = currentSegment.Formplot.Actual.Height;
				if (!IsSegmentVisible(currentSegment) || currentSegment.SegmentType != SegmentTypes.Circle || currentSegment.Points.IsEmpty())
				{
					continue;
				}

				// The point built from angle, radius and scaled height is transformed as is, and
				// only its Z component is compared.
				foreach (double z in currentSegment.Points.Select(data => new Point3D(data.Angle, currentSegment.Formplot.Actual.Radius, data.Height * heightFactor) * Graph3D.CurrentMatrix).Select(vec => vec.Z))
				{
					// Strict comparison keeps the earlier segment when Z values tie.
					if (!bestZ.HasValue || z.IsLessThan(bestZ.Value))
					{
						bestZ = z;
						segment = currentSegment;
					}
				}
			}

			return segment;
		}

		/// <summary>
		/// Re-derives only the side bits of the cached plot points for the current rotation,
		/// leaving positions and other type bits unchanged. The rules match CreatePlotPoints so
		/// both paths give the same result.
		/// </summary>
		private void UpdateCachedPlotPoints()
		{
			var plotPoints = CachedPlotPoints;
			Segment<CylinderPoint, CylinderGeometry> segment = FindClosestSegment();

			for (var i = 0; i < plotPoints.Length; i++)
			{
				var current = plotPoints[i];
				if (current == DirPoint<CylinderPoint, CylinderGeometry>.Empty)
				{
					continue;
				}

				// Clears any previous side bits before setting the new one.
				var type = current.Type & ~(DirPointType.Sides);
				CylinderPoint p = current.Value;
				if (p != null)
				{
					if (current.Flags.HasFlag(DirPointFlags.AutoSurfaceLine))
					{
						// Surface line points are always classified, regardless of HideBackSide.
						if (GetCameraDotProduct(Graph3D, p.Angle).IsGreaterThanOrEqualTo(0))
						{
							type |= DirPointType.FrontSide;
						}
						else
						{
							type |= DirPointType.BackSide;
						}
					}
					else
					{
						// Points of the chosen segment keep no side bits while the back side is
						// shown, so they stay at full opacity.
						if (HideBackSide || !ReferenceEquals(p.Segment, segment))
						{
							if (GetCameraDotProduct(Graph3D, p.Angle).IsGreaterThanOrEqualTo(0))
							{
								type |= DirPointType.FrontSide;
							}
							else
							{
								type |= DirPointType.BackSide;
							}
						}
					}
				}

				// The rebuilt point keeps the Flags, so points marked as surface lines keep that
				// mark after a rotation.
				plotPoints[i] = new DirPoint<CylinderPoint, CylinderGeometry>(current.Position, current.Direction, current.Value, current.Deviation, current.ToleranceUsage, type) { Flags = current.Flags };
			}
		}

		/// <inheritdoc />
		protected override string SelectConnectionLinePen(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
		{
			// Surface line points use their own pen; all others fall back to the base selection.
			if (dirPt.Flags.HasFlag(DirPointFlags.AutoSurfaceLine))
			{
				return SurfaceLinePen;
			}

			return base.SelectConnectionLinePen(dirPt);
		}

		/// <summary>
		/// Draws the plot.
		/// </summary>
		/// <param name="g3">The graphics 3D.</param>
		/// <param name="dc">The dc.</param>
		protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
		{
			// The axis is drawn after the base plot so it lies on top.
			base.DrawPlot(g3, dc);
			if (ShowCylinderAxis)
			{
				DrawCylinderAxisAsOrdinate(g3, dc);
			}
		}

		/// <summary>
		/// Draws the nominal value.
		/// </summary>
		/// <param name="g3">The graphics 3D.</param>
		/// <param name="dc">The dc.</param>
		/// <param name="plotPoints">The plot points.</param>
		protected override void DrawNominalValue(ThreeDGraphics g3, DrawingContext dc, DirPoint<CylinderPoint, CylinderGeometry>[] plotPoints)
		{
			// Plot point positions lie on the nominal cylinder, so drawing them as lines shows the
			// nominal surface; a single point or none draws nothing.
			if (!plotPoints.IsMultiple())
			{
				return;
			}

			Pen pen = PenMagazine.GetPen(NominalValuePen);
			DrawPoints(g3, dc, plotPoints, pen);
		}

		/// <inheritdoc />
		protected override void DrawTolerances(ThreeDGraphics g3, DrawingContext dc, DirPoint<CylinderPoint, CylinderGeometry>[] plotPoints)
		{
			// Tolerance lines are skipped without data or without a tolerance. Only circle points
			// without flags contribute, so surface lines and other segment types are excluded.
			if (Data == null || Data.CurrentData.Formplot.Data.Tolerance.IsEmpty)
			{
				return;
			}

			Pen pen = PenMagazine.GetPen(TolerancesPen);

			List<DirPoint<CylinderPoint, CylinderGeometry>> upperPtList = new List<DirPoint<CylinderPoint, CylinderGeometry>>();
			List<DirPoint<CylinderPoint, CylinderGeometry>> lowerPtList = new List<DirPoint<CylinderPoint, CylinderGeometry>>();
			Tolerance tolerancePair = Data.CurrentData.Formplot.Data.Tolerance;

			foreach (var actPt in plotPoints)
			{
				if (actPt == DirPoint<CylinderPoint, CylinderGeometry>.Empty)
				{
					// Empty separators go into both lists so breaks in the plot carry over to both
					// tolerance lines.
					upperPtList.Add(actPt);
					lowerPtList.Add(actPt);
				}
				else
				{
					CylinderPoint p = actPt.Value;
					if (p != null && p.Segment.SegmentType == SegmentTypes.Circle && actPt.Flags == DirPointFlags.None)
					{
						Vector3D upperVec = VectorTools.FromCylinder((Scaling * tolerancePair.Lower).GetValueOrDefault(), p.Angle, 0);
						// Places the point at radius 1 + Scaling times the bound, at the same Z;
						// with Scaling 10 and a bound of -0.02 the radius is 0.8.
						DirPoint<CylinderPoint, CylinderGeometry> upperDirPt = new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)VectorTools.FromCylinder((1 + (Scaling * tolerancePair.Lower)).GetValueOrDefault(), p.Angle, actPt.Position.Z), upperVec, actPt.Value, actPt.Deviation, actPt.ToleranceUsage, actPt.Type);
						lowerPtList.Add(upperDirPt);

						Vector3D lowerVec = VectorTools.FromCylinder((Scaling * tolerancePair.Upper).GetValueOrDefault(), p.Angle, 0);
						DirPoint<CylinderPoint, CylinderGeometry> lowerDirPt = new DirPoint<CylinderPoint, CylinderGeometry>((Point3D)VectorTools.FromCylinder((1 + (Scaling * tolerancePair.Upper)).GetValueOrDefault(), p.Angle, actPt.Position.Z), lowerVec, actPt.Value, actPt.Deviation, actPt.ToleranceUsage, actPt.Type);
						upperPtList.Add(lowerDirPt);
					}
				}
			}

			if (upperPtList.IsMultiple())
			{
				DrawPoints(g3, dc, upperPtList, pen);
			}

			if (lowerPtList.IsMultiple())
			{
				DrawPoints(g3, dc, lowerPtList, pen);
			}
		}

		/// <summary>
		/// Draws the points as polylines, starting a new polyline at each Empty entry and at each
		/// change of front/back side. Back side runs use a copy of the pen with BackSideOpacity.
		/// </summary>
		private void DrawPoints(ThreeDGraphics g3, DrawingContext dc, IReadOnlyList<DirPoint<CylinderPoint, CylinderGeometry>> plotPoints, Pen pen)
		{
			// Clone is a deep copy for WPF freezables, so changing the brush opacity leaves the
			// caller's pen untouched; freezing makes the copy read-only.
			Pen backSidePen = pen.Clone();
			backSidePen.Brush.Opacity = BackSideOpacity;
			backSidePen.Freeze();

			DirPointType? prevSide = null;
			List<Point> linePts = new List<Point>(plotPoints.Count);
			for (var i = 0; i < plotPoints.Count; i++)
			{
				var current = plotPoints[i];
				var next = DirPoint<CylinderPoint, CylinderGeometry>.Empty;
				if (i < plotPoints.Count - 1)
				{
					next = plotPoints[i + 1];
				}

				var currSide = GetSideOfDirPoint(current);
				var nextSide = GetSideOfDirPoint(next);
				// An Empty entry ends the current run, drawn with the side of the previous point.
				if (current == DirPoint<CylinderPoint, CylinderGeometry>.Empty)
				{
					DrawClosedLine(dc, pen, backSidePen, linePts, prevSide);
				}
				else if (next != DirPoint<CylinderPoint, CylinderGeometry>.Empty && currSide != nextSide)
				{
					var pt1 = g3.TransformToPaper(current.Position);
					var pt2 = g3.TransformToPaper(next.Position);
					var halfPoint = new Point(0.5 * (pt1.X + pt2.X), 0.5 * (pt1.Y + pt2.Y));

					linePts.Add(pt1);
					linePts.Add(halfPoint);

					DrawClosedLine(dc, pen, backSidePen, linePts, currSide);
					linePts.Add(halfPoint);
				}
				else
				{
					linePts.Add(g3.TransformToPaper(current.Position));
				}

				prevSide = currSide;
			}

			// Draws whatever run remains after the last point.
			DrawClosedLine(dc, pen, backSidePen, linePts, prevSide);
		}

		private static void DrawClosedLine(DrawingContext dc, Pen pen, Pen backSidePen, ICollection<Point> linePts, DirPointType? side)
		{
			// Fewer than two points are not drawn; the list is cleared in either case so the next
			// run starts empty.
			if (linePts.IsMultiple())
			{
				Pen selectedPen = pen;
				// Runs whose side is None or FrontSide use the normal pen.
				if (side == DirPointType.BackSide)
				{
					selectedPen = backSidePen;
				}

				dc.DrawGeometry(null, selectedPen, WpfTools.CreatePolygonGeometry(false, true, linePts));
			}

			linePts.Clear();
		}

		/// <summary>
		/// Returns only the side bits of a point, or None for the Empty marker.
		/// </summary>
		private static DirPointType GetSideOfDirPoint(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
		{
			var side = DirPointType.None;
			if (dirPt != DirPoint<CylinderPoint, CylinderGeometry>.Empty)
			{
				side = dirPt.Type & DirPointType.Sides;
			}

			return side;
		}

		private static double GetCameraDotProduct(ThreeDGraphics g3, double posX)
		{
			// Rotates the unit radial vector at the given angle into view space; the dot product
			// with (0, 0, -1) equals the negated Z. Callers treat a value of 0 or above as front
			// side.
			var vec = VectorTools.FromCylinder(NominalCircleRadius, posX, 0) * g3.CurrentMatrix;
			var vec2 = new Vector3D(0, 0, -1);
			return Vector3D.DotProduct(vec, vec2);
		}

		/// <inheritdoc />
		protected override int CalculateColorSchemeIndex(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
		{
			// -1 is returned for separators and when there is no data.
			if (dirPt == DirPoint<CylinderPoint, CylinderGeometry>.Empty || Data?.CurrentData == null)
			{
				return -1;
			}

			Segment<CylinderPoint, CylinderGeometry> segment = GetPoint(dirPt)?.Segment;
			// Segments mapped by AssignSegments get their section index. Unmapped segments, and
			// every segment when the original plot is not a cylindricity plot, use the base colour
			// scheme.
			if (segment != null && _SegmentSections.ContainsKey(segment))
			{
				return _SegmentSections[segment];
			}

			return base.CalculateColorSchemeIndex(dirPt);
		}

		/// <inheritdoc />
		protected override string CalculateColorSchemeName(DirPoint<CylinderPoint, CylinderGeometry> dirPt)
		{
			if (dirPt == DirPoint<CylinderPoint, CylinderGeometry>.Empty || Data?.CurrentData == null)
			{
				return string.Empty;
			}

			Segment<CylinderPoint, CylinderGeometry> segment = GetPoint(dirPt)?.Segment;

			if (segment != null && _SegmentSections.ContainsKey(segment))
			{
				// The index comes from _SegmentSections, and AssignSegments always writes a name
				// for each index it assigns.
				return _SegmentSectionNames[_SegmentSections[segment]];
			}

			// if no segment is found -> calculate by color scheme
			return base.CalculateColorSchemeName(dirPt);
		}

		/// <inheritdoc />
		protected override DirPointType GetDirPointType(CylinderPoint point, double deviation)
		{
			var type = base.GetDirPointType(point, deviation);
			// Adds exactly one side bit from the camera test to the base type.
			if (GetCameraDotProduct(Graph3D, point.Angle).IsGreaterThanOrEqualTo(0))
			{
				type |= DirPointType.FrontSide;
			}
			else
			{
				type |= DirPointType.BackSide;
			}

			return type;
		}

		/// <summary>
		/// Rebuilds the colour sections: each visible, non-empty line, circle or point cloud
		/// segment gets the next index, in segment order, plus a display name. The maps stay empty
		/// unless the original plot type is cylindricity.
		/// </summary>
		private void AssignSegments(GenericFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry> data)
		{
			_SegmentSections.Clear();
			_SegmentSectionNames.Clear();

			if (data.Formplot.Data.OriginalFormplotType != FormplotTypes.Cylindricity)
			{
				return;
			}

			var circleValueIndex = 0;

			foreach (Segment<CylinderPoint, CylinderGeometry> segment in data.Formplot.Data.Segments.Where(IsSegmentVisible))
			{
				// Uses the plot-level actual height for all segments here, whereas the plotting
				// code uses each segment's own formplot height.
				double heightFactor = data.Formplot.Data.Actual.Height;
				var visible = false;
				switch (segment.SegmentType)
				{
					case SegmentTypes.Line:
						if (!segment.Points.IsEmpty())
						{
							// Line segments are named after the angle of their first point, in
							// decimal degrees.
							double circPos = Angle.Rad2Deg(Angle.AdjustAngleRadiant(segment.Points[0].Angle));
							_SegmentSectionNames[circleValueIndex] = ResourceHelper.Format<CylinderplotElement>("CylinderLineColorSchemeSectionName", FormatPlotValueWithUnitConverter(circPos, TypeOfMeasureUnit.AngleAsDecimalDegree));
							visible = true;
						}

						break;
					case SegmentTypes.Circle:
						if (!segment.Points.IsEmpty())
						{
							// Circle segments are named after their mean absolute height; heights
							// 0.2 and 0.4 with a factor of 50 give 15.
							double avgPos = segment.Points.Sum(value => value.Height * heightFactor) / segment.Points.Count;
							_SegmentSectionNames[circleValueIndex] = ResourceHelper.Format<CylinderplotElement>("CylinderCircleSegmentColorSchemeSectionName", FormatUnitOfLengthPlotValue(avgPos));
							visible = true;
						}

						break;
					case SegmentTypes.PointCloud:
						if (!segment.Points.IsEmpty())
						{
							_SegmentSectionNames[circleValueIndex] = segment.GetLocalizedSegmentType();
							visible = true;
						}

						break;
				}

				// Segments of other types, and empty ones, get no index, so the indices stay
				// consecutive.
				if (visible)
				{
					_SegmentSections[segment] = circleValueIndex;
					circleValueIndex++;
				}
			}
		}

		/// <inheritdoc />
		protected override void InitializeDataTable()
		{
			// Row 0 holds the headlines; every following row is one visible line or circle
			// segment.
			MiniTableData tableData = new MiniTableData(0);
			tableData.CreateRow(null, new MiniTableDivider(Colors.DarkGray, System.Windows.Media.DashStyles.Dot, 0.1));
			MiniTableStyle headlineStyle = new MiniTableStyle(null, FontWeights.Bold, null, null, System.Drawing.ContentAlignment.MiddleCenter);
			MiniTableStyle textStyle = new MiniTableStyle(null, null, null, null, System.Drawing.ContentAlignment.MiddleRight);

			MiniTableColumn segmentColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "DataTable_Segment", afterDivider: new MiniTableDivider(Colors.DarkGray, System.Windows.Media.DashStyles.Dot, 0.1));
			MiniTableColumn typeColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "DataTable_SegmentType");
			MiniTableColumn angleOrHeightColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "DataTable_HeightAngle");
			MiniTableColumn pointCountColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "DataTable_NoPt");
			MiniTableColumn outlierCountColumn = tableData.CreateColumn(MiniTableColumnSizeBehavior.Auto, "DataTable_Outliers");

			// Headline texts are looked up under the SurfaceLineplotElement resources, and the
			// type texts further down use the same resources.
			tableData[segmentColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_Segment"), headlineStyle);
			tableData[typeColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType"), headlineStyle);
			tableData[angleOrHeightColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_HeightAngle"), headlineStyle);
			tableData[pointCountColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_NoPt"), headlineStyle);
			tableData[outlierCountColumn, 0] = new MiniTableDataItem(ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_Outliers"), headlineStyle);

			if (Data?.CurrentData != null)
			{
				double heightFactor = Data.CurrentData.Formplot.Data.Actual.Height;
				foreach (Segment<CylinderPoint, CylinderGeometry> segment in Data.CurrentData.Formplot.Data.Segments.Where(s => IsSegmentVisible(s) && (s.SegmentType == SegmentTypes.Line || s.SegmentType == SegmentTypes.Circle)))
				{
					int rowIndex = tableData.CreateRow();
					tableData[segmentColumn, rowIndex] = new MiniTableDataItem(segment.Name, textStyle);

					var type = string.Empty;
					var heightOrAngle = string.Empty;
					switch (segment.SegmentType)
					{
						case SegmentTypes.Line:
							type = ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType_CylinderLine");
							if (!segment.Points.IsEmpty())
							{
								// Line segments show the angle of their first point; empty
								// segments leave the cell blank.
								heightOrAngle = FormatPlotValueWithUnitConverter(Angle.Rad2Deg(Angle.AdjustAngleRadiant(segment.Points[0].Angle)), TypeOfMeasureUnit.AngleAsDecimalDegree);
							}

							break;
						case SegmentTypes.Circle:
							type = ResourceHelper.Get(typeof(SurfaceLineplotElement), "DataTable_SegmentType_Circle");
							if (!segment.Points.IsEmpty())
							{
								// Circle segments show the mean of their absolute point heights.
								heightOrAngle = FormatUnitOfLengthPlotValue(segment.Points.Sum(value => value.Height * heightFactor) / segment.Points.Count, false);
							}

							break;
					}

					tableData[typeColumn, rowIndex] = new MiniTableDataItem(type, textStyle);
					tableData[angleOrHeightColumn, rowIndex] = new MiniTableDataItem(heightOrAngle, textStyle);
					// Point and outlier counts cover all points of the segment, without the
					// display filter.
					tableData[pointCountColumn, rowIndex] = new MiniTableDataItem(segment.Points.Count.ToString(CultureInfo.CurrentUICulture), textStyle);
					var outlierCount = segment.Points.Count(value => value.State == PointState.Outlier);
					tableData[outlierCountColumn, rowIndex] = new MiniTableDataItem(outlierCount.ToString(CultureInfo.CurrentUICulture), textStyle);
				}
			}

			DataTable.TableData = tableData;
		}

		/// <inheritdoc />
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// Appends SkipAngle to the existing connection line group, when that group is a
			// composite editor.
			propertyDescriptors
				.With(ConnectionLineGroup, p =>
				{
					if (p.EditorProperties is CompositeEditorPropertyAttribute cp)
					{
						// Add skip angle after connection line.
						var propertyNames = cp.Properties.ToList();
						propertyNames.Add("SkipAngle");
						p.EditorProperties = new CompositeEditorPropertyAttribute(propertyNames.ToArray());
					}
				});

			// Replacement base grid group, placed where the base group sits, which is hidden at
			// the end of this method. It uses the sector and segment counts in place of the
			// generic grid dimensions.
			var cgProp = new PropertyDescriptor("CylinderplotBaseGrid_Group")
			{
				Name = ResourceHelper.Get<FormplotBase>("Prop.BaseGrid_Group"),
				Description = ResourceHelper.Get<FormplotBase>("BaseGridVisible"),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new CompositeEditorPropertyAttribute(
					nameof(BaseGridVisible),
					nameof(GridSectorCount),
					nameof(GridSegmentCount),
					"PenMagazine.BasePlanePen")
				{
					Position = propertyDescriptors[BaseGridGroup].EditorProperties.Position,
					GroupProperty = nameof(BaseGridVisible),
					CollapseChildrenByDefault = true,
					SortChildren = false
				}
			};
			propertyDescriptors.Add(cgProp);

			// Positions 100 to 103 order CylinderScaling, the surface line group, the cylinder
			// axis group and HideBackSide.
			var position = 100;

			propertyDescriptors["CylinderScaling"].EditorProperties.Position = position++;

			var segLineProp = new PropertyDescriptor("SurfaceLines_Group")
			{
				Name = ResourceHelper.Get<CylinderplotElement>("Prop.SurfaceLines_Group"),
				Description = ResourceHelper.Get<CylinderplotElement>("ShowSurfaceLines"),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new CompositeEditorPropertyAttribute(
					nameof(ShowSurfaceLines),
					"PenMagazine.SurfaceLinePen",
					nameof(SurfaceConnectionAngle),
					nameof(AngleThreshold))
				{
					Position = position++,
					GroupProperty = nameof(ShowSurfaceLines),
					CollapseChildrenByDefault = true,
					SortChildren = false
				},
			};
			propertyDescriptors.Add(segLineProp);
			// The pen inside each group is shown under the generic pen name.
			PenMagazine.SetI18nName(SurfaceLinePen, ResourceHelper.Get<FormplotBase>("Prop.Pen"));

			var cylinderAxisProp = new PropertyDescriptor("CylinderAxis_Group")
			{
				Name = ResourceHelper.Get<CylinderplotElement>("Prop.CylinderAxis_Group"),
				Description = ResourceHelper.Get<CylinderplotElement>("ShowCylinderAxis"),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new CompositeEditorPropertyAttribute(
					nameof(ShowCylinderAxis),
					"PenMagazine.CylinderAxisPen",
					nameof(LocationCylinderAxis),
					nameof(MaximumTickLabelDistanceFactor))
				{
					Position = position++,
					GroupProperty = nameof(ShowCylinderAxis),
					CollapseChildrenByDefault = true,
					SortChildren = false
				},
			};
			propertyDescriptors.Add(cylinderAxisProp);
			PenMagazine.SetI18nName(CylinderAxisPen, ResourceHelper.Get<FormplotBase>("Prop.Pen"));

			propertyDescriptors["HideBackSide"].EditorProperties.Position = position;

			// The base grid group, axis text group and formplot scale editor are hidden in favour
			// of the groups added here.
			propertyDescriptors[BaseGridGroup].IsVisible = false;
			propertyDescriptors[AxisTextGroup].IsVisible = false;
			propertyDescriptors[nameof(FormplotScale)].IsVisible = false;
		}

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			// Writes each element setting under its property name; Deserialize reads the same
			// names.
			base.Serialize(node);

			node.WriteDoubleElement(nameof(SkipAngle), SkipAngle);
			node.WriteDoubleElement(nameof(CylinderScaling), CylinderScaling);
			node.WriteBooleanElement(nameof(HideBackSide), HideBackSide);
			node.WriteBooleanElement(nameof(ShowSurfaceLines), ShowSurfaceLines);
			node.WriteDoubleElement(nameof(SurfaceConnectionAngle), SurfaceConnectionAngle);
			node.WriteDoubleElement(nameof(AngleThreshold), AngleThreshold);

			node.WriteBooleanElement(nameof(ShowCylinderAxis), ShowCylinderAxis);
			node.WriteDoubleElement(nameof(LocationCylinderAxis), LocationCylinderAxis);
			node.WriteDoubleElement(nameof(MaximumTickLabelDistanceFactor), MaximumTickLabelDistanceFactor);
		}

		/// <inheritdoc />
		public override bool Deserialize(IReadableNode node)
		{
			// Nodes handled by the base class are not examined here.
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case nameof(SkipAngle):
					// Values are stored directly in the fields, so the setters' range limits and
					// change notifications do not run.
					_SkipAngle = node.ReadDoubleElement();
					break;
				case nameof(CylinderScaling):
					_CylinderScaling = node.ReadDoubleElement();
					break;
				case nameof(HideBackSide):
					_HideBackSide = node.ReadBooleanElement();
					break;
				case nameof(ShowSurfaceLines):
					_ShowSurfaceLines = node.ReadBooleanElement();
					break;
				case nameof(SurfaceConnectionAngle):
					_SurfaceConnectionAngle = node.ReadDoubleElement();
					break;
				case nameof(AngleThreshold):
					_AngleThreshold = node.ReadDoubleElement();
					break;
				case nameof(ShowCylinderAxis):
					_ShowCylinderAxis = node.ReadBooleanElement();
					break;
				case nameof(LocationCylinderAxis):
					_LocationCylinderAxis = node.ReadDoubleElement();
					break;
				case nameof(MaximumTickLabelDistanceFactor):
					_MaximumTickLabelDistanceFactor = node.ReadDoubleElement();
					break;
				// This name holds the inverse of HideBackSide, so the value read is negated.
				case "ShowTopMostCircle":
					_HideBackSide = !node.ReadBooleanElement();
					break;
				default:
					// False tells the caller that this node name is not recognized.
					return false;
			}

			return true;
		}

		/// <inheritdoc />
		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);
			if (version < new Version(7, 0))
			{
				// Data saved with a version below 7.0 is loaded with tolerances hidden.
				ToleranceVisible = false;
			}
		}
	}
}
