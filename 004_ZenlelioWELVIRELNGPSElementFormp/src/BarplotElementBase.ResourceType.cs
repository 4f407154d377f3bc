namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Exists only as the type that the resource and name lookups above refer to.
	/// </summary>
	partial class BarplotElementBase
	{
	}
}
