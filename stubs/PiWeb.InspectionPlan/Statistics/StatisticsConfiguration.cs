// Stand-in for the outside statistics library: the settings of the statistical evaluation, the control chart setups and coverage intervals.
using Common;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	public class StatisticsConfiguration
	{
		/// <summary>A new configuration with the default setup: one default chart setup per sample statistic and a 3 sigma coverage interval.</summary>
		public static StatisticsConfiguration Default => new StatisticsConfiguration();

		public ControlChartConfiguration ControlChartConfiguration { get; set; } = new ControlChartConfiguration();
	}

	public class ControlChartConfiguration
	{
		public ChartConfiguration[] ChartConfigurations { get; set; } =
		{
			new ChartConfiguration( SampleStatisticType.Mean, ChartConfiguration.DefaultIdentifier, 5 ),
			new ChartConfiguration( SampleStatisticType.IMean, ChartConfiguration.DefaultIdentifier, 1 ),
			new ChartConfiguration( SampleStatisticType.StandardDeviation, ChartConfiguration.DefaultIdentifier, 5 )
		};

		public CoverageInterval[] CoverageIntervals { get; set; } =
		{
			new CoverageInterval( WellKnownControlChartInterval.StandardInterval3Sigma, 0.9973 )
		};
	}
}
