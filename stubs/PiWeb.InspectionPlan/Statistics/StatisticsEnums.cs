// Stand-in for the outside statistics library: the kinds of control charts, of the statistics of their samples, and the sides of an interval.
namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	/// <summary>The statistic that a control chart shows per sample.</summary>
	public enum SampleStatisticType
	{
		/// <summary>The mean of each sample (x-bar chart).</summary>
		Mean,
		/// <summary>Each single value (individuals chart).</summary>
		IMean,
		/// <summary>The standard deviation of each sample (s chart).</summary>
		StandardDeviation
	}

	public enum ControlChartType
	{
		/// <summary>The chart that the system uses unless told otherwise, a mean chart.</summary>
		SystemDefault,
		Mean,
		IMean,
		StandardDeviation
	}

	public enum IntervalLimitType
	{
		Lower,
		Upper
	}
}
