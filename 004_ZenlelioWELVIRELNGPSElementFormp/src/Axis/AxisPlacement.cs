/*
 * Where an axis sits; FormplotAxis treats Top, Bottom and HorizontalThroughOrigin as horizontal.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public enum AxisPlacement
	{
		Left,
		Top,
		Right,
		Bottom,
		HorizontalThroughOrigin,
		VerticalThroughOrigin,
	}
}
