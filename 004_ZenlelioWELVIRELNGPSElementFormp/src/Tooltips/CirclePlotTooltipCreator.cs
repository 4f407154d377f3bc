/*
 * Builds tooltip entries for roundness plot points. The angle stands as the point's position, and
 * no direction entry is given.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

	public class CirclePlotTooltipCreator : FormPlotBaseTooltipCreator<RoundnessPlot, CirclePoint, CircleGeometry>
	{
		public CirclePlotTooltipCreator(CircleplotElement element, DirPoint<CirclePoint, CircleGeometry> point, ValueRepresentationFormatter deviationValueFormatter) : base(element, point, deviationValueFormatter)
		{
		}

		protected override ITooltipEntry CreatePosition(DirPoint<CirclePoint, CircleGeometry> value)
		{
			// The null-conditional access passes a null angle to the factory when the point
			// carries no value, so it does not throw.
			return FormPlotTooltipFactory.CreateAngleLine<CircleplotElement>(value.Value?.Angle);
		}

		protected override ITooltipEntry CreateDirection(DirPoint<CirclePoint, CircleGeometry> value)
		{
			// Null is returned for direction, since only the angle locates a circle point here.
			return null;
		}
	}
}
