using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <summary>
	/// Implementation of <see cref="FormPlotBaseTooltipCreator{TTooltipElement,TPoint,TGeometry}"/> for Planeplot elements.
	/// </summary>
	public class PlanePlotTooltipCreator : FormPlotBaseTooltipCreator<FlatnessPlot, PlanePoint, PlaneGeometry>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlanePlotTooltipCreator"/> class.
		/// </summary>
		/// <param name="element">The element for the tooltip</param>
		/// <param name="point">The formplot point that is of interest.</param>
		/// <param name="deviationValueFormatter">The deviation value formatter</param>
		public PlanePlotTooltipCreator(PlaneplotElement element, DirPoint<PlanePoint, PlaneGeometry> point, ValueRepresentationFormatter deviationValueFormatter)
			: base(element, point, deviationValueFormatter)
		{
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateDirection(DirPoint<PlanePoint, PlaneGeometry> value) => null;

		/// <inheritdoc />
		protected override ITooltipEntry CreatePosition(DirPoint<PlanePoint, PlaneGeometry> value) => null;
	}
}
