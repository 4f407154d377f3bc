using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Resources
{
	/// <summary>
	/// Anchors the lookup of general texts; each member names a key and looks it up.
	/// </summary>
	public sealed class Strings
	{
		public static string FetchingInspectionPlan => ResourceHelper.Get<Strings>(nameof(FetchingInspectionPlan));

		public static string FetchingMeasurements => ResourceHelper.Get<Strings>(nameof(FetchingMeasurements));

		public static string InitializingInspectionPlan => ResourceHelper.Get<Strings>(nameof(InitializingInspectionPlan));
	}
}
