using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Resources
{
	/// <summary>
	/// Anchors the lookup of the report's texts; each member names a key and looks it up.
	/// </summary>
	public sealed class Report
	{
		public static string AllPages => ResourceHelper.Get<Report>(nameof(AllPages));

		public static string CurrentPage => ResourceHelper.Get<Report>(nameof(CurrentPage));

		public static string SetCostumSearchCriteria => ResourceHelper.Get<Report>(nameof(SetCostumSearchCriteria));
	}
}
