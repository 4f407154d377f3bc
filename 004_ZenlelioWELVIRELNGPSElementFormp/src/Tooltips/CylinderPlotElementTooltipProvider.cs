/*
 * Connects cylinder plot elements to the cylinder tooltip creator, which shows angle and scaled
 * height per point.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	/// <summary>
	/// Class for adding tooltip functionality to Cylinderplot graphics
	/// </summary>
	public class CylinderPlotElementTooltipProvider : FormPlotBaseTooltipProvider<CylinderplotElement, CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		protected override FormPlotBaseTooltipCreator<CylindricityPlot, CylinderPoint, CylinderGeometry> GetTooltipCreator(DirPoint<CylinderPoint, CylinderGeometry> point)
		{
			// Each call builds its own creator with the element's deviation formatter.
			return new CylinderPlotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}
}
