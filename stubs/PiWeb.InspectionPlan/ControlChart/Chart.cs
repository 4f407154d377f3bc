// Stand-in for the outside control chart library: a computed control chart, its average and the limits of its coverage intervals.
using System.Collections.Generic;

namespace Zenlelio.DortaRa.Statistics.ControlChart
{
	public class Chart
	{
		public Chart( double averageValue, IEnumerable<CoverageInterval> coverageIntervals )
		{
			AverageValue = averageValue;
			CoverageIntervals = coverageIntervals;
		}

		public double AverageValue { get; }

		public IEnumerable<CoverageInterval> CoverageIntervals { get; }
	}

	/// <summary>The computed limits of a coverage interval.</summary>
	public class CoverageInterval
	{
		public CoverageInterval( Configuration.CoverageInterval configuration, double lowerLimit, double upperLimit )
		{
			Configuration = configuration;
			LowerLimit = lowerLimit;
			UpperLimit = upperLimit;
		}

		public Configuration.CoverageInterval Configuration { get; }

		public double LowerLimit { get; }

		public double UpperLimit { get; }
	}
}
