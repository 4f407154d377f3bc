/*
 * Detail model for roughness plots, with zoom from 1 to 50. Only the page width is multiplied by
 * Zoom, in the same way as the line plot model.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	public class RoughnessFormplotDetailModel : FormplotDetailModel<StraightnessPlot, LinePoint, LineGeometry>
	{
		public RoughnessFormplotDetailModel(RoughnessplotElement plot)
			: base(plot)
		{
			// Plots showing an Abbott curve get no detail view.
			SupportsDetailView = !plot.IsAbbottCurve;

			MaximumZoom = 50;
			MinimumZoom = 1;
		}

		protected override void RecomputeSizes()
		{
			if(TargetReport != null && AvailableReportPageWidth > UnitValue.Zero && AvailableReportPageHeight > UnitValue.Zero)
			{
				TargetReport.PaperSize = TargetReport.Landscape
											 ? new UnitSize(AvailableReportPageWidth * Zoom, AvailableReportPageHeight)
											 : new UnitSize(AvailableReportPageHeight, AvailableReportPageWidth * Zoom);
			}
		}
	}
}
