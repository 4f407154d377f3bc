/*
 * Draws a flush-and-gap plot. The plot shows nominal and actual section profiles, their inlet,
 * outlet, flush and gap markers, connection lines with optional value labels, and optional gap
 * tangents. Each draw and each crop computation calls InitializeFlushGapSpecialInfo, which
 * rebuilds _SegmentFlushGapPointDict and the flush and gap values from the current formplot
 * geometry. Drawing, cropping, page positions and tooltips then read that shared dictionary.
 * ProjectionRect caches a crop rectangle that any property change clears back to Rect.Empty.
 * Boolean toggles decide what is drawn, and the same toggles drive pen visibility and
 * property-grid layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Element for the flush-and-gap plot. It reuses the base curve plot but switches off the
	/// scale, info table, peaks and segment selection, and hides several base property groups. Its
	/// own profile, special-point and connection-line routines replace the base drawing.
	/// </summary>
	[ToolboxVisible(true)]
	[Icon(typeof(FlushAndGapPlotElement))]
	[RuntimeModifier(typeof(FlushGapPlotViewModel))]
	[I18NTooltip("Tooltip", typeof(FlushAndGapPlotElement))]
	[I18NDescription("Description", typeof(FlushAndGapPlotElement))]
	[TooltipHandler(typeof(FlushAndGapPlotElementTooltipProvider))]
	public class FlushAndGapPlotElement : CurveplotElementBase<FlushGapPlot, FlushGapPoint, FlushGapGeometry>
	{
		/// <summary>
		/// Pen and peak keys for the flush marker. The pen key text is also the tail of the editor
		/// path "PenMagazine.FlushPoint" in CreateFlushGroup, so changing the value breaks that
		/// binding. The same holds for the gap, inlet and outlet pairs below. The peak key is also
		/// used as a resource key for the connection legend text.
		/// </summary>
		private const string FlushPointPeakPen = "FlushPoint";
		private const string FlushPointPeak = "FlushPointPeak";

		/// <summary>
		/// Defaults for the four special-point markers: spheres of 1.5 mm with 0.3-wide pens,
		/// coloured green, dark blue, purple and orange for flush, gap, inlet and outlet. The flush
		/// and gap connection pens reuse green and dark blue, so each connection line matches its
		/// marker.
		/// </summary>
		private static readonly Peak DefaultFlushPointPeak = new Peak(PeakType.Sphere, new UnitValue(1.5, PageUnit.Mm, false), false);
		private static readonly PenStyle DefaultFlushPointPeakPen = new PenStyle(Brushes.Green, 0.3);

		private const string GapPointPeakPen = "GapPoint";
		private const string GapPointPeak = "GapPointPeak";

		private static readonly Peak DefaultGapPointPeak = new Peak(PeakType.Sphere, new UnitValue(1.5, PageUnit.Mm, false), false);
		private static readonly PenStyle DefaultGapPointPeakPen = new PenStyle(Brushes.DarkBlue, 0.3);

		private const string RadiusInletPointPeakPen = "RadiusInletPoint";
		private const string RadiusInletPointPeak = "RadiusInletPointPeak";

		private static readonly Peak DefaultRadiusInletPointPeak = new Peak(PeakType.Sphere, new UnitValue(1.5, PageUnit.Mm, false), false);
		private static readonly PenStyle DefaultRadiusInletPointPeakPen = new PenStyle(Brushes.Purple, 0.3);

		private const string RadiusOutletPointPeakPen = "RadiusOutletPoint";
		private const string RadiusOutletPointPeak = "RadiusOutletPointPeak";

		private static readonly Peak DefaultRadiusOutletPointPeak = new Peak(PeakType.Sphere, new UnitValue(1.5, PageUnit.Mm, false), false);
		private static readonly PenStyle DefaultRadiusOutletPointPeakPen = new PenStyle(Brushes.Orange, 0.3);

		/// <summary>
		/// Keys of the connection, profile and tangent pens. Each one also appears after
		/// "PenMagazine." in the property-grid group paths, so the strings must stay identical in
		/// both places.
		/// </summary>
		private const string FlushPointConnectionPen = "FlushPointConnectionPen";
		private const string GapPointConnectionPen = "GapPointConnectionPen";
		private const string NominalProfilePen = "NominalProfilePen";
		private const string ActualProfilePen = "ActualProfilePen";

		private const string GapPointTangentPen = "GapPointTangentPen";

		/// <summary>
		/// Formplot property names read by CalculateExtremePoints. Each value is expected to be a
		/// segment name and a point index separated by a semicolon.
		/// </summary>
		private const string DistanceOfMinPt = "curveDistanceMinPt";
		private const string DistanceOfMaxPt = "curveDistanceMaxPt";

		/// <summary>
		/// Special points per segment type and point kind, rebuilt by
		/// InitializeFlushGapSpecialInfo. Nominal geometry fills the two ProfileNominal keys and
		/// actual geometry the two ProfileActual keys. Measure-profile points go under the
		/// GapActual key and reference-profile points under the GapNominal key. With both
		/// geometries valid there are four keys of four points each; with neither the dictionary is
		/// empty.
		/// </summary>
		private readonly Dictionary<SegmentTypes, Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>> _SegmentFlushGapPointDict =
			new Dictionary<SegmentTypes, Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>>();

		private readonly PropertyCategory _ProfileCategory =
			new PropertyCategory(new I18NCategoryAttribute("Profile_Group", typeof(FlushAndGapPlotElement)));

		/// <summary>
		/// Cached crop rectangle. Rect.Empty marks it as not computed, which makes the
		/// ProjectionRect getter build it again.
		/// </summary>
		private Rect _ProjectionRect = Rect.Empty;

		private bool _ShowGapPointTangent;

		private bool _ShowActualProfile = true;
		private bool _ShowNominalProfile = true;

		private bool _CropFlushGapPlot = true;

		private bool _ShowFlushAndGapLabels;
		private FontStyle _FlushAndGapLabelFontStyle = new FontStyle(Brushes.White, new Typeface("Arial"), 6d);

		/// <summary>
		/// Flush and gap values copied from the geometries. They are written only when the matching
		/// geometry passes HasValidGeometryData; otherwise they keep what they held.
		/// </summary>
		private double _NominalFlushValue;
		private double _NominalGapValue;
		private double _ActualFlushValue;
		private double _ActualGapValue;

		/// <summary>
		/// Refreshed on every InitializeFlushGapSpecialInfo call. They guard the dictionary lookups
		/// that use First, because a profile's keys exist only when its geometry was valid.
		/// </summary>
		private bool _HasValidActualGeometry;
		private bool _HasValidNominalGeometry;

		private bool _ShowFlush = true;
		private bool _ShowGap = true;
		private bool _ShowCurvePoints;

		#region Constructors

		/// <summary>
		/// The scale and info table are switched off and the origin is set to the standard
		/// location. EndDeserialization sets the origin again, so loaded settings cannot change it.
		/// </summary>
		public FlushAndGapPlotElement([NotNull] IInspectionPlanService inspectionPlanService,
		                              [NotNull] IRawDataAssetProvider<FormplotItem> formplotProvider,
		                              [NotNull] IDataBindingService dataBindingService)
			: base(inspectionPlanService, formplotProvider, dataBindingService)
		{
			// use no scale
			FormplotScale.ScaleVisible = false;
			InfoTable.Visible = false;

			LocationOfOrigin = LocationOfOrigin.Standard;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Base peaks are never shown and the property is hidden from the grid.
		/// DrawFlushGapSpecialPoints draws the special points with their own peaks instead.
		/// </summary>
		[Browsable(false)]
		public override bool PeaksVisible
		{
			get { return false; }
		}

		public override bool SupportsSegmentSelection
		{
			get { return false; }
		}

		public override bool SupportsSegmentConnection
		{
			get { return false; }
		}

		protected override bool SupportsExtendedColoredVisualizationStyle
		{
			get { return false; }
		}


		protected override bool SupportsColoredVisualization
		{
			get { return true; }
		}

		protected override bool SupportsColoredVisualizationStyleOnPeak
		{
			get { return true; }
		}

		/// <summary>
		/// Overridden only to attach the grid attributes; get and set pass straight through to the
		/// base.
		/// </summary>
		[Browsable(true)]
		[EditorProperty]
		public override AutoValue PaperScaling
		{
			get => base.PaperScaling;
			set => base.PaperScaling = value;
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowFlush", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowFlush", typeof(FlushAndGapPlotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		public bool ShowFlush
		{
			get { return _ShowFlush; }
			set { Set(ref _ShowFlush, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowGap", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowGap", typeof(FlushAndGapPlotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		public bool ShowGap
		{
			get { return _ShowGap; }
			set { Set(ref _ShowGap, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowNominalProfile", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowNominalProfile", typeof(FlushAndGapPlotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		public bool ShowNominalProfile
		{
			get { return _ShowNominalProfile; }
			set { Set(ref _ShowNominalProfile, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowCurvePoints", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowCurvePoints", typeof(FlushAndGapPlotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		public bool ShowCurvePoints
		{
			get { return _ShowCurvePoints; }
			set { Set(ref _ShowCurvePoints, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowActualProfile", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowActualProfile", typeof(FlushAndGapPlotElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		public bool ShowActualProfile
		{
			get { return _ShowActualProfile; }
			set { Set(ref _ShowActualProfile, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.CropFlushGapPlot", typeof(FlushAndGapPlotElement))]
		[I18NDescription("CropFlushGapPlot", typeof(FlushAndGapPlotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		public bool CropFlushGapPlot
		{
			get { return _CropFlushGapPlot; }
			set
			{
				// The cached crop rectangle is cleared only when Set reports a real change, so the
				// next ProjectionRect read recomputes it under the new setting.
				if(Set(ref _CropFlushGapPlot, value))
				{
					_ProjectionRect = Rect.Empty;
				}
			}
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowGapPointTangent", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowGapPointTangent", typeof(FlushAndGapPlotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		public bool ShowGapPointTangent
		{
			get { return _ShowGapPointTangent; }
			set { Set(ref _ShowGapPointTangent, value); }
		}

		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.ShowFlushAndGapLabels", typeof(FlushAndGapPlotElement))]
		[I18NDescription("ShowFlushAndGapLabels", typeof(FlushAndGapPlotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		public bool ShowFlushAndGapLabels
		{
			get { return _ShowFlushAndGapLabels; }
			set { Set(ref _ShowFlushAndGapLabels, value); }
		}

		[Style(false)]
		[EditorProperty(RefreshEditorOnChange = true)]
		[I18NName("Prop.FlushAndGapLabelFontStyle", typeof(FlushAndGapPlotElement))]
		[I18NDescription("FlushAndGapLabelFontStyle", typeof(FlushAndGapPlotElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		public FontStyle FlushAndGapLabelFontStyle
		{
			get { return _FlushAndGapLabelFontStyle; }
			set { Set(ref _FlushAndGapLabelFontStyle, value); }
		}

		#endregion

		/// <summary>
		/// With cropping on, the rectangle is the X/Y bounding box of all special points, widened
		/// by a fifth of its size on each side. It is cached until a property change or a crop
		/// toggle clears it. With cropping off, the base rectangle is returned and stored on each
		/// read, so it is never reused from the cache.
		/// </summary>
		protected override Rect ProjectionRect
		{
			get
			{
				if(CropFlushGapPlot == false)
				{
					_ProjectionRect = base.ProjectionRect;
					return _ProjectionRect;
				}

				// A cached value is reused as long as nothing has reset it to Rect.Empty.
				if(_ProjectionRect != Rect.Empty)
					return _ProjectionRect;

				// The default is stored before the data check, so with no data the default itself
				// is cached and returned.
				_ProjectionRect = DefaultProjectionRect;

				if(Data == null)
					return _ProjectionRect;

				// Fills the dictionary on first use. GetCroppedProjectionRectDimensions rebuilds
				// it again anyway before reading it.
				if(_SegmentFlushGapPointDict.IsEmpty())
					InitializeFlushGapSpecialInfo();

				var projectionRectDimensions = GetCroppedProjectionRectDimensions();

				// An empty or invalid extent falls back to the default rectangle. Otherwise the X
				// and Y extremes span the rectangle and Z plays no part.
				if(projectionRectDimensions.IsEmpty || !projectionRectDimensions.IsValidX || !projectionRectDimensions.IsValidY)
					_ProjectionRect = DefaultProjectionRect;
				else
					_ProjectionRect = new Rect(projectionRectDimensions.MinimumX, projectionRectDimensions.MinimumY,
					                           projectionRectDimensions.MaximumX - projectionRectDimensions.MinimumX, projectionRectDimensions.MaximumY - projectionRectDimensions.MinimumY);

				// Inflate adds to each side, so a 10 by 5 box grows by 2 and 1 per side to 14 by
				// 7. A rectangle that comes out NaN, infinite, or of zero width or height is
				// replaced by the default. This happens, for example, when all special points
				// share one X or one Y.
				_ProjectionRect.Inflate(_ProjectionRect.Width / 5, _ProjectionRect.Height / 5);
				if(double.IsNaN(_ProjectionRect.Width)
				   || double.IsNaN(_ProjectionRect.Height)
				   || double.IsInfinity(_ProjectionRect.Width)
				   || double.IsInfinity(_ProjectionRect.Height)
				   || _ProjectionRect.Width.IsEqualTo(0, 1e-12)
				   || _ProjectionRect.Height.IsEqualTo(0, 1e-12))
					_ProjectionRect = DefaultProjectionRect;

				return _ProjectionRect;
			}
		}

		/// <summary>
		/// Every property change drops the cached crop rectangle before the base notification. The
		/// next read therefore reflects changed toggles or data.
		/// </summary>
		protected override void OnChanged([CallerMemberName] string propertyName = null)
		{
			_ProjectionRect = Rect.Empty;

			base.OnChanged(propertyName);
		}

		/// <summary>
		/// Takes the two extreme points from the formplot properties named by DistanceOfMinPt and
		/// DistanceOfMaxPt instead of computing them. Any missing, malformed or unmatched value
		/// falls back to the base calculation. For example, "Upper;12" selects point 12 of the
		/// segment named Upper.
		/// </summary>
		protected override DirPoint<FlushGapPoint, FlushGapGeometry>[] CalculateExtremePoints()
		{
			DirPoint<FlushGapPoint, FlushGapGeometry>[] result = null;

			if(Data?.CurrentData == null)
				return base.CalculateExtremePoints();

			var distanceOfMinPt = Data.CurrentData.Formplot.Data.Properties[DistanceOfMinPt]?.GetStringValue();
			var distanceOfMaxPt = Data.CurrentData.Formplot.Data.Properties[DistanceOfMaxPt]?.GetStringValue();

			if(string.IsNullOrEmpty(distanceOfMinPt)
			   || string.IsNullOrEmpty(distanceOfMaxPt))
				return base.CalculateExtremePoints();

			// Exactly one separator is required. "Upper;12" splits into two parts, while "Upper"
			// or "Upper;12;3" fall back to the base.
			var pointOfMinDistance = distanceOfMinPt.Split(';');
			var pointOfMaxDistance = distanceOfMaxPt.Split(';');

			if(pointOfMinDistance.Length != 2
			   || pointOfMaxDistance.Length != 2)
				return base.CalculateExtremePoints();

			var success = true;
			var firstSegmentName = pointOfMinDistance[0];
			// Indices are parsed with the invariant culture, so the stored text reads the same
			// under any UI culture. A non-numeric index fails the parse and falls back.
			if(!int.TryParse(pointOfMinDistance[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var firstPointNumber))
				success = false;

			var secondSegmentName = pointOfMaxDistance[0];
			if(!int.TryParse(pointOfMaxDistance[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var secondPointNumber))
				success = false;

			if(!success)
				return base.CalculateExtremePoints();

			FlushGapPoint pointOfMinDistancePt = null;
			FlushGapPoint pointOfMaxDistancePt = null;

			// One pass over the segments looks for both points, and the loop stops as soon as both
			// are found. An index below zero or at or above the point count is ignored rather than
			// throwing. A later segment with the same name can overwrite an earlier match until
			// both are found.
			foreach(var segment in Data.CurrentData.Formplot.Data.Segments)
			{
				if(segment.Name == firstSegmentName
				   && firstPointNumber >= 0
				   && firstPointNumber < segment.Points.Count)
				{
					pointOfMinDistancePt = segment.Points[firstPointNumber];
				}

				if(segment.Name == secondSegmentName
				   && secondPointNumber >= 0
				   && secondPointNumber < segment.Points.Count)
				{
					pointOfMaxDistancePt = segment.Points[secondPointNumber];
				}

				if(pointOfMinDistancePt != null && pointOfMaxDistancePt != null)
					break;
			}

			if(pointOfMinDistancePt == null
			   || pointOfMaxDistancePt == null)
				return base.CalculateExtremePoints();

			DirPoint<FlushGapPoint, FlushGapGeometry>? minPt = null;
			DirPoint<FlushGapPoint, FlushGapGeometry>? maxPt = null;

			// Matching is by reference. A cached plot point counts only if it wraps the very
			// FlushGapPoint instance found above, so the result depends on CachedPlotPoints being
			// built from the same data objects.
			foreach(var dirPoint in CachedPlotPoints)
			{
				if(ReferenceEquals(dirPoint.Value, pointOfMinDistancePt))
				{
					minPt = dirPoint;
				}

				if(ReferenceEquals(dirPoint.Value, pointOfMaxDistancePt))
				{
					maxPt = dirPoint;
				}

				if(minPt.HasValue && maxPt.HasValue)
					break;
			}

			if(minPt.HasValue && maxPt.HasValue)
			{
				result = new[]
				         {
					         minPt.Value, maxPt.Value
				         };
			}

			// If either point is missing from the cached plot points, the base calculation
			// supplies the result.
			return result ?? base.CalculateExtremePoints();
		}

		/// <summary>
		/// Registers the profile, marker, connection and tangent pens after the base pens, and
		/// builds their legend texts from resources. The auxiliary line pen is restyled as a thin,
		/// light gray solid line.
		/// </summary>
		protected override void InitializePenMagazine()
		{
			base.InitializePenMagazine();

			PenMagazine.UpdatePen(AuxiliaryLinesPen, new PenStyle(Brushes.LightGray, 0.1, System.Drawing.Drawing2D.DashStyle.Solid));
			PenMagazine.CreatePen(NominalProfilePen, new PenStyle(Brushes.DarkGray, 0.3), typeof(FlushAndGapPlotElement), _ProfileCategory);
			PenMagazine.SetLegendText(NominalProfilePen, GetLegendText(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.NominalProfilePen"),
			                                                           FlushGapGeometryType.Nominal));

			PenMagazine.CreatePen(ActualProfilePen, new PenStyle(Brushes.Black, 0.3, System.Drawing.Drawing2D.DashStyle.Dot),
			                      typeof(FlushAndGapPlotElement), _ProfileCategory);
			PenMagazine.SetLegendText(ActualProfilePen, GetLegendText(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ActualProfilePen"),
			                                                          FlushGapGeometryType.Actual));

			// Each marker pen must be created before its peak, because the peak takes its style
			// from PenMagazine.GetPenStyle of that pen.
			PenMagazine.CreatePen(FlushPointPeakPen, DefaultFlushPointPeakPen, typeof(FlushAndGapPlotElement), _ProfileCategory, false);
			PenMagazine.CreatePeak(FlushPointPeak, DefaultFlushPointPeak, PenMagazine.GetPenStyle(FlushPointPeakPen), typeof(FlushAndGapPlotElement),
			                       WellKnownCategories.Appearance, false, true);
			PenMagazine.SetLegendText(FlushPointPeak, ResourceHelper.Get<FlushAndGapPlotElement>("Prop.FlushPointPeak"));

			PenMagazine.CreatePen(GapPointPeakPen, DefaultGapPointPeakPen, typeof(FlushAndGapPlotElement), _ProfileCategory, false);
			PenMagazine.CreatePeak(GapPointPeak, DefaultGapPointPeak, PenMagazine.GetPenStyle(GapPointPeakPen), typeof(FlushAndGapPlotElement),
			                       WellKnownCategories.Appearance, false, true);
			PenMagazine.SetLegendText(GapPointPeak, ResourceHelper.Get<FlushAndGapPlotElement>("Prop.GapPointPeak"));

			PenMagazine.CreatePen(RadiusInletPointPeakPen, DefaultRadiusInletPointPeakPen, typeof(FlushAndGapPlotElement), _ProfileCategory, false);
			PenMagazine.CreatePeak(RadiusInletPointPeak, DefaultRadiusInletPointPeak, PenMagazine.GetPenStyle(RadiusInletPointPeakPen), typeof(FlushAndGapPlotElement),
			                       WellKnownCategories.Appearance, false, true);
			PenMagazine.SetLegendText(RadiusInletPointPeak, ResourceHelper.Get<FlushAndGapPlotElement>("Prop.RadiusInletPointPeak"));

			PenMagazine.CreatePen(RadiusOutletPointPeakPen, DefaultRadiusOutletPointPeakPen, typeof(FlushAndGapPlotElement), _ProfileCategory, false);
			PenMagazine.CreatePeak(RadiusOutletPointPeak, DefaultRadiusOutletPointPeak, PenMagazine.GetPenStyle(RadiusOutletPointPeakPen), typeof(FlushAndGapPlotElement),
			                       WellKnownCategories.Appearance, false, true);
			PenMagazine.SetLegendText(RadiusOutletPointPeak, ResourceHelper.Get<FlushAndGapPlotElement>("Prop.RadiusOutletPointPeak"));

			PenMagazine.CreatePen(FlushPointConnectionPen, new PenStyle(Brushes.Green, 0.3), typeof(FlushAndGapPlotElement), _ProfileCategory);
			// A connection pen's legend text is its own resource text, a space, and the resource
			// stored under the matching peak key. For flush this is the
			// Prop.FlushPointConnectionPen text followed by the FlushPointPeak text.
			var textBuilder = new StringBuilder(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.FlushPointConnectionPen"));
			textBuilder.Append(" ").Append(ResourceHelper.Get<FlushAndGapPlotElement>(FlushPointPeak));
			PenMagazine.SetLegendText(FlushPointConnectionPen, textBuilder.ToString());

			PenMagazine.CreatePen(GapPointConnectionPen, new PenStyle(Brushes.DarkBlue, 0.3), typeof(FlushAndGapPlotElement), _ProfileCategory);
			textBuilder = new StringBuilder(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.GapPointConnectionPen"));
			textBuilder.Append(" ").Append(ResourceHelper.Get<FlushAndGapPlotElement>(GapPointPeak));
			PenMagazine.SetLegendText(GapPointConnectionPen, textBuilder.ToString());

			PenMagazine.CreatePen(GapPointTangentPen, new PenStyle(Brushes.Black, 0.1, System.Drawing.Drawing2D.DashStyle.DashDotDot),
			                      typeof(FlushAndGapPlotElement), _ProfileCategory);
			PenMagazine.SetLegendText(GapPointTangentPen, ResourceHelper.Get<FlushAndGapPlotElement>("Prop.GapPointTangentPen"));
		}

		public override FormplotDetailModel CreateDetailModel() => new CurveplotElementDetailModel<FlushGapPlot, FlushGapPoint, FlushGapGeometry>(this);

		/// <summary>
		/// Hides the base nominal value and tolerance pens, both on the plot and in the legend.
		/// </summary>
		protected override void AdjustPlot()
		{
			// no nominal value or tolerance
			PenMagazine.SetVisibility(NominalValuePen, false);
			PenMagazine.SetVisibility(TolerancesPen, false);
			PenMagazine.SetLegendVisibility(NominalValuePen, false);
			PenMagazine.SetLegendVisibility(TolerancesPen, false);
		}

		/// <summary>
		/// Draws in layers: profiles first, then markers, then the flush and gap connection lines
		/// with labels, then optional gap tangents, so later items paint on top. The clip keeps
		/// everything inside the plot area in millimetres and is balanced by the Pop at the end.
		/// GeneratePagePositions runs last, on the dictionary rebuilt just before.
		/// </summary>
		protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
		{
			// With no cached plot points this returns before the clip is pushed, so no Pop is
			// needed.
			if(CachedPlotPoints == null || CachedPlotPoints.IsEmpty())
				return;

			// limit drawing to actual plot size
			dc.PushClip(new RectangleGeometry(new Rect(0, 0, Transform.Size.AsMm.Width, Transform.Size.AsMm.Height)));

			// ReSharper disable once RedundantJumpStatement
			if(!InitializeFlushGapSpecialInfo())
				return;

			DrawFlushGapProfiles(g3, dc);
			DrawFlushGapSpecialPoints(g3, dc);
			DrawConnectionLineAndLabel(g3, dc, FlushGapPointType.Flush);
			DrawConnectionLineAndLabel(g3, dc, FlushGapPointType.Gap);

			if(ShowGap && ShowGapPointTangent)
				DrawGapTangents(g3, dc);

			GeneratePagePositions(g3);
			// restore dc
			dc.Pop();
		}

		/// <summary>
		/// Maps a profile segment to the nominal or actual profile pen by the profile part of its
		/// type. Any other segment type yields null, and DrawFlushGapProfiles skips that group.
		/// </summary>
		Pen GetPenForSegment(Segment segment)
		{
			switch(segment.SegmentType)
			{
				case SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data:
					return PenMagazine.GetPen(NominalProfilePen);
				case SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data:
					return PenMagazine.GetPen(ActualProfilePen);
			}

			return null;
		}

		/// <summary>
		/// Picks the marker pen for a point kind. The four profile segment types share the same
		/// pens, so nominal and actual markers of one kind look alike. Other segment types or point
		/// kinds give null, which DrawFlushGapSpecialPoints skips.
		/// </summary>
		Pen GetPenForFlushGapSpecialPoints(SegmentTypes segmentType, FlushGapPointType pointType)
		{
			switch(segmentType)
			{
				case SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data:
				case SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data:
				{
					switch(pointType)
					{
						case FlushGapPointType.Inlet:
							return PenMagazine.GetPen(RadiusInletPointPeakPen);
						case FlushGapPointType.Outlet:
							return PenMagazine.GetPen(RadiusOutletPointPeakPen);
						case FlushGapPointType.Flush:
							return PenMagazine.GetPen(FlushPointPeakPen);
						case FlushGapPointType.Gap:
							return PenMagazine.GetPen(GapPointPeakPen);
					}

					break;
				}
			}

			return null;
		}

		/// <summary>
		/// Peak counterpart of GetPenForFlushGapSpecialPoints, with the same mapping and the same
		/// null result for other inputs.
		/// </summary>
		Peak GetPeakForFlushGapSpecialPoints(SegmentTypes segmentType, FlushGapPointType pointType)
		{
			switch(segmentType)
			{
				case SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data:
				case SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data:
				case SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data:
				{
					switch(pointType)
					{
						case FlushGapPointType.Inlet:
							return PenMagazine.GetPeak(RadiusInletPointPeak);
						case FlushGapPointType.Outlet:
							return PenMagazine.GetPeak(RadiusOutletPointPeak);
						case FlushGapPointType.Flush:
							return PenMagazine.GetPeak(FlushPointPeak);
						case FlushGapPointType.Gap:
							return PenMagazine.GetPeak(GapPointPeak);
					}

					break;
				}
			}

			return null;
		}

		/// <summary>
		/// Flush and gap use their own connection pens; any other kind falls back to the nominal
		/// profile pen. DrawConnectionLineAndLabel only asks for flush and gap.
		/// </summary>
		Pen GetConnectionLinePen(FlushGapPointType pointType)
		{
			string penName;
			switch(pointType)
			{
				case FlushGapPointType.Flush:
					penName = FlushPointConnectionPen;
					break;
				case FlushGapPointType.Gap:
					penName = GapPointConnectionPen;
					break;
				default:
					penName = NominalProfilePen;
					break;
			}

			return PenMagazine.GetPen(penName);
		}

		/// <summary>
		/// Appends the localised nominal or actual suffix after a space. Any other profile value
		/// returns the entry unchanged.
		/// </summary>
		private string GetLegendText(string legendEntry, FlushGapGeometryType profile)
		{
			switch(profile)
			{
				case FlushGapGeometryType.Nominal:
				{
					var legendText = new StringBuilder(legendEntry);
					legendText.Append(" ").Append(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.NominalData"));
					return legendText.ToString();
				}
				case FlushGapGeometryType.Actual:
				{
					var legendText = new StringBuilder(legendEntry);
					legendText.Append(" ").Append(ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ActualData"));
					return legendText.ToString();
				}
			}

			return legendEntry;
		}

		/// <summary>
		/// Reads the nominal and actual geometry of the current formplot. A new FlushGapGeometry
		/// stands in when the data or geometry is missing, so the validity check always receives an
		/// object. The dictionary is cleared before refilling because Dictionary.Add throws on a
		/// key that is already present. Every path returns true.
		/// </summary>
		private bool InitializeFlushGapSpecialInfo()
		{
			var flushGapNominalGeometry = Data?.CurrentData?.Formplot.Data?.Nominal ?? new FlushGapGeometry();
			var flushGapActualGeometry = Data?.CurrentData?.Formplot.Data?.Actual ?? new FlushGapGeometry();

			_HasValidNominalGeometry = HasValidGeometryData(flushGapNominalGeometry);
			_HasValidActualGeometry = HasValidGeometryData(flushGapActualGeometry);

			_SegmentFlushGapPointDict.Clear();

			if(_HasValidNominalGeometry)
				InitializeWithNominalGeometryData(flushGapNominalGeometry);

			if(_HasValidActualGeometry)
				InitializeWithActualGeometryData(flushGapActualGeometry);

			return true;
		}

		/// <summary>
		/// Stores the actual flush and gap values and adds the two ProfileActual keys:
		/// measure-profile points under GapActual and reference-profile points under GapNominal. It
		/// must only run on a cleared dictionary, since Add rejects existing keys.
		/// </summary>
		private void InitializeWithActualGeometryData(FlushGapGeometry flushGapActualGeometry)
		{
			_ActualFlushValue = flushGapActualGeometry.FlushValue;
			_ActualGapValue = flushGapActualGeometry.GapValue;

			_SegmentFlushGapPointDict.Add(SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data,
			                              new Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>
			                              {
				                              {FlushGapPointType.Inlet, CreatePlotPoint(flushGapActualGeometry.MeasureProfile?.Inlet)},
				                              {FlushGapPointType.Outlet, CreatePlotPoint(flushGapActualGeometry.MeasureProfile?.Outlet)},
				                              {FlushGapPointType.Flush, CreatePlotPoint(flushGapActualGeometry.MeasureProfile?.Flush)},
				                              {FlushGapPointType.Gap, CreatePlotPoint(flushGapActualGeometry.MeasureProfile?.Gap)}
			                              });

			_SegmentFlushGapPointDict.Add(SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data,
			                              new Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>
			                              {
				                              {FlushGapPointType.Inlet, CreatePlotPoint(flushGapActualGeometry.ReferenceProfile?.Inlet)},
				                              {FlushGapPointType.Outlet, CreatePlotPoint(flushGapActualGeometry.ReferenceProfile?.Outlet)},
				                              {FlushGapPointType.Flush, CreatePlotPoint(flushGapActualGeometry.ReferenceProfile?.Flush)},
				                              {FlushGapPointType.Gap, CreatePlotPoint(flushGapActualGeometry.ReferenceProfile?.Gap)}
			                              });
		}

		/// <summary>
		/// Nominal counterpart of InitializeWithActualGeometryData. It fills the nominal values and
		/// the two ProfileNominal keys, following the same measure and reference split.
		/// </summary>
		private void InitializeWithNominalGeometryData(FlushGapGeometry flushGapNominalGeometry)
		{
			_NominalFlushValue = flushGapNominalGeometry.FlushValue;
			_NominalGapValue = flushGapNominalGeometry.GapValue;

			_SegmentFlushGapPointDict.Add(SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data,
			                              new Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>
			                              {
				                              {FlushGapPointType.Inlet, CreatePlotPoint(flushGapNominalGeometry.MeasureProfile?.Inlet)},
				                              {FlushGapPointType.Outlet, CreatePlotPoint(flushGapNominalGeometry.MeasureProfile?.Outlet)},
				                              {FlushGapPointType.Flush, CreatePlotPoint(flushGapNominalGeometry.MeasureProfile?.Flush)},
				                              {FlushGapPointType.Gap, CreatePlotPoint(flushGapNominalGeometry.MeasureProfile?.Gap)}
			                              });

			_SegmentFlushGapPointDict.Add(SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data,
			                              new Dictionary<FlushGapPointType, DirPoint<FlushGapPoint, FlushGapGeometry>>
			                              {
				                              {FlushGapPointType.Inlet, CreatePlotPoint(flushGapNominalGeometry.ReferenceProfile?.Inlet)},
				                              {FlushGapPointType.Outlet, CreatePlotPoint(flushGapNominalGeometry.ReferenceProfile?.Outlet)},
				                              {FlushGapPointType.Flush, CreatePlotPoint(flushGapNominalGeometry.ReferenceProfile?.Flush)},
				                              {FlushGapPointType.Gap, CreatePlotPoint(flushGapNominalGeometry.ReferenceProfile?.Gap)}
			                              });
		}

		/// <summary>
		/// True only if both profiles exist and each has all four points: gap, flush, inlet and
		/// outlet. A single missing point drops that whole geometry from the plot.
		/// </summary>
		private static bool HasValidGeometryData([NotNull] FlushGapGeometry geometry)
		{
			return geometry?.MeasureProfile?.Gap != null
			       && geometry.MeasureProfile.Flush != null
			       && geometry.MeasureProfile.Inlet != null
			       && geometry.MeasureProfile.Outlet != null
			       && geometry.ReferenceProfile?.Gap != null
			       && geometry.ReferenceProfile.Flush != null
			       && geometry.ReferenceProfile.Inlet != null
			       && geometry.ReferenceProfile.Outlet != null;
		}

		/// <summary>
		/// Turns a raw special point into a plot point. The point is copied into a new
		/// FlushGapPoint, its direction is normalised, and both position and direction pass through
		/// the same transformation matrix. Tolerance usage and point type come from the base
		/// helpers. A null input gives DirPoint.Empty.
		/// </summary>
		[NotNull]
		private DirPoint<FlushGapPoint, FlushGapGeometry> CreatePlotPoint(FlushGapPoint point)
		{
			if(point == null)
				return DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;

			var oldPt = new FlushGapPoint(new Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Vector(point.Position.X, point.Position.Y, point.Position.Z),
			                              new Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Vector(point.Direction.X, point.Direction.Y, point.Direction.Z),
			                              point.Deviation);
			var vecDir = oldPt.Direction.ToVector3D();
			// A zero-length direction is left as is, because normalising it would divide by zero
			// and produce NaN components.
			if(!vecDir.Length.IsEqualTo(0, 1e-12))
				vecDir.Normalize();

			var trafoMatrix = CreatePlotPointTransformationMatrix();
			var dir = trafoMatrix.Transform(vecDir);

			// The Z part of the transformed direction is dropped, so later angle and tangent math
			// works on X and Y only.
			dir = new Vector3D(dir.X, dir.Y, 0);

			return new DirPoint<FlushGapPoint, FlushGapGeometry>(trafoMatrix.Transform(oldPt.Position.ToPoint3D()), dir, oldPt, oldPt.Deviation, GetToleranceUsage(oldPt, oldPt.Deviation),
			                                                     GetDirPointType(oldPt, oldPt.Deviation));
		}

		/// <summary>
		/// Groups the cached plot points by the segment that owns their FlushGapPoint. Groups of a
		/// hidden profile are skipped, and each remaining group is drawn as polylines in its
		/// profile pen. GroupBy keeps the order in which points first appear within each segment.
		/// </summary>
		private void DrawFlushGapProfiles([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc)
		{
			var grouping = CachedPlotPoints.GroupBy(GetSegmentFromDirPoint);

			foreach(var segmentProfiles in grouping)
			{
				var segment = segmentProfiles.Key;
				if(segment == null)
					continue;
				var segmentType = segment.SegmentType.ToString();
				// The check is on the profile part of the enum name text, so each switch hides
				// only the segment types of its own profile.
				if(segmentType.Contains("ProfileActual") && ShowActualProfile == false)
					continue;
				if(segmentType.Contains("ProfileNominal") && ShowNominalProfile == false)
					continue;

				var pen = GetPenForSegment(segment);
				if(pen == null)
					continue;

				var listPts = segmentProfiles.ToList();

				DrawPolyLine(g3, dc, listPts, pen);
			}
		}

		/// <summary>
		/// Empty points split the sequence into runs that are drawn separately, so breaks in the
		/// data are not bridged. For A, B, Empty, C, D, E it draws A–B and C–D–E; a run failing
		/// IsMultiple, such as a lone point, is dropped. Nothing is drawn with a transparent brush.
		/// With filter set, points outside the shrunk crop area are removed first, while the Empty
		/// separators are kept.
		/// </summary>
		private void DrawPolyLine([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc, [CanBeNull] ICollection<DirPoint<FlushGapPoint, FlushGapGeometry>> plotPoints, [NotNull] Pen pen, bool filter = true)
		{
			if(plotPoints == null || !plotPoints.IsMultiple())
				return;

			var pts = new List<Point>(plotPoints.Count);
			IEnumerable<DirPoint<FlushGapPoint, FlushGapGeometry>> filtered = plotPoints;

			if(filter)
				filtered = FilterToCropArea(plotPoints);

			foreach(var dirPt in filtered)
			{
				if(dirPt == DirPoint<FlushGapPoint, FlushGapGeometry>.Empty)
				{
					if(pts.IsMultiple() && pen.Brush.IsTransparentBrush() == false)
					{
						WpfTools.DrawPolygonAsConnectedLines(dc, pen, pts);
					}

					pts.Clear();
					continue;
				}

				var pt = g3.TransformToPaper(dirPt.Position);
				pts.Add(pt);
			}

			// last part
			if(pts.IsMultiple() && pen.Brush.IsTransparentBrush() == false)
			{
				WpfTools.DrawPolygonAsConnectedLines(dc, pen, pts);
			}
		}

		/// <summary>
		/// Flush markers follow ShowFlush and gap markers follow ShowGap. Every other kind, inlet
		/// and outlet, follows ShowCurvePoints.
		/// </summary>
		private bool IsPartOfEvaluation(FlushGapPointType flushGapPointType)
		{
			switch(flushGapPointType)
			{
				case FlushGapPointType.Flush:
					return ShowFlush;
				case FlushGapPointType.Gap:
					return ShowGap;
				default:
					return ShowCurvePoints;
			}
		}

		/// <summary>
		/// Draws one marker per enabled point kind for each visible segment key, using that kind's
		/// peak and pen. Pairs with no pen or peak are skipped.
		/// </summary>
		private void DrawFlushGapSpecialPoints([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc)
		{
			foreach(var segmentFlushGapPointDict in _SegmentFlushGapPointDict)
			{
				var segmentType = segmentFlushGapPointDict.Key;
				if(!IsFlushGapSpecialPoint(segmentType))
					continue;

				foreach(var flushGapPointType in segmentFlushGapPointDict.Value)
				{
					var pointType = flushGapPointType.Key;
					if(!IsPartOfEvaluation(pointType))
						continue;

					var pen = GetPenForFlushGapSpecialPoints(segmentType, pointType);
					var peak = GetPeakForFlushGapSpecialPoints(segmentType, pointType);

					if(peak == null || pen == null)
						continue;

					DrawPoints(g3, dc, new[]
					                   {
						                   flushGapPointType.Value
					                   }, peak, pen);
				}
			}
		}

		/// <summary>
		/// A key is drawn only if its profile is shown. Nominal keys are also dropped whenever
		/// IsNominalPartOfActualEvaluation says the actual evaluation covers them. With both
		/// profiles shown and valid actual geometry, nominal markers are hidden; switching the
		/// actual profile off brings them back.
		/// </summary>
		private bool IsFlushGapSpecialPoint(SegmentTypes segment)
		{
			if(segment == SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data
			   || segment == SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data)
			{
				if(!ShowActualProfile)
					return false;
			}

			if(segment == SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data
			   || segment == SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data)
			{
				if(!ShowNominalProfile)
					return false;
			}

			return !IsNominalPartOfActualEvaluation(segment);
		}

		#region GapTangents, Labels, FlushGap Connection Lines

		/// <summary>
		/// Projects each point to paper and draws the peak symbol there. Null or empty input draws
		/// nothing.
		/// </summary>
		private void DrawPoints([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc, [CanBeNull] ICollection<DirPoint<FlushGapPoint, FlushGapGeometry>> plotPoints, [NotNull] Peak peak, [NotNull] Pen pen)
		{
			if(plotPoints == null || plotPoints.IsEmpty())
				return;

			foreach(var plotPoint in plotPoints)
			{
				var pointPosition = g3.TransformToPaper(plotPoint.Position);
				peak.DrawPeak(pen, dc, pointPosition);
			}
		}

		/// <summary>
		/// Returns the stored flush or gap value for the geometry. Inlet and outlet have no value
		/// and give null, which suppresses the label.
		/// </summary>
		private double? GetFlushGapValue(FlushGapGeometryType geometryType,
		                                 FlushGapPointType valueType)
		{
			if(geometryType == FlushGapGeometryType.Actual)
			{
				switch(valueType)
				{
					case FlushGapPointType.Flush:
						return _ActualFlushValue;
					case FlushGapPointType.Gap:
						return _ActualGapValue;
				}
			}
			else
			{
				switch(valueType)
				{
					case FlushGapPointType.Flush:
						return _NominalFlushValue;
					case FlushGapPointType.Gap:
						return _NominalGapValue;
				}
			}

			return null;
		}

		/// <summary>
		/// For flush or gap, draws a three-point line from one profile point through the computed
		/// corner to the other point, then the label. This runs for each geometry not covered by
		/// the actual evaluation, with Nominal before Actual in Enum.GetValues order. The
		/// connection type test always passes, because GetConnectionType returns Orthogonal. The
		/// line is drawn unfiltered, so cropping never cuts it.
		/// </summary>
		private void DrawConnectionLineAndLabel([NotNull] ThreeDGraphics g3,
		                                        [NotNull] DrawingContext dc,
		                                        FlushGapPointType pointType)
		{
			if(!IsPartOfEvaluation(pointType))
				return;

			var geometryTypes = Enum.GetValues(typeof(FlushGapGeometryType));
			foreach(FlushGapGeometryType geometryType in geometryTypes)
			{
				if(IsNominalPartOfActualEvaluation(geometryType)
				   || GetConnectionType() != FlushPointConnectionType.Orthogonal)
					continue;

				// Out arguments bind by position. The local referencePoint receives the point from
				// the GapActual key, and the local measurePoint the one from the GapNominal key.
				// When the geometry is invalid or its profile hidden, both stay Empty and the
				// intersection check skips drawing.
				GetReferenceAndMeasurePoint(geometryType, pointType, out var referencePoint, out var measurePoint);

				// prepare DirPt for plotting
				var intersectionPoint = CalculateIntersectionPoint(measurePoint, referencePoint, pointType);
				// Empty comes back when either point is Empty or the two directions are
				// perpendicular.
				if(intersectionPoint.Equals(DirPoint<FlushGapPoint, FlushGapGeometry>.Empty))
					continue;

				var dirPts = new List<DirPoint<FlushGapPoint, FlushGapGeometry>>
				             {
					             measurePoint,
					             intersectionPoint,
					             referencePoint
				             };

				var pen = GetConnectionLinePen(pointType);
				DrawPolyLine(g3, dc, dirPts, pen, false);

				DrawLabels(g3, dc, pointType, geometryType, measurePoint, referencePoint, intersectionPoint);
			}
		}

		/// <summary>
		/// Draws the value as text on a rounded box filled with the connection pen's brush, halfway
		/// along one leg of the connection line. The caller passes its measurePoint as
		/// referencePoint and its referencePoint as measurePoint. For flush the box sits between
		/// the first passed point and the corner; for gap, between the second and the corner. Paper
		/// points (0,0) and corner (4,2) put it at (2,1).
		/// </summary>
		private void DrawLabels([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc, FlushGapPointType pointType, FlushGapGeometryType geometryType, DirPoint<FlushGapPoint, FlushGapGeometry> referencePoint, DirPoint<FlushGapPoint, FlushGapGeometry> measurePoint,
		                        DirPoint<FlushGapPoint, FlushGapGeometry> intersectionPoint)
		{
			var flushGapValue = GetFlushGapValue(geometryType, pointType);
			if(!ShowFlushAndGapLabels || flushGapValue == null)
				return;

			var formatter = new FloatLabelDataFormatter
			                {
				                UseSettings = true
			                };

			var textLabel = formatter.FormatValue(flushGapValue.Value,
			                                      CultureInfo.CurrentCulture,
			                                      null as DisplayTextFormatEnvironment);

			// One unit of padding is added to the text size and the box is centred on the label
			// position. The text starts half its height above that position, with top-centre
			// alignment.
			var formattedLabelText = FlushAndGapLabelFontStyle.CreateFormattedText(textLabel, Size.Empty, false, false, System.Drawing.ContentAlignment.TopCenter);

			var referencePointPaper = g3.TransformToPaper(referencePoint.Position);
			var measurePointPaper = g3.TransformToPaper(measurePoint.Position);
			var intersectionPointPaper = g3.TransformToPaper(intersectionPoint.Position);
			var labelPosition = pointType == FlushGapPointType.Flush ? referencePointPaper + 0.5 * (intersectionPointPaper - referencePointPaper) : measurePointPaper + 0.5 * (intersectionPointPaper - measurePointPaper);
			var width = formattedLabelText.Width + 1;
			var height = formattedLabelText.Height + 1;
			var pen = GetConnectionLinePen(pointType);
			dc.DrawRoundedRectangle(pen.Brush, (Pen)null, new Rect(labelPosition.X - 0.5 * width, labelPosition.Y - 0.5 * height, width, height), 0.5, 0.5);
			dc.DrawText(formattedLabelText, new Point(labelPosition.X, labelPosition.Y - 0.5 * formattedLabelText.Height));
		}

		/// <summary>
		/// Returns the corner of the connection line as a DirPoint with no direction, zero
		/// deviation and zero tolerance usage, carrying the second argument's value and type. The
		/// arguments reach CalculateIntersection in swapped order. The 90 degree test matters
		/// because CalculateIntersection turns its second direction by 90 degrees. Perpendicular
		/// inputs would then give parallel lines and no finite intersection.
		/// </summary>
		private DirPoint<FlushGapPoint, FlushGapGeometry> CalculateIntersectionPoint([NotNull] DirPoint<FlushGapPoint, FlushGapGeometry> referencePoint,
		                                                                             [NotNull] DirPoint<FlushGapPoint, FlushGapGeometry> measurePoint,
		                                                                             FlushGapPointType pointType)
		{
			if(referencePoint.Equals(DirPoint<FlushGapPoint, FlushGapGeometry>.Empty)
			   || measurePoint.Equals(DirPoint<FlushGapPoint, FlushGapGeometry>.Empty))
				return DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;

			// Stays at the origin only for point kinds other than flush and gap, which the callers
			// here never pass.
			var intersection = default(Point3D);

			switch(pointType)
			{
				case FlushGapPointType.Flush:
					if(Math.Abs(Vector3D.AngleBetween(referencePoint.Direction, measurePoint.Direction)).IsEqualTo(90, 1e-12))
						return DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;
					intersection = CalculateIntersection(measurePoint, referencePoint);
					break;

				case FlushGapPointType.Gap:
					if(Math.Abs(Vector3D.AngleBetween(referencePoint.Direction, measurePoint.Direction)).IsEqualTo(90, 1e-12))
						return DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;
					intersection = CalculateIntersection(measurePoint, referencePoint);
					break;
			}

			return new DirPoint<FlushGapPoint, FlushGapGeometry>(intersection, new Vector3D(), measurePoint.Value, 0, 0, measurePoint.Type);
		}

		/// <summary>
		/// Actual gap tangents are drawn when the actual profile is shown. Nominal ones are drawn
		/// only when the nominal profile is shown and it is not the case that both profiles are
		/// shown with valid actual geometry. So at most one set of tangents appears.
		/// </summary>
		private void DrawGapTangents([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc)
		{
			if(ShowActualProfile)
			{
				var actualProfileGapPoints = GetActualProfilePoints(FlushGapPointType.Gap);
				DrawGapTangents(g3, dc, actualProfileGapPoints, GapPointTangentPen);
			}

			if(ShowNominalProfile && ShowActualProfile && _HasValidActualGeometry)
				return;

			if(!ShowNominalProfile)
				return;

			var nominalProfileGapPoints = GetNominalProfilePoints(FlushGapPointType.Gap);
			DrawGapTangents(g3, dc, nominalProfileGapPoints, GapPointTangentPen);
		}

		/// <summary>
		/// Needs exactly the two gap points of one profile, one per key; with fewer, nothing is
		/// drawn. Each direction is first scaled to half the largest inlet–outlet distance. From
		/// each gap point, two strokes leave in opposite directions along the perpendicular of that
		/// direction. Their endpoints come from FormplotHelper.PerformErrorScaling with the current
		/// error scaling factor.
		/// </summary>
		private void DrawGapTangents([NotNull] ThreeDGraphics g3, [NotNull] DrawingContext dc, [NotNull] List<DirPoint<FlushGapPoint, FlushGapGeometry>> profileGapPoints, [NotNull] string penName)
		{
			if(profileGapPoints.Count != 2)
				return;

			var maximumDistance = GetMaximumDistanceBetweenProfilePoints();

			foreach(var gapPoint in profileGapPoints)
			{
				// scale vector for plotting
				var direction = gapPoint.Direction;
				// For example, inlet (0,0,0) and outlet (6,8,0) give a distance of 10, so a unit
				// direction is stretched to length 5 and its Z is cleared.
				direction = maximumDistance / 2 * new Vector3D(direction.X, direction.Y, 0);

				var orthoVector = GetOrthogonalVector(direction);
				var tangent1 = new DirPoint<FlushGapPoint, FlushGapGeometry>(gapPoint.Position, orthoVector, gapPoint.Value, gapPoint.Deviation, gapPoint.ToleranceUsage, gapPoint.Type);
				var pt1 = g3.TransformToPaper(gapPoint.Position);
				var pt2 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(tangent1, ErrorScaling.Factor));
				dc.DrawLine(PenMagazine.GetPen(penName), pt1, pt2);

				var tangent2 = new DirPoint<FlushGapPoint, FlushGapGeometry>(gapPoint.Position, -orthoVector, gapPoint.Value, gapPoint.Deviation, gapPoint.ToleranceUsage, gapPoint.Type);
				var pt3 = g3.TransformToPaper(FormplotHelper.PerformErrorScaling(tangent2, ErrorScaling.Factor));
				dc.DrawLine(PenMagazine.GetPen(penName), pt1, pt3);
			}
		}

		/// <summary>
		/// Picks the flush or gap point of one geometry from the two keys of that profile. A
		/// geometry with invalid data or a hidden profile leaves both outputs Empty. The validity
		/// flag also guarantees the key exists, so First cannot fail here.
		/// </summary>
		private void GetReferenceAndMeasurePoint(FlushGapGeometryType geometryType,
		                                         FlushGapPointType pointType,
		                                         out DirPoint<FlushGapPoint, FlushGapGeometry> measurePoint,
		                                         out DirPoint<FlushGapPoint, FlushGapGeometry> referencePoint)
		{
			referencePoint = DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;
			measurePoint = DirPoint<FlushGapPoint, FlushGapGeometry>.Empty;

			if(_HasValidActualGeometry && ShowActualProfile && geometryType == FlushGapGeometryType.Actual)
			{
				referencePoint = _SegmentFlushGapPointDict
				                 .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data))
				                 .Select(keyValuePair => keyValuePair.Value[pointType])
				                 .First();

				measurePoint = _SegmentFlushGapPointDict
				               .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data))
				               .Select(keyValuePair => keyValuePair.Value[pointType])
				               .First();
			}

			if(_HasValidNominalGeometry && ShowNominalProfile && geometryType == FlushGapGeometryType.Nominal)
			{
				referencePoint = _SegmentFlushGapPointDict
				                 .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data))
				                 .Select(keyValuePair => keyValuePair.Value[pointType])
				                 .First();

				measurePoint = _SegmentFlushGapPointDict
				               .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data))
				               .Select(keyValuePair => keyValuePair.Value[pointType])
				               .First();
			}
		}

		#endregion

		#region GapTangent Helper

		/// <summary>
		/// Points of the given kind from both keys of the actual profile, in dictionary order. The
		/// list is empty when the actual geometry was invalid.
		/// </summary>
		private List<DirPoint<FlushGapPoint, FlushGapGeometry>> GetActualProfilePoints(FlushGapPointType pointType)
		{
			return _SegmentFlushGapPointDict
			       .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data) || k.Key.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data))
			       .Select(v => v.Value[pointType])
			       .ToList();
		}

		/// <summary>
		/// Nominal counterpart of GetActualProfilePoints: points of the given kind from both
		/// ProfileNominal keys, empty when the nominal geometry was invalid.
		/// </summary>
		private List<DirPoint<FlushGapPoint, FlushGapGeometry>> GetNominalProfilePoints(FlushGapPointType pointType)
		{
			return _SegmentFlushGapPointDict
			       .Where(k => k.Key.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data) || k.Key.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data))
			       .Select(v => v.Value[pointType])
			       .ToList();
		}

		/// <summary>
		/// Rotates a vector by 90 degrees within the projection plane; for XY, (1,0,0) becomes
		/// (0,-1,0). Any other plane value returns the zero vector.
		/// </summary>
		private Vector3D GetOrthogonalVector(Vector3D vec)
		{
			// ReSharper disable once SwitchStatementMissingSomeCases
			switch(CalculatedProjectionPlane)
			{
				case ProjectionPlane.XY:
				case ProjectionPlane.YX:
					return new Vector3D(vec.Y, -vec.X, 0);
				case ProjectionPlane.XZ:
				case ProjectionPlane.ZX:
					return new Vector3D(vec.Z, 0, -vec.X);
				case ProjectionPlane.YZ:
				case ProjectionPlane.ZY:
					return new Vector3D(0, vec.Z, -vec.Y);
				default:
					return default(Vector3D);
			}
		}

		/// <summary>
		/// Intersects the lines p1 + t·r1 and p2 + s·r2 by solving t·r1 − s·r2 = p2 − p1 with
		/// Cramer's rule. Example: p1 (0,0), r1 (1,0), p2 (2,3), r2 (0,1) gives t = (2·−1 −
		/// 3·0)/(1·−1 − 0·0) = 2, so the result is (2,0). Parallel directions make the denominator
		/// zero, and the result becomes infinite or NaN.
		/// </summary>
		private Point Intersection(Point p1, Vector r1, Point p2, Vector r2)
		{
			var a = r1.X;
			var b = -r2.X;
			var c = r1.Y;
			var d = -r2.Y;

			var e = p2.X - p1.X;
			var f = p2.Y - p1.Y;

			var tM = ((e * d) - (f * b)) / ((a * d) - (c * b));

			return p1 + (r1 * tM);
		}

		/// <summary>
		/// Projects both points onto the two axes of the projection plane. It intersects the line
		/// through the first point along its direction with the line through the second point
		/// across its direction, since the second direction is turned by 90 degrees. The third
		/// coordinate is copied from the first point. Unlisted planes throw NotSupportedException.
		/// </summary>
		private Point3D CalculateIntersection(DirPoint<FlushGapPoint, FlushGapGeometry> referenceProfilePoint,
		                                      DirPoint<FlushGapPoint, FlushGapGeometry> measureProfilePoint)
		{
			var plane = CalculatedProjectionPlane;

			switch(plane)
			{
				case ProjectionPlane.XY:
				case ProjectionPlane.YX:
					var referencePointXY = new Point(referenceProfilePoint.Position.X, referenceProfilePoint.Position.Y);
					var referenceDirXY = new Vector(referenceProfilePoint.Direction.X, referenceProfilePoint.Direction.Y);

					var measurePointXY = new Point(measureProfilePoint.Position.X, measureProfilePoint.Position.Y);
					var measureDirXY = new Vector(measureProfilePoint.Direction.Y, -measureProfilePoint.Direction.X);

					var pXY = Intersection(referencePointXY, referenceDirXY, measurePointXY, measureDirXY);

					return new Point3D(pXY.X, pXY.Y, referenceProfilePoint.Position.Z);

				case ProjectionPlane.XZ:
				case ProjectionPlane.ZX:

					var referencePointXZ = new Point(referenceProfilePoint.Position.X, referenceProfilePoint.Position.Z);
					var referenceDirXZ = new Vector(referenceProfilePoint.Direction.X, referenceProfilePoint.Direction.Z);

					var measurePointXZ = new Point(measureProfilePoint.Position.X, measureProfilePoint.Position.Z);
					var measureDirXZ = new Vector(measureProfilePoint.Direction.Z, -measureProfilePoint.Direction.X);

					var pXZ = Intersection(referencePointXZ, referenceDirXZ, measurePointXZ, measureDirXZ);

					return new Point3D(pXZ.X, referenceProfilePoint.Position.Y, pXZ.Y);

				case ProjectionPlane.YZ:
				case ProjectionPlane.ZY:

					var referencePointYZ = new Point(referenceProfilePoint.Position.Y, referenceProfilePoint.Position.Z);
					var referenceDirYZ = new Vector(referenceProfilePoint.Direction.Y, referenceProfilePoint.Direction.Z);

					var measurePointYZ = new Point(measureProfilePoint.Position.Y, measureProfilePoint.Position.Z);
					var measureDirYZ = new Vector(measureProfilePoint.Direction.Z, -measureProfilePoint.Direction.Y);

					var pYZ = Intersection(referencePointYZ, referenceDirYZ, measurePointYZ, measureDirYZ);

					return new Point3D(referenceProfilePoint.Position.X, pYZ.X, pYZ.Y);

				default:
					throw new NotSupportedException("CalculatedProjectionPlane");
			}
		}

		#endregion
		#region Drawing Helper

		/// <summary>
		/// constant value == FlushPointConnectionType.Orthogonal
		/// </summary>
		private static FlushPointConnectionType GetConnectionType()
		{
			return FlushPointConnectionType.Orthogonal;
		}

		/// <summary>
		/// Largest inlet-to-outlet distance over all keys of the dictionary. It is used only to
		/// size gap tangents, which are drawn only when one profile's two keys are present.
		/// </summary>
		private double GetMaximumDistanceBetweenProfilePoints()
		{
			var maximumDistance = double.MinValue;

			foreach(var segmentFlushGapPointDict in _SegmentFlushGapPointDict)
			{
				var distance = new Vector3D(segmentFlushGapPointDict.Value[FlushGapPointType.Inlet].Position.X
				                            - segmentFlushGapPointDict.Value[FlushGapPointType.Outlet].Position.X,
				                            segmentFlushGapPointDict.Value[FlushGapPointType.Inlet].Position.Y
				                            - segmentFlushGapPointDict.Value[FlushGapPointType.Outlet].Position.Y,
				                            segmentFlushGapPointDict.Value[FlushGapPointType.Inlet].Position.Z
				                            - segmentFlushGapPointDict.Value[FlushGapPointType.Outlet].Position.Z).Length;

				maximumDistance = Math.Max(maximumDistance, distance);
			}

			return maximumDistance;
		}

		/// <summary>
		/// Rebuilds the dictionary and returns the bounding box of all its points: inlet, outlet,
		/// flush and gap of every key. Minima start at double.MaxValue and maxima at
		/// double.MinValue, so the first point sets both. With an empty dictionary those seeds
		/// remain, and the caller's IsEmpty and validity checks decide what happens.
		/// </summary>
		private CurveplotElementBase<FlushGapPlot, FlushGapPoint, FlushGapGeometry>.MinimumMaximumPoints GetCroppedProjectionRectDimensions()
		{
			// ReSharper disable once RedundantJumpStatement
			if(!InitializeFlushGapSpecialInfo())
				return CurveplotElementBase<FlushGapPlot, FlushGapPoint, FlushGapGeometry>.MinimumMaximumPoints.Empty;

			var projectionRectDimensions = new CurveplotElementBase<FlushGapPlot, FlushGapPoint, FlushGapGeometry>.MinimumMaximumPoints(double.MaxValue, double.MinValue, double.MaxValue, double.MinValue, double.MaxValue, double.MinValue);

			foreach(var segmentFlushGapPointDict in _SegmentFlushGapPointDict)
			{
				foreach(var dirPoint in segmentFlushGapPointDict.Value.Select(v => v.Value))
				{
					projectionRectDimensions.MinimumX = Math.Min(projectionRectDimensions.MinimumX, dirPoint.Position.X);
					projectionRectDimensions.MaximumX = Math.Max(projectionRectDimensions.MaximumX, dirPoint.Position.X);
					projectionRectDimensions.MinimumY = Math.Min(projectionRectDimensions.MinimumY, dirPoint.Position.Y);
					projectionRectDimensions.MaximumY = Math.Max(projectionRectDimensions.MaximumY, dirPoint.Position.Y);
					projectionRectDimensions.MinimumZ = Math.Min(projectionRectDimensions.MinimumZ, dirPoint.Position.Z);
					projectionRectDimensions.MaximumZ = Math.Max(projectionRectDimensions.MaximumZ, dirPoint.Position.Z);
				}
			}

			return projectionRectDimensions;
		}

		/// <summary>
		/// Null when the plot point carries no FlushGapPoint. DrawFlushGapProfiles then skips that
		/// group.
		/// </summary>
		private static Segment GetSegmentFromDirPoint(DirPoint<FlushGapPoint, FlushGapGeometry> dirPt)
		{
			return dirPt.Value?.Segment;
		}

		/// <summary>
		/// Keeps points inside the crop rectangle shrunk by a twentieth of its size per side, so a
		/// width of 14 becomes 12.6 and profile lines stop short of the plot edge. Empty separators
		/// always pass, so DrawPolyLine still breaks the line at them. Only X and Y are tested.
		/// With cropping off, the input is returned unchanged.
		/// </summary>
		private IEnumerable<DirPoint<FlushGapPoint, FlushGapGeometry>> FilterToCropArea(IEnumerable<DirPoint<FlushGapPoint, FlushGapGeometry>> plotPoints)
		{
			if(CropFlushGapPlot == false)
				return plotPoints;

			var filterRect = ProjectionRect;
			filterRect.Inflate(-ProjectionRect.Width / 20, -ProjectionRect.Height / 20);

			return plotPoints.Where(dirPt => dirPt.Equals(DirPoint<FlushGapPoint, FlushGapGeometry>.Empty) || filterRect.Contains(dirPt.Position.X, dirPt.Position.Y))
			                 .ToList();
		}

		#endregion

		/// <summary>
		/// Hands the visible special points to the base page-position generation. It takes the keys
		/// of shown profiles, minus nominal keys covered by the actual evaluation, and within each
		/// key only the point kinds enabled by IsPartOfEvaluation.
		/// </summary>
		private void GeneratePagePositions([NotNull] ThreeDGraphics g3)
		{
			var segmentKeys = new List<DirPoint<FlushGapPoint, FlushGapGeometry>>();

			foreach(var keyValuePair in _SegmentFlushGapPointDict.Keys
			                                                     .Where(k => ((k.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapActual_Data)
			                                                                   || k.Equals(SegmentTypes.Actual_ProfileActual_Flush_GapNominal_Data))
			                                                                 && ShowActualProfile)
			                                                                 || ((k.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data)
			                                                                      || k.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data))
			                                                                     && ShowNominalProfile)))
			{
				if(IsNominalPartOfActualEvaluation(keyValuePair))
					continue;

				var filteredFlushGapPoints = _SegmentFlushGapPointDict[keyValuePair]
				                             .Keys
				                             .Where(IsPartOfEvaluation);

				segmentKeys.AddRange(filteredFlushGapPoints.Select(flushGapPointType => _SegmentFlushGapPointDict[keyValuePair][flushGapPointType]));
			}

			base.GeneratePagePositions(g3, segmentKeys.ToArray(), false);
		}

		/// <summary>
		/// True only for the two nominal keys, and only when the nominal profile is shown, the
		/// actual geometry is valid and the actual profile is shown. In that case nominal markers,
		/// connection lines and page positions are left to the actual evaluation.
		/// </summary>
		private bool IsNominalPartOfActualEvaluation(SegmentTypes segmentType)
		{
			if(segmentType.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapActual_Data)
			   || segmentType.Equals(SegmentTypes.Actual_ProfileNominal_Flush_GapNominal_Data))
			{
				if(ShowNominalProfile && _HasValidActualGeometry)
					return ShowActualProfile;
			}

			return false;
		}

		/// <summary>
		/// Same rule as the segment-type overload, applied to the geometry enum used by
		/// DrawConnectionLineAndLabel.
		/// </summary>
		private bool IsNominalPartOfActualEvaluation(FlushGapGeometryType geometryType)
		{
			return geometryType == FlushGapGeometryType.Nominal
			       && ShowNominalProfile
			       && _HasValidActualGeometry
			       && ShowActualProfile;
		}

		/// <summary>
		/// Writes the element's toggles after the base settings. Element names come from nameof, so
		/// renaming a property changes the stored name, and existing files would then no longer
		/// match. ShowGapPointTangent is stored as ShowSymbolizedProbe, and Deserialize reads that
		/// same name.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.WriteBooleanElement(nameof(ShowFlush), ShowFlush);
			node.WriteBooleanElement(nameof(ShowGap), ShowGap);

			node.WriteBooleanElement(nameof(ShowNominalProfile), ShowNominalProfile);
			node.WriteBooleanElement(nameof(ShowActualProfile), ShowActualProfile);
			node.WriteBooleanElement(nameof(CropFlushGapPlot), CropFlushGapPlot);

			node.WriteBooleanElement("ShowSymbolizedProbe", ShowGapPointTangent);
			node.WriteBooleanElement(nameof(ShowCurvePoints), ShowCurvePoints);

			node.WriteBooleanElement(nameof(ShowFlushAndGapLabels), ShowFlushAndGapLabels);
			// The font style is written inside its own child node, which Deserialize hands to
			// FontStyle.Deserialize.
			node.PushNode(nameof(FlushAndGapLabelFontStyle));
			FlushAndGapLabelFontStyle.Serialize(node);
			node.PopNode();

			node.WriteBooleanElement(nameof(ShowFlush), ShowFlush);
		}

		/// <summary>
		/// The base gets the first chance at each node. Otherwise the node name selects the
		/// property, and false reports an unknown node. Values go through the property setters, so
		/// each one triggers the usual change handling, including clearing the cached crop
		/// rectangle.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if(base.Deserialize(node))
				return true;

			switch(node.Name)
			{
				case nameof(ShowNominalProfile):
					ShowNominalProfile = node.ReadBooleanElement();
					return true;

				case nameof(ShowCurvePoints):
					ShowCurvePoints = node.ReadBooleanElement();
					return true;

				case nameof(ShowActualProfile):
					ShowActualProfile = node.ReadBooleanElement();
					return true;

				case nameof(CropFlushGapPlot):
					CropFlushGapPlot = node.ReadBooleanElement();
					return true;

				case "ShowSymbolizedProbe":
					ShowGapPointTangent = node.ReadBooleanElement();
					return true;

				case nameof(FlushAndGapLabelFontStyle):
					FlushAndGapLabelFontStyle = FontStyle.Deserialize(node);
					return true;

				case nameof(ShowFlushAndGapLabels):
					ShowFlushAndGapLabels = node.ReadBooleanElement();
					return true;

				case nameof(ShowFlush):
					ShowFlush = node.ReadBooleanElement();
					return true;

				case nameof(ShowGap):
					ShowGap = node.ReadBooleanElement();
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// After loading, the origin is forced back to the standard location. This matches the
		/// constructor and the removal of LocationOfOrigin from the grid.
		/// </summary>
		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);

			LocationOfOrigin = LocationOfOrigin.Standard;
		}

		/// <summary>
		/// Lays out the property grid. The two profile toggles come first from position 100, pen
		/// visibility follows the current toggles, and six groups follow in order. Base properties
		/// this element does not use are removed or hidden. Toggles and groups take positions 100
		/// to 107, and the pre-increment places CropFlushGapPlot at 109.
		/// </summary>
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			var position = 100;

			propertyDescriptors["ShowNominalProfile"].EditorProperties.Position = position++;
			propertyDescriptors["ShowActualProfile"].EditorProperties.Position = position++;

			// Pen visibility is taken from the current toggles each time the grid is adjusted, so
			// a switched-off feature hides its pens as well.
			PenMagazine.SetVisibility(NominalProfilePen, ShowNominalProfile);
			PenMagazine.SetVisibility(ActualProfilePen, ShowActualProfile);
			PenMagazine.SetVisibility(GapPointTangentPen, ShowGap && ShowGapPointTangent);
			PenMagazine.SetVisibility(GapPointConnectionPen, ShowGap);
			PenMagazine.SetVisibility(NominalProfilePen, ShowNominalProfile);
			PenMagazine.SetVisibility(FlushPointConnectionPen, ShowFlush);

			// Profiles
			CreateProfileGroup(propertyDescriptors, FlushGapGeometryType.Nominal, position++);
			CreateProfileGroup(propertyDescriptors, FlushGapGeometryType.Actual, position++);

			// Flush
			CreateFlushGroup(propertyDescriptors, position++);

			// Gap
			CreateGapGroup(propertyDescriptors, position++);

			// Flush & Gap - Labels
			CreateFlushAndGapLabelGroup(propertyDescriptors, position++);

			// Curve Points
			CreateCurvePointGroup(propertyDescriptors, position++);

			// dependent items
			propertyDescriptors["ShowGapPointTangent"].IsVisible = ShowGap;

			// Crop Flush Gap Plot
			propertyDescriptors["CropFlushGapPlot"].EditorProperties.Position = ++position;

			// not used stuff
			propertyDescriptors.Remove("XAxisScaling");
			propertyDescriptors.Remove("YAxisScaling");
			propertyDescriptors.Remove("ZAxisScaling");
			propertyDescriptors.Remove("LocationOfOrigin");

			// hide unused property groups
			propertyDescriptors[PeakGroup].IsVisible = false;
			propertyDescriptors[ColoredVisualizationGroup].IsVisible = false;
			propertyDescriptors[ConnectionLineColorSchemeGroup].IsVisible = false;
			propertyDescriptors[ConnectionLineGroup].IsVisible = false;
			propertyDescriptors["ErrorScaling"].IsVisible = false;
			propertyDescriptors["FormplotScale"].IsVisible = false;
			propertyDescriptors["InfoTable"].IsVisible = false;
			propertyDescriptors["Filter"].IsVisible = false;
			propertyDescriptors["SegmentSelection"].IsVisible = false;
			propertyDescriptors["ToleranceVisible"].IsVisible = false;
			propertyDescriptors["NominalLineVisible"].IsVisible = false;
			propertyDescriptors[ExtremePointsGroup].IsVisible = false;
		}

		/// <summary>
		/// Adds a composite entry headed by the profile toggle, with that profile's pen as its
		/// child. The strings are property paths: each must match the property name, and the text
		/// after "PenMagazine." must match the pen key.
		/// </summary>
		private void CreateProfileGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, FlushGapGeometryType geometry, int index)
		{
			if(geometry == FlushGapGeometryType.Nominal)
			{
				var propertyDescriptor = new PropertyDescriptor("Nominal_Profile_Group")
				                         {
					                         Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ShowNominalProfile"),
					                         Description = ResourceHelper.Get<FlushAndGapPlotElement>("ShowNominalProfile"),
					                         Category = _ProfileCategory,
					                         EditorProperties = new CompositeEditorPropertyAttribute(new[]
					                                                                                 {
						                                                                                 "ShowNominalProfile",
						                                                                                 "PenMagazine.NominalProfilePen"
					                                                                                 })
					                                            {
						                                            Position = index,
						                                            GroupProperty = "ShowNominalProfile",
						                                            CollapseChildrenByDefault = false,
						                                            SortChildren = false
					                                            }
				                         };

				propertyDescriptors.Add(propertyDescriptor);
			}
			else
			{
				var propertyDescriptor = new PropertyDescriptor("Actual_Profile_Group")
				                         {
					                         Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ShowActualProfile"),
					                         Description = ResourceHelper.Get<FlushAndGapPlotElement>("ShowActualProfile"),
					                         Category = _ProfileCategory,
					                         EditorProperties = new CompositeEditorPropertyAttribute(new[]
					                                                                                 {
						                                                                                 "ShowActualProfile",
						                                                                                 "PenMagazine.ActualProfilePen"
					                                                                                 })
					                                            {
						                                            Position = index,
						                                            GroupProperty = "ShowActualProfile",
						                                            CollapseChildrenByDefault = false,
						                                            SortChildren = false
					                                            }
				                         };

				propertyDescriptors.Add(propertyDescriptor);
			}
		}

		/// <summary>
		/// The font style is visible only while labels are on. The whole label group is visible
		/// only while flush or gap is shown, because labels belong to the connection lines.
		/// </summary>
		private void CreateFlushAndGapLabelGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int position)
		{
			propertyDescriptors["FlushAndGapLabelFontStyle"].IsVisible = ShowFlushAndGapLabels;
			var flushAndGapLabelDescriptor = new PropertyDescriptor("FlushAndGapLabel_Group")
			                                 {
				                                 Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ShowFlushAndGapLabels"),
				                                 Description = ResourceHelper.Get<FlushAndGapPlotElement>("ShowFlushAndGapLabels"),
				                                 Category = _ProfileCategory,
				                                 IsVisible = ShowFlush || ShowGap,
				                                 EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                         {
					                                                                                         "ShowFlushAndGapLabels",
					                                                                                         "FlushAndGapLabelFontStyle"
				                                                                                         })
				                                                    {
					                                                    Position = position,
					                                                    GroupProperty = "ShowFlushAndGapLabels",
					                                                    CollapseChildrenByDefault = false,
					                                                    SortChildren = false
				                                                    }
			                                 };

			propertyDescriptors.Add(flushAndGapLabelDescriptor);
		}

		/// <summary>
		/// Builds a one-line peak editor for the flush marker that combines the peak and its pen
		/// through the FlushPointPeak and FlushPoint keys. It then adds a group headed by ShowFlush
		/// that holds this editor, by its PropertyName, and the connection pen. The editor is
		/// hidden while ShowFlush is off.
		/// </summary>
		private void CreateFlushGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int position)
		{
			var flushPointPeakDescriptor = new PropertyDescriptor("FlushPointPeak_Group")
			                               {
				                               Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.FlushPointPeak"),
				                               Description = ResourceHelper.Get<FlushAndGapPlotElement>("FlushPointPeakPen"),
				                               Category = _ProfileCategory,
				                               IsVisible = ShowFlush,
				                               EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                       {
					                                                                                       "PenMagazine.FlushPointPeak",
					                                                                                       "PenMagazine.FlushPoint"
				                                                                                       })
				                                                  {
					                                                  EntryType = EditorPropertyEntryType.SingleLine,
					                                                  PresenterType = typeof(PeakPropertyViewModel)
				                                                  }
			                               };

			propertyDescriptors.Add(flushPointPeakDescriptor);

			var flushPointGroupDescriptor = new PropertyDescriptor("Flush_Group")
			                                {
				                                Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.Flush_Group"),
				                                Description = ResourceHelper.Get<FlushAndGapPlotElement>("Flush_Group"),
				                                Category = _ProfileCategory,
				                                EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                        {
					                                                                                        "ShowFlush",
					                                                                                        flushPointPeakDescriptor.PropertyName,
					                                                                                        "PenMagazine.FlushPointConnectionPen"
				                                                                                        })
				                                                   {
					                                                   Position = position,
					                                                   GroupProperty = "ShowFlush",
					                                                   CollapseChildrenByDefault = false,
					                                                   SortChildren = false
				                                                   }
			                                };

			propertyDescriptors.Add(flushPointGroupDescriptor);
		}

		/// <summary>
		/// Same pattern as CreateFlushGroup for the gap marker. The group also holds the tangent
		/// toggle and the tangent pen.
		/// </summary>
		private void CreateGapGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int position)
		{
			var gapPointPeakDescriptor = new PropertyDescriptor("GapPointPeak_Group")
			                             {
				                             Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.GapPointPeak"),
				                             Description = ResourceHelper.Get<FlushAndGapPlotElement>("GapPointPeakPen"),
				                             Category = _ProfileCategory,
				                             IsVisible = ShowGap,
				                             EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                     {
					                                                                                     "PenMagazine.GapPointPeak",
					                                                                                     "PenMagazine.GapPoint"
				                                                                                     })
				                                                {
					                                                EntryType = EditorPropertyEntryType.SingleLine,
					                                                PresenterType = typeof(PeakPropertyViewModel)
				                                                }
			                             };

			propertyDescriptors.Add(gapPointPeakDescriptor);

			var gapPointGroupDescriptor = new PropertyDescriptor("Gap_Group")
			                              {
				                              Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.Gap_Group"),
				                              Description = ResourceHelper.Get<FlushAndGapPlotElement>("Gap_Group"),
				                              Category = _ProfileCategory,
				                              EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                      {
					                                                                                      "ShowGap",
					                                                                                      gapPointPeakDescriptor.PropertyName,
					                                                                                      "PenMagazine.GapPointConnectionPen",
					                                                                                      "ShowGapPointTangent",
					                                                                                      "PenMagazine.GapPointTangentPen"
				                                                                                      })
				                                                 {
					                                                 Position = position,
					                                                 GroupProperty = "ShowGap",
					                                                 CollapseChildrenByDefault = false,
					                                                 SortChildren = false
				                                                 }
			                              };

			propertyDescriptors.Add(gapPointGroupDescriptor);
		}

		/// <summary>
		/// Inlet and outlet each get a one-line peak editor, visible only with ShowCurvePoints.
		/// Both are collected under a group headed by that toggle.
		/// </summary>
		private void CreateCurvePointGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int position)
		{
			var radiusInletPointPeakDescriptor = new PropertyDescriptor("RadiusInletPointPeak_Group")
			                                     {
				                                     Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.RadiusInletPointPeak"),
				                                     Description = ResourceHelper.Get<FlushAndGapPlotElement>("RadiusInletPointPeakPen"),
				                                     Category = _ProfileCategory,
				                                     IsVisible = ShowCurvePoints,
				                                     EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                             {
					                                                                                             "PenMagazine.RadiusInletPointPeak",
					                                                                                             "PenMagazine.RadiusInletPoint"
				                                                                                             })
				                                                        {
					                                                        EntryType = EditorPropertyEntryType.SingleLine,
					                                                        PresenterType = typeof(PeakPropertyViewModel)
				                                                        }
			                                     };

			propertyDescriptors.Add(radiusInletPointPeakDescriptor);

			var radiusOutletPointPeakDescriptor = new PropertyDescriptor("RadiusOutletPointPeak_Group")
			                                      {
				                                      Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.RadiusOutletPointPeak"),
				                                      Description = ResourceHelper.Get<FlushAndGapPlotElement>("RadiusOutletPointPeakPen"),
				                                      Category = _ProfileCategory,
				                                      IsVisible = ShowCurvePoints,
				                                      EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                              {
					                                                                                              "PenMagazine.RadiusOutletPointPeak",
					                                                                                              "PenMagazine.RadiusOutletPoint"
				                                                                                              })
				                                                         {
					                                                         EntryType = EditorPropertyEntryType.SingleLine,
					                                                         PresenterType = typeof(PeakPropertyViewModel)
				                                                         }
			                                      };

			propertyDescriptors.Add(radiusOutletPointPeakDescriptor);

			var curvePointsDescriptor = new PropertyDescriptor("Point_Group")
			                            {
				                            Name = ResourceHelper.Get<FlushAndGapPlotElement>("Prop.ShowCurvePoints"),
				                            Description = ResourceHelper.Get<FlushAndGapPlotElement>("ShowCurvePoints"),
				                            Category = _ProfileCategory,
				                            EditorProperties = new CompositeEditorPropertyAttribute(new[]
				                                                                                    {
					                                                                                    "ShowCurvePoints",
					                                                                                    radiusInletPointPeakDescriptor.PropertyName,
					                                                                                    radiusOutletPointPeakDescriptor.PropertyName
				                                                                                    })
				                                               {
					                                               Position = position,
					                                               CollapseChildrenByDefault = false,
					                                               GroupProperty = "ShowCurvePoints",
					                                               SortChildren = false
				                                               }
			                            };

			propertyDescriptors.Add(curvePointsDescriptor);
		}

		/// <summary>
		/// Gathers the special points and the flush and gap values, as last set by
		/// InitializeFlushGapSpecialInfo, for the tooltip provider named in the class attributes.
		/// </summary>
		internal static FlushAndGapPlotTooltipData CreateTooltipData(FlushAndGapPlotElement element)
		{
			return new FlushAndGapPlotTooltipData
			       {
				       SegmentFlushGapPointDict = element._SegmentFlushGapPointDict,
				       NominalFlushValue = element._NominalFlushValue,
				       NominalGapValue = element._NominalGapValue,
				       ActualFlushValue = element._ActualFlushValue,
				       ActualGapValue = element._ActualGapValue
			       };
		}

		/// <summary>
		/// Selects which geometry a routine works on. DrawConnectionLineAndLabel iterates
		/// Enum.GetValues, which yields Nominal before Actual by value.
		/// </summary>
		private enum FlushGapGeometryType
		{
			Nominal,
			Actual
		}
	}
}
