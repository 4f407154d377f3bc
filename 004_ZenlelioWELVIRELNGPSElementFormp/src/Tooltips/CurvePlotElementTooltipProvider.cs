/*
 * Connects curve plot elements to the curve tooltip creator, which shows position and direction
 * per point.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

	public sealed class CurvePlotElementTooltipProvider : FormPlotBaseTooltipProvider<CurveplotElement, CurveProfilePlot, CurvePoint, CurveGeometry>
	{
		protected override FormPlotBaseTooltipCreator<CurveProfilePlot, CurvePoint, CurveGeometry> GetTooltipCreator(DirPoint<CurvePoint, CurveGeometry> point)
		{
			// A new creator is made for every point that is passed in.
			return new CurvePlotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}
}
