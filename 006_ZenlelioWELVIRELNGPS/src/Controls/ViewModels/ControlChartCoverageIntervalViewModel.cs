/*
 * Groups a named coverage interval's lower and upper limit view models, and lets callers fetch
 * either limit through the interval limit type.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class ControlChartCoverageIntervalViewModel : ViewModelBase
	{
		public ControlChartCoverageIntervalViewModel(string name, ControlChartLimitViewModel lowerLimit, ControlChartLimitViewModel upperLimit)
		{
			Name = name;
			LowerLimit = lowerLimit;
			UpperLimit = upperLimit;
		}

		public string Name { get; }
		public ControlChartLimitViewModel LowerLimit { get; }
		public ControlChartLimitViewModel UpperLimit { get; }

		public ControlChartLimitViewModel GetLimit(IntervalLimitType limitType)
		{
			switch (limitType)
			{
				case IntervalLimitType.Lower: return LowerLimit;
				case IntervalLimitType.Upper: return UpperLimit;
				// Values other than Lower and Upper throw rather than returning null.
				default: throw new ArgumentOutOfRangeException(nameof(limitType), limitType, "Unknown enumeration value.");
			}
		}
	}
}
