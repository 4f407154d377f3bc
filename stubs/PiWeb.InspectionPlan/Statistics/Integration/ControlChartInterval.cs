// Stand-in for the outside statistics library: the coverage intervals of a control chart together with the limits of the characteristics that store them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using CoverageInterval = Zenlelio.DortaRa.Statistics.ControlChart.Configuration.CoverageInterval;

namespace Zenlelio.WELVIREL.PiWeb.Statistics.Integration
{
	/// <summary>A coverage interval of a kind of control chart, and the attributes that hold its limits (none for charts whose limits are not stored).</summary>
	public class ControlChartInterval
	{
		public ControlChartInterval( WellKnownControlChartInterval wellKnownLimitKey, string name, double yield, ushort? lowerLimitKey, ushort? upperLimitKey )
		{
			WellKnownLimitKey = wellKnownLimitKey;
			Name = name;
			Yield = yield;
			LowerLimitKey = lowerLimitKey;
			UpperLimitKey = upperLimitKey;
		}

		public WellKnownControlChartInterval WellKnownLimitKey { get; }

		public string Name { get; }

		public double Yield { get; }

		public ushort? LowerLimitKey { get; }

		public ushort? UpperLimitKey { get; }

		public override string ToString() => Name;
	}

	/// <summary>The coverage intervals of a kind of control chart, each with its computed limits (unbounded where none are computed).</summary>
	public class ControlChartIntervalSet : IEnumerable<KeyValuePair<ControlChartInterval, Tolerance>>
	{
		private readonly KeyValuePair<ControlChartInterval, Tolerance>[] _Intervals;

		public ControlChartIntervalSet( ControlChartType chartType, IEnumerable<CoverageInterval> intervals, ToleranceLimitsConfiguration configuration )
		{
			_Intervals = ( intervals ?? Enumerable.Empty<CoverageInterval>() )
				.Select( i => new KeyValuePair<ControlChartInterval, Tolerance>( ControlChartIntervalHelper.GetControlChartInterval( i, chartType, configuration ), Tolerance.Unbounded ) )
				.ToArray();
		}

		public ControlChartIntervalSet( ControlChartType chartType, IEnumerable<Zenlelio.DortaRa.Statistics.ControlChart.CoverageInterval> computedIntervals, ToleranceLimitsConfiguration configuration )
		{
			_Intervals = ( computedIntervals ?? Enumerable.Empty<Zenlelio.DortaRa.Statistics.ControlChart.CoverageInterval>() )
				.Select( i => new KeyValuePair<ControlChartInterval, Tolerance>( ControlChartIntervalHelper.GetControlChartInterval( i.Configuration, chartType, configuration ), new Tolerance( i.LowerLimit, i.UpperLimit ) ) )
				.ToArray();
		}

		public IEnumerable<ControlChartInterval> IntervalConfigurations => _Intervals.Select( i => i.Key );

		public IEnumerator<KeyValuePair<ControlChartInterval, Tolerance>> GetEnumerator() => ( (IEnumerable<KeyValuePair<ControlChartInterval, Tolerance>>)_Intervals ).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class ControlChartIntervalHelper
	{
		/// <summary>The interval of the chart; the limits of the location charts (mean and individuals) are stored in the attributes of the matching tolerance limit.</summary>
		public static ControlChartInterval GetControlChartInterval( CoverageInterval coverageInterval, ControlChartType chartType, ToleranceLimitsConfiguration configuration )
		{
			var wellKnownLimitKey = coverageInterval?.WellKnownLimitKey ?? WellKnownControlChartInterval.StandardInterval3Sigma;
			var limits = chartType.ToSampleStatisticType() == SampleStatisticType.StandardDeviation ? null : GetToleranceLimit( wellKnownLimitKey, configuration );
			return new ControlChartInterval( wellKnownLimitKey, coverageInterval?.Identifier ?? wellKnownLimitKey.ToString(), coverageInterval?.Yield ?? 0.9973, limits?.LowerLimitKey, limits?.UpperLimitKey );
		}

		/// <summary>The tolerance limit that holds the interval's limits: the control limits for 3 sigma.</summary>
		public static ToleranceLimits GetToleranceLimit( WellKnownControlChartInterval interval, ToleranceLimitsConfiguration configuration )
		{
			return ( configuration ?? ToleranceLimitsConfiguration.Default ).ControlLimits;
		}

		/// <summary>
		/// The limits of the interval for the characteristic: with <paramref name="computed"/>, the computed limits (sides on a natural boundary open);
		/// else the limits that the characteristic holds now.
		/// </summary>
		public static Tolerance GetControlChartInterval( this IInspectionPlanEntity entity, ControlChartInterval interval, Tolerance computedLimits, bool computed )
		{
			var provider = new LimitProvider( new InspectionPlanEntityAttributeValueProvider( entity ) );
			if( computed )
				return LimitAlgorithms.GetNaturalBoundedLimit( computedLimits, provider.IsLowerBoundaryNatural(), provider.IsUpperBoundaryNatural() );
			return new Tolerance( interval?.LowerLimitKey is ushort lower ? entity.GetDouble( lower ) : null, interval?.UpperLimitKey is ushort upper ? entity.GetDouble( upper ) : null );
		}

		public static ControlChartType ToControlChartType( this SampleStatisticType type )
		{
			switch( type )
			{
				case SampleStatisticType.IMean:
					return ControlChartType.IMean;
				case SampleStatisticType.StandardDeviation:
					return ControlChartType.StandardDeviation;
				default:
					return ControlChartType.Mean;
			}
		}

		public static SampleStatisticType ToSampleStatisticType( this ControlChartType type )
		{
			switch( type )
			{
				case ControlChartType.IMean:
					return SampleStatisticType.IMean;
				case ControlChartType.StandardDeviation:
					return SampleStatisticType.StandardDeviation;
				default:
					return SampleStatisticType.Mean;
			}
		}
	}
}
