/*
 * Tooltip provider for Fourier plot elements: for each hovered point it returns a Fourier tooltip
 * creator that uses the element's deviation value formatter.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public class FourierPlotElementTooltipProvider : FormPlotBaseTooltipProvider<FourierplotElement, FourierPlot, FourierPoint, EmptyGeometry>
    {
        protected override FormPlotBaseTooltipCreator<FourierPlot, FourierPoint, EmptyGeometry> GetTooltipCreator(DirPoint<FourierPoint, EmptyGeometry> point)
        {
            return new FourierPlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter);
        }
    }
}
