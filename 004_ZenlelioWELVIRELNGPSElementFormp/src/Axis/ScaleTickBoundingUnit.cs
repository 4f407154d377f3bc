/*
 * How ScaleLabelProvider rounds ticks: whole nonzero numbers, directly, or in inches.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public enum ScaleTickBoundingUnit
	{
		Integer,
		Mm,
		Inch
	}
}
