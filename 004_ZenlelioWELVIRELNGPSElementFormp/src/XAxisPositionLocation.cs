/*
 * Three vertical positions for the X axis; Top is the zero default.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public enum XAxisPositionLocation
	{
		Top,
		Middle,
		Bottom
	}
}
