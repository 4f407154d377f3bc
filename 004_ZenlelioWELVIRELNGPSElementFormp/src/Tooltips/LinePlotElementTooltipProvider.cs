/*
 * Tooltip provider for line-plot elements: hands each point to a line-plot creator together with
 * the element's deviation and position formatters.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public class LinePlotElementTooltipProvider : FormPlotBaseTooltipProvider<LineplotElement, StraightnessPlot, LinePoint, LineGeometry> 
    {
        protected override FormPlotBaseTooltipCreator<StraightnessPlot, LinePoint, LineGeometry> GetTooltipCreator(DirPoint<LinePoint, LineGeometry> point)
        {
            return new LinePlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter, TooltipElement.PositionFormatter);
        }
    }
}
