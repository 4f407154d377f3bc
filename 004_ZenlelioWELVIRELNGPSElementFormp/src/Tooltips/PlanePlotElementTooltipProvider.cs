/*
 * Supplies tooltips for plane plot elements by creating a PlanePlotTooltipCreator for each
 * requested point, passing along the element and its deviation formatter.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <inheritdoc />
	public sealed class PlanePlotElementTooltipProvider : FormPlotBaseTooltipProvider<PlaneplotElement, FlatnessPlot, PlanePoint, PlaneGeometry>
	{
		/// <inheritdoc />
		protected override FormPlotBaseTooltipCreator<FlatnessPlot, PlanePoint, PlaneGeometry> GetTooltipCreator(DirPoint<PlanePoint, PlaneGeometry> point)
		{
			return new PlanePlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter);
		}
	}
}
