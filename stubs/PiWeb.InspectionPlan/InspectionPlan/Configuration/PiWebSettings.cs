// Stand-in for the outside inspection plan library: the evaluation settings of a database, the limits and statistics configuration, kept with a report.
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration
{
	public class PiWebSettings
	{
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration { get; set; } = ToleranceLimitsConfiguration.Default;

		public StatisticsConfiguration StatisticsConfiguration { get; set; } = StatisticsConfiguration.Default;

		/// <summary>Reads the settings of the database; the data service keeps none, so the settings stay as they are.</summary>
		public void Refresh( DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory )
		{ }

		/// <summary>Sets the default settings.</summary>
		public void Reset()
		{
			ToleranceLimitsConfiguration = ToleranceLimitsConfiguration.Default;
			StatisticsConfiguration = StatisticsConfiguration.Default;
		}
	}
}
