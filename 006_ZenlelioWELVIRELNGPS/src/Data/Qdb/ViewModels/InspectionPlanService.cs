using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// Anchors the lookup of the inspection plan service's texts; each member names a key and looks
	/// it up under the service (Controls.Wpf.Viewmodels.InspectionPlanService).
	/// </summary>
	public sealed class InspectionPlanService
	{
		public static string CommitChangesCaption => ResourceHelper.Get<Controls.Wpf.Viewmodels.InspectionPlanService>(nameof(CommitChangesCaption));

		public static string OperationFailed => ResourceHelper.Get<Controls.Wpf.Viewmodels.InspectionPlanService>(nameof(OperationFailed));

		public static string AddPartVersionInfo => ResourceHelper.Get<Controls.Wpf.Viewmodels.InspectionPlanService>(nameof(AddPartVersionInfo));
	}
}
