/*
 * Connects circle plot elements to the circle tooltip creator, so that points of a roundness plot
 * get tooltips.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	/// <summary>
	/// Class for adding tooltip functionality to Circleplot graphics
	/// </summary>
	public sealed class CirclePlotElementTooltipProvider : FormPlotBaseTooltipProvider<CircleplotElement, RoundnessPlot, CirclePoint, CircleGeometry>
	{
		protected override FormPlotBaseTooltipCreator<RoundnessPlot, CirclePoint, CircleGeometry> GetTooltipCreator(DirPoint<CirclePoint, CircleGeometry> point)
		{
			// A fresh creator is made for each point and formats values with the element's
			// deviation formatter.
			return new CirclePlotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}
}
