/*
 * Creates a RoughnessPlotTooltipCreator for each requested point of a roughness plot element,
 * passing its deviation and position formatters, its IsAbbottCurve flag and the x-axis unit text
 * from RoughnessplotElement.GetXAxisUnitText.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <inheritdoc />
	public class RoughnessPlotElementTooltipProvider : FormPlotBaseTooltipProvider<RoughnessplotElement, StraightnessPlot, LinePoint, LineGeometry>
	{
		/// <inheritdoc />
		protected override FormPlotBaseTooltipCreator<StraightnessPlot, LinePoint, LineGeometry> GetTooltipCreator(DirPoint<LinePoint, LineGeometry> point)
		{
			return new RoughnessPlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter, TooltipElement.IsAbbottCurve, TooltipElement.PositionFormatter, RoughnessplotElement.GetXAxisUnitText(TooltipElement));
		}
	}
}
