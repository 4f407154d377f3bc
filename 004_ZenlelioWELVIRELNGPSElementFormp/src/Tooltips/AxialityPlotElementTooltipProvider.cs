/*
 * Supplies tooltips for axiality plot elements by reusing the cylinder tooltip creator, because
 * they share the cylindricity plot, point and geometry types.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	public sealed class AxialityPlotElementTooltipProvider : FormPlotBaseTooltipProvider<AxialityplotElement, CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		protected override FormPlotBaseTooltipCreator<CylindricityPlot, CylinderPoint, CylinderGeometry> GetTooltipCreator(DirPoint<CylinderPoint, CylinderGeometry> point)
		{
			// A new creator is built for each given point and gets the element's own deviation
			// formatter.
			return new CylinderPlotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}
}
