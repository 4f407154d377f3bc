/*
 * Detail model for straightness line plots. It allows zoom from 1 to 50, but only the available
 * page width is multiplied by Zoom.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	public class LineplotElementDetailModel : FormplotDetailModel<StraightnessPlot, LinePoint, LineGeometry>
	{
		public LineplotElementDetailModel(GenericFormplotBase<StraightnessPlot, LinePoint, LineGeometry> sourceFormplot)
			: base(sourceFormplot)
		{
			SupportsDetailView = true;

			MaximumZoom = 50;
			MinimumZoom = 1;
		}

		protected override void RecomputeSizes()
		{
			if(TargetReport != null && AvailableReportPageWidth > UnitValue.Zero && AvailableReportPageHeight > UnitValue.Zero)
			{
				// With width 200, height 100 and Zoom 3, landscape gives 600×100 and portrait
				// gives 100×600. The height is never zoomed.
				TargetReport.PaperSize = TargetReport.Landscape
											 ? new UnitSize(AvailableReportPageWidth * Zoom, AvailableReportPageHeight)
											 : new UnitSize(AvailableReportPageHeight, AvailableReportPageWidth * Zoom);
			}
		}
	}
}
