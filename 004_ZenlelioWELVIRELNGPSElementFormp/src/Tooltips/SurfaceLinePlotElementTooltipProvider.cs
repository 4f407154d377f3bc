/*
 * Creates a SurfaceLinePlotTooltipCreator for each requested point of a surface line plot element,
 * handing over the element and its deviation formatter.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <inheritdoc />
	public class SurfaceLinePlotElementTooltipProvider : FormPlotBaseTooltipProvider<SurfaceLineplotElement, CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		/// <inheritdoc />
		protected override FormPlotBaseTooltipCreator<CylindricityPlot, CylinderPoint, CylinderGeometry> GetTooltipCreator(DirPoint<CylinderPoint, CylinderGeometry> point)
		{
			return new SurfaceLinePlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter);
		}
	}
}
