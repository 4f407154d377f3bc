/*
 * Detail model for circle plots. It allows a detail view with zoom from 1 to 50, and it scales
 * both paper dimensions by Zoom.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	using Globals = Zenlelio.WELVIREL.Globals;
	public class CircleplotElementDetailModel : FormplotDetailModel<RoundnessPlot, CirclePoint, CircleGeometry>
	{
		public CircleplotElementDetailModel(CircleplotElement plot)
			: base(plot)
		{
			SupportsDetailView = true;

			MinimumZoom = 1;
			MaximumZoom = 50;
		}

		protected override void RecomputeSizes()
		{
			if(TargetReport != null && AvailableReportPageWidth > Globals.UnitValue.Zero && AvailableReportPageHeight > Globals.UnitValue.Zero)
			{
				// Landscape scales width and height directly, and portrait swaps them. For
				// example, width 200, height 100 and Zoom 2 give 400×200 in landscape and 200×400
				// in portrait.
				TargetReport.PaperSize = TargetReport.Landscape
											 ? new Globals.UnitSize(AvailableReportPageWidth * Zoom, AvailableReportPageHeight * Zoom)
											 : new Globals.UnitSize(AvailableReportPageHeight * Zoom, AvailableReportPageWidth * Zoom);
			}
		}
	}
}
