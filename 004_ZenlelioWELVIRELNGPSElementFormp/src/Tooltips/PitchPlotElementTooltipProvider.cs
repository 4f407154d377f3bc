/*
 * Tooltip provider for pitch-plot elements: creates a pitch creator per point with the element's
 * deviation formatter and unit converter.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public sealed class PitchPlotElementTooltipProvider : FormPlotBaseTooltipProvider<PitchplotElement, PitchPlot, PitchPoint, PitchGeometry>
    {
        protected override FormPlotBaseTooltipCreator<PitchPlot, PitchPoint, PitchGeometry> GetTooltipCreator(DirPoint<PitchPoint, PitchGeometry> point)
        {
            return new PitchPlotTooltipCreator(TooltipElement, point, TooltipElement.DeviationValueFormatter, TooltipElement.UnitConverter);
        }
    }
}
