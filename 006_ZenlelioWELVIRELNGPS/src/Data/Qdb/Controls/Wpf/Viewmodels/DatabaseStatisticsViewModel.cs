/*
 * A read-only view model over DatabaseStatistics that forwards the two last-modification
 * timestamps and wraps the usage information in a UsageInformationViewModel.
 */
using System;
using InformationService;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class DatabaseStatisticsViewModel : ViewModelBase<DatabaseStatistics>
	{
		public DatabaseStatisticsViewModel([NotNull] DatabaseStatistics model)
			: base(model)
		{
			// Built once from the model's DatabaseUsageInformation at construction, so a new usage
			// object placed on the model later is not picked up.
			UsageInformation = new UsageInformationViewModel(model.DatabaseUsageInformation);
		}

		public UsageInformationViewModel UsageInformation { get; }

		public DateTime LastMeasurementModificationTimestamp => Model.LastMeasurementModificationTimestamp;

		public DateTime LastInspectionPlanModificationTimestamp => Model.LastInspectionPlanModificationTimestamp;
	}
}
