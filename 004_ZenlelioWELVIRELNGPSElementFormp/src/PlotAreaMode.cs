/*
 * Three plot area range modes; CenterZero is the zero default.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public enum PlotAreaMode
	{
		CenterZero,
		ZeroToMax,
		MinToMax,
	}
}
