/*
 * Value of AxisUnitLabel.Position; PositiveEnd is zero and so the default.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public enum AxisUnitLabelPosition
	{
		PositiveEnd,
		NegativeEnd,
	}
}
