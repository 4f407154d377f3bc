// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.DateTime.RelativeDateTime: defaults of relative dates.
namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public static class RelativeDateTime
	{
		/// <summary>The unit a new relative date starts with.</summary>
		public const TimeSpanInterval DefaultInterval = TimeSpanInterval.Days;
	}
}
