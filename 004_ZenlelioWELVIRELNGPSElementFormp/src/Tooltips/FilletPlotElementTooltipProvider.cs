/*
 * Connects fillet plot elements to the fillet tooltip creator. Before each creator is made, the
 * element is asked for tooltip data: a lookup of fillet points by segment, plus nominal and actual
 * radius values. These are handed to the creator together with the point and formatter.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	/// <summary>
	/// Class for adding tooltip functionality to Filletplot graphics
	/// </summary>
	public class FilletPlotElementTooltipProvider : FormPlotBaseTooltipProvider<FilletPlotElement, FilletPlot, FilletPoint, FilletGeometry>
	{
		protected override FormPlotBaseTooltipCreator<FilletPlot, FilletPoint, FilletGeometry> GetTooltipCreator(DirPoint<FilletPoint, FilletGeometry> point)
		{
			// The tooltip data is computed again on every call from the current element, rather
			// than cached in the provider.
			FilletPlotTooltipData filletPlotTooltipData = FilletPlotElement.CreateTooltipData(TooltipElement);

			// The creator gets the segment-to-fillet-point dictionary and both radius values, so
			// it can show them next to the point data.
			return new FilletPlotTooltipCreator(
			                                    this.TooltipElement,
			                                    point,
			                                    this.TooltipElement.DeviationValueFormatter,
			                                    filletPlotTooltipData.SegmentFilletPointDict,
			                                    filletPlotTooltipData.NominalRadiusValue,
			                                    filletPlotTooltipData.ActualRadiusValue);
		}
	}
}
