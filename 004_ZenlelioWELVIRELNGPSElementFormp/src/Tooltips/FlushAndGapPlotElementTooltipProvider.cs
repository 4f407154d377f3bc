/*
 * Supplies the tooltip creator for a hovered point on a flush-and-gap plot, building new tooltip
 * data from the element each time a creator is requested.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    /// <summary>
    /// FlushGap plot tooltip provider
    /// </summary>
    public sealed class FlushAndGapPlotElementTooltipProvider : FormPlotBaseTooltipProvider<FlushAndGapPlotElement, FlushGapPlot, FlushGapPoint, FlushGapGeometry>
    {
        #region Methods

        /// <summary>
        /// Gets the tooltip creator
        /// </summary>
        /// <param name="point">The currently hovered point</param>
        protected override FormPlotBaseTooltipCreator<FlushGapPlot, FlushGapPoint, FlushGapGeometry> GetTooltipCreator(
            DirPoint<FlushGapPoint, FlushGapGeometry> point)
        {
            // The data carries the segment-to-point map and the nominal and actual flush and gap
            // values. These are passed to the creator in nominal-flush, nominal-gap, actual-flush,
            // actual-gap order.
            var tooltipData= FlushAndGapPlotElement.CreateTooltipData(this.TooltipElement);
            return new FlushAndGapPlotTooltipCreator(this.TooltipElement, point,
                TooltipElement.DeviationValueFormatter, tooltipData.SegmentFlushGapPointDict,
                tooltipData.NominalFlushValue, tooltipData.NominalGapValue,
                tooltipData.ActualFlushValue, tooltipData.ActualGapValue
            );
        }
        #endregion
    }
}
