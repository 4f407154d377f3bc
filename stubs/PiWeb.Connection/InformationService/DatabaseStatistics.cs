// Stand-in for the connection library's information service: figures about the contents of a database
// (for DatabaseStatisticsViewModel).
using System;

namespace InformationService
{
	public class DatabaseStatistics
	{
		public DateTime LastMeasurementModificationTimestamp { get; set; }

		public DateTime LastInspectionPlanModificationTimestamp { get; set; }

		public UsageInformation DatabaseUsageInformation { get; set; }
	}
}
