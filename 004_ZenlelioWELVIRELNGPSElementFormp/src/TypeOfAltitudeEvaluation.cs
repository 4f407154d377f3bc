/*
 * Five ways to evaluate altitude; First is the zero default.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public enum TypeOfAltitudeEvaluation
	{
		First,
		Min,
		Max,
		MinMaxMean,
		ArithmeticMean
	}
}
