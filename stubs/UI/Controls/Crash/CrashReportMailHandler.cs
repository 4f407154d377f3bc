// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.Crash.CrashReportMailHandler: holds the
// addresses that crash reports are sent to besides the default one.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.Crash
{
	public static class CrashReportMailHandler
	{
		private static string[] _AdditionalEmailAddresses = new string[0];

		public static IReadOnlyList<string> AdditionalEmailAddresses => _AdditionalEmailAddresses;

		public static void SetAdditionalEmailAddresses(string[] addresses)
		{
			_AdditionalEmailAddresses = addresses ?? new string[0];
		}
	}
}
