using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Properties.AuditGrade
{
	/// <summary>
	/// The texts of the audit grade management; each is looked up in these resources, the key
	/// itself where there is none.
	/// </summary>
	public class Resources
	{
		private Resources()
		{
		}

		public static string AuditGradeConfiguration => ResourceHelper.Get<Resources>(nameof(AuditGradeConfiguration));

		public static string BuildPhase => ResourceHelper.Get<Resources>(nameof(BuildPhase));
	}
}
