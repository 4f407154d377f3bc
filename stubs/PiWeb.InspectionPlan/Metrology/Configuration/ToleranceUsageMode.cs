// Stand-in for the outside metrology library: from where the usage of a limit (the share of the limit that a value takes) is measured.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Configuration
{
	public enum ToleranceUsageMode
	{
		/// <summary>From the middle of the limits.</summary>
		Disabled,
		/// <summary>From the nominal value, each side against its own limit.</summary>
		Relative
	}
}
