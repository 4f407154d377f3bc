// Stand-in for the outside control chart library: the setup of a control chart (the sample statistic and the sample size) and of its coverage intervals.
using Common;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.DortaRa.Statistics.ControlChart.Configuration
{
	public class ChartConfiguration
	{
		/// <summary>The identifier of the default setup of a sample statistic.</summary>
		public const string DefaultIdentifier = "Default";

		public ChartConfiguration()
		{ }

		public ChartConfiguration( SampleStatisticType sampleStatisticType, string identifier, int sampleSize )
		{
			SampleStatisticType = sampleStatisticType;
			Identifier = identifier;
			SampleSize = sampleSize;
		}

		public SampleStatisticType SampleStatisticType { get; set; }

		public string Identifier { get; set; }

		/// <summary>The number of consecutive values that form one sample.</summary>
		public int SampleSize { get; set; } = 1;

		/// <summary>Whether this is the default setup of its sample statistic; with <paramref name="unnamedIsDefault"/>, a setup without identifier counts as default too.</summary>
		public bool IsDefault( bool unnamedIsDefault = false ) => Identifier == DefaultIdentifier || unnamedIsDefault && string.IsNullOrEmpty( Identifier );

		public override string ToString() => Identifier;
	}

	/// <summary>The default setup of a sample statistic, shown under the default name.</summary>
	public class DefaultControlChartConfiguration : ChartConfiguration
	{
		public DefaultControlChartConfiguration( ChartConfiguration configuration )
			: base( configuration.SampleStatisticType, DefaultIdentifier, configuration.SampleSize )
		{
			OriginalIdentifier = configuration.Identifier;
		}

		public string OriginalIdentifier { get; }
	}

	/// <summary>A setup found from the data: the configured setup of the sample statistic, when the chart is computed.</summary>
	public class AutoControlChartConfiguration : ChartConfiguration
	{
		public AutoControlChartConfiguration( SampleStatisticType sampleStatisticType )
			: base( sampleStatisticType, null, sampleStatisticType == SampleStatisticType.IMean ? 1 : 5 )
		{ }
	}

	/// <summary>A coverage interval of a control chart: the share of the sample statistics that its limits enclose.</summary>
	public class CoverageInterval
	{
		public CoverageInterval()
		{ }

		public CoverageInterval( WellKnownControlChartInterval wellKnownLimitKey, double yield )
		{
			WellKnownLimitKey = wellKnownLimitKey;
			Identifier = wellKnownLimitKey.ToString();
			Yield = yield;
		}

		public string Identifier { get; set; }

		public WellKnownControlChartInterval WellKnownLimitKey { get; set; }

		/// <summary>The share (0..1) of a normally distributed statistic within the limits, 0.9973 for 3 sigma.</summary>
		public double Yield { get; set; }

		public override string ToString() => Identifier;
	}
}
