/*
 * Builds tooltip entries for circle-in-profile plot points. Like the roundness plot, it reports
 * only the point's angle as position and leaves out direction.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

	public class CircleProfilePlotTooltipCreator : FormPlotBaseTooltipCreator<CircleInProfilePlot, CircleInProfilePoint, CircleInProfileGeometry>
	{
		public CircleProfilePlotTooltipCreator(CircleprofileplotElement element, DirPoint<CircleInProfilePoint, CircleInProfileGeometry> point, ValueRepresentationFormatter deviationValueFormatter) : base(element, point, deviationValueFormatter)
		{
		}

		protected override ITooltipEntry CreatePosition(DirPoint<CircleInProfilePoint, CircleInProfileGeometry> value)
		{
			// The angle line is typed to the circle profile element. A point without a value
			// yields a null angle rather than an exception.
			return FormPlotTooltipFactory.CreateAngleLine<CircleprofileplotElement>(value.Value?.Angle);
		}

		protected override ITooltipEntry CreateDirection(DirPoint<CircleInProfilePoint, CircleInProfileGeometry> value)
		{
			// No direction entry exists for these points, so null is returned.
			return null;
		}
	}
}
