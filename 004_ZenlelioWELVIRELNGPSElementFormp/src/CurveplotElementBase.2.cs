namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	internal class CurveplotElementBase
	{
		/// <summary>
		/// Holds no state; the constructor does nothing.
		/// </summary>
		public CurveplotElementBase()
		{}
	}
}
