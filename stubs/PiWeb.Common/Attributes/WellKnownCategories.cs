// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Attributes.WellKnownCategories: the keys of the property
// categories that many types share (used with I18NCategoryAttribute).
namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes
{
	public static class WellKnownCategories
	{
		public const string General = nameof(General);
		public const string Appearance = nameof(Appearance);
		public const string Axis = nameof(Axis);
	}
}
