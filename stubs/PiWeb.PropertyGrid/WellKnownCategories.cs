// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.WellKnownCategories: the resource keys of the
// categories that the grid knows; the class is also the resource type of their texts.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public static class WellKnownCategories
	{
		public const string General = "General";
		public const string Appearance = "Appearance";
		public const string Axis = "Axis";
	}
}
