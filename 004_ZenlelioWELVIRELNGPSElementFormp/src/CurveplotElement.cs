/*
 * Defines a curve-plot element that turns on colored visualization, shows paper scaling in the
 * property editor and draws auxiliary lines with a thin light-gray pen. It takes its extreme
 * points from minimum and maximum locations stored in the formplot's properties, not from the base
 * calculation. It reads two "segment;index" strings and resolves them to points in the formplot's
 * segments. It then matches those points by reference against the cached plot points. If any step
 * fails, it falls back to the base result.
 */
using System.ComponentModel;
using System.Globalization;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots {
    [ToolboxVisible(true)]
    [Icon(typeof(CurveplotElement))]
    [RuntimeModifier(typeof(CurveplotViewModel))]
    [I18NTooltip("Tooltip", typeof(CurveplotElement))]
    [I18NDescription(nameof(Description), typeof(CurveplotElement))]
	[TooltipHandler(typeof(CurvePlotElementTooltipProvider))]
	public class CurveplotElement : CurveplotElementBase<CurveProfilePlot, CurvePoint, CurveGeometry> {
	    /// <summary>
	    /// These are property keys whose string values must have the form "segmentName;pointIndex"
	    /// to be used by CalculateExtremePoints.
	    /// </summary>
	    private const string DistanceOfMinPt = "curveDistanceMinPt";
	    private const string DistanceOfMaxPt = "curveDistanceMaxPt";
		public CurveplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService) : base(inspectionPlanService, formplotProvider, dataBindingService) {
		}

		protected override bool SupportsColoredVisualization => true;

		protected override bool SupportsColoredVisualizationStyleOnPeak => true;

		protected override bool SupportsExtendedColoredVisualizationStyle => true;

		/// <summary>
		/// The override only passes through to the base, so that these attributes show the property
		/// in the editor.
		/// </summary>
		[Browsable(true), EditorProperty]
		public override AutoValue PaperScaling {
			get => base.PaperScaling;
			set => base.PaperScaling = value;
		}

		protected override void InitializePenMagazine() {
			base.InitializePenMagazine();
			// Runs after the base setup so that this thin solid light-gray pen replaces whatever
			// the base set for auxiliary lines.
			PenMagazine.UpdatePen(AuxiliaryLinesPen, new PenStyle(System.Windows.Media.Brushes.LightGray, 0.1, System.Drawing.Drawing2D.DashStyle.Solid));
		}

		public override RuntimeModifiers.Models.FormplotDetailModel CreateDetailModel() {
			return new RuntimeModifiers.Models.CurveplotElementDetailModel<CurveProfilePlot, CurvePoint, CurveGeometry>(this);
		}

        protected override DirPoint<CurvePoint, CurveGeometry>[] CalculateExtremePoints() {
			DirPoint<CurvePoint, CurveGeometry>[] results = null;
			if (Data?.CurrentData == null) {
				return base.CalculateExtremePoints();
			}

			// The current formplot is cast to a curve formplot, and a missing property gives a
			// null string through the null-conditional call.
			string minPt = ((Formplot<CurvePoint, CurveGeometry>) Data.CurrentData.Formplot.Data).Properties[DistanceOfMinPt]?.GetStringValue();
			string maxPt = ((Formplot<CurvePoint, CurveGeometry>) Data.CurrentData.Formplot.Data).Properties[DistanceOfMaxPt]?.GetStringValue();
			if (string.IsNullOrEmpty(minPt) || string.IsNullOrEmpty(maxPt)) {
				return base.CalculateExtremePoints();
			}

			// For example, "Left;12" splits into "Left" and "12". A segment name holding ';' gives
			// three parts and so takes the fallback.
			var minPtParts = minPt.Split(';');
			var maxPtParts = maxPt.Split(';');
			if (minPtParts.Length != 2 || maxPtParts.Length != 2) {
				return base.CalculateExtremePoints();
			}

			var readOk = true;
			var minSegmentName = minPtParts[0];
			var minPointIndex = 0;
			// Parsing uses the invariant culture, so "12" reads the same on every locale, and
			// "1.5" or "abc" fails and sets readOk to false.
			if (!int.TryParse(minPtParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minPointIndex)) {
				readOk = false;
			}
			var maxSegmentName = maxPtParts[0];
			var maxPointIndex = 0;
			if (!int.TryParse(maxPtParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out maxPointIndex)) {
				readOk = false;
			}
			if (!readOk) {
				return base.CalculateExtremePoints();
			}

			CurvePoint minPtValue = null;
			CurvePoint maxPtValue = null;
			foreach (var segment in ((Formplot<CurvePoint, CurveGeometry>) Data.CurrentData.Formplot.Data).Segments) {
				// An index below zero or at or past the segment's point count is skipped, which
				// leaves the value null and causes the fallback below.
				if (segment.Name == minSegmentName && minPointIndex >= 0 && minPointIndex < segment.Points.Count) {
					minPtValue = segment.Points[minPointIndex];
				}

				if (segment.Name == maxSegmentName && maxPointIndex >= 0 && maxPointIndex < segment.Points.Count) {
					maxPtValue = segment.Points[maxPointIndex];
				}

				if (minPtValue != null && maxPtValue != null) {
					break;
				}
			}

			if (minPtValue == null || maxPtValue == null) {
				return base.CalculateExtremePoints();
			}

			DirPoint<CurvePoint, CurveGeometry>? minPoint = null;
			DirPoint<CurvePoint, CurveGeometry>? maxPoint = null;
			// Points are matched by object identity, so a cached plot point counts only if it
			// wraps the very same CurvePoint instance found in the segments.
			foreach (var plotPoint in CachedPlotPoints) {
				if (ReferenceEquals(plotPoint.Value, minPtValue)) {
					minPoint = plotPoint;
				}

				if (ReferenceEquals(plotPoint.Value, maxPtValue)) {
					maxPoint = plotPoint;
				}

				if (minPoint.HasValue && maxPoint.HasValue) {
					break;
				}
			}

			// A two-item array is built only when both points were found in the cache; otherwise
			// results stays null.
			if (minPoint.HasValue && maxPoint.HasValue) {
				results = new[] { minPoint.Value, maxPoint.Value };
			}

			// When results is null, the base extreme-point calculation is used instead.
			return results ?? base.CalculateExtremePoints();
		}
	}
}
