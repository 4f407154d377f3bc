/*
 * Adds an empty public parameterless constructor to this partial class.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	internal partial class CurveplotElementBase
	{
		public CurveplotElementBase()
		{}
	}
}
