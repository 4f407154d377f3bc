/*
 * Holds a coverage interval value and, at construction, derives its control chart interval from
 * the chart type and tolerance limits configuration through ControlChartIntervalHelper. The
 * derived interval is computed once and not updated afterwards.
 */
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class ControlChartCoverageIntervalConfigurationViewModel : ValueViewModel<CoverageInterval>
	{
		public ControlChartCoverageIntervalConfigurationViewModel(CoverageInterval coverageInterval, ControlChartType chartType, ToleranceLimitsConfiguration configuration) : base(coverageInterval)
		{
			IntervalConfiguration = ControlChartIntervalHelper.GetControlChartInterval(coverageInterval, chartType, configuration);
		}

		public ControlChartInterval IntervalConfiguration { get; }
	}
}
