/*
 * Generic detail model for curve plots. It allows zoom from 1 to 50 and scales both paper
 * dimensions by Zoom, like the circle plot model. After the shared settings are copied, it also
 * carries the source's projection plane over to the target.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	public class CurveplotElementDetailModel<TPlot, TPoint, TGeometry> : FormplotDetailModel<TPlot, TPoint, TGeometry>
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : CurvePointBase<TPoint, TGeometry>, new()
		where TGeometry : CurveGeometry, new()
	{
		public CurveplotElementDetailModel(CurveplotElementBase<TPlot, TPoint, TGeometry> plot)
			: base(plot)
		{
			SupportsDetailView = true;
			MinimumZoom = 1;
			MaximumZoom = 50;
		}

		private CurveplotElementBase<TPlot, TPoint, TGeometry> Curveplot
			=> (CurveplotElementBase<TPlot, TPoint, TGeometry>)SourceFormplot;

		protected override void RecomputeSizes()
		{
			// Nothing is resized until a report exists and both available dimensions are positive,
			// so a zero or unset page size leaves the paper size as it is.
			if(TargetReport != null && AvailableReportPageWidth > UnitValue.Zero && AvailableReportPageHeight > UnitValue.Zero)
			{
				TargetReport.PaperSize = TargetReport.Landscape
											 ? new UnitSize(AvailableReportPageWidth * Zoom, AvailableReportPageHeight * Zoom)
											 : new UnitSize(AvailableReportPageHeight * Zoom, AvailableReportPageWidth * Zoom);
			}
		}

		public override void UpdateTargetPlot()
		{
			// The base call first copies scaling, selection, filter, data and pens, and then this
			// override adds the projection plane.
			base.UpdateTargetPlot();

			// The projection plane is copied only when the target is a curve plot of the same
			// generic type; otherwise it is silently skipped.
			if(TargetFormplot is CurveplotElementBase<TPlot, TPoint, TGeometry> typedTarget)
			{
				typedTarget.ProjectionPlane = Curveplot.ProjectionPlane;
			}
		}
	}
}
