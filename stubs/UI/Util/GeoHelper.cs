// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.GeoHelper: checks of computed values.
namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class GeoHelper
	{
		/// <summary>True for a finite number (neither NaN nor infinite).</summary>
		public static bool IsValid(double value)
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}
	}
}
