/*
 * Connects circle-in-profile plot elements to their tooltip creator, so each point of such a plot
 * can get a tooltip.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	/// <summary>
	/// Class for adding tooltip functionality to CircleProfileplot graphics
	/// </summary>
	public sealed class CircleProfilePlotElementTooltipProvider : FormPlotBaseTooltipProvider<CircleprofileplotElement, CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry>
	{
		protected override FormPlotBaseTooltipCreator<CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry> GetTooltipCreator(DirPoint<CircleInProfilePoint, CircleInProfileGeometry> point)
		{
			// Each call creates a separate creator for the given point, using the element's
			// deviation formatter for displayed values.
			return new CircleProfilePlotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}
}
