// Stand-in for the outside statistics library: computes the statistics of a characteristic's values, capability indices and control charts.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.DortaRa.Statistics.ControlChart;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;
using CoverageInterval = Zenlelio.DortaRa.Statistics.ControlChart.Configuration.CoverageInterval;

namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	public static class StatisticsEvaluation
	{
		#region functions

		/// <summary>The value of <paramref name="function"/>, or null where it cannot be computed from the values and the characteristic's limits.</summary>
		public static object Compute( StatisticsFunctionKey function, StatisticsEvaluationContext context ) => ComputeDouble( function, context );

		public static double? ComputeDouble( StatisticsFunctionKey function, StatisticsEvaluationContext context )
		{
			if( context == null || context.Count == 0 )
				return null;

			double result;
			switch( function )
			{
				case StatisticsFunctionKey.CalculateMean:
				case StatisticsFunctionKey.CalculateAutomaticNestedMean:
					result = Mean( context );
					break;
				case StatisticsFunctionKey.CalculateStandardDeviation:
				case StatisticsFunctionKey.CalculateAutomaticNestedStandardDeviation:
					result = Sigma( context );
					break;
				case StatisticsFunctionKey.CalculateRange:
				case StatisticsFunctionKey.CalculateAutomaticNestedRange:
					result = Range( context );
					break;
				case StatisticsFunctionKey.CalculateAutomaticNestedMinimum:
					result = context.Values.Min();
					break;
				case StatisticsFunctionKey.CalculateAutomaticNestedMaximum:
					result = context.Values.Max();
					break;
				case StatisticsFunctionKey.CalculateSpread:
					result = 6 * Sigma( context );
					break;
				case StatisticsFunctionKey.CalculateNumberOfMeasuringPoints:
				case StatisticsFunctionKey.MaxSampleSize:
					result = context.Count;
					break;
				case StatisticsFunctionKey.CalculateRealMaterialStandardUncertainty:
					result = Sigma( context ) / Math.Sqrt( context.Count );
					break;
				case StatisticsFunctionKey.OverallTolerance:
					result = ( context.Characteristic.Tolerance.UpperTol - context.Characteristic.Tolerance.LowerTol ) ?? double.NaN;
					break;
				case StatisticsFunctionKey.LowerTolerance:
					result = context.Characteristic.Tolerance.LowerTol ?? double.NaN;
					break;
				case StatisticsFunctionKey.Yield:
					result = 100.0 * context.Values.Count( v => !( v < context.Characteristic.LowerSpecificationLimit ) && !( v > context.Characteristic.UpperSpecificationLimit ) ) / context.Count;
					break;
				case StatisticsFunctionKey.GlobalCapability:
					result = Cpk( context );
					break;
				default:
					// the other functions need more than the values and limits (a probability, a second characteristic, the
					// kind of feature) or a definition that their callers don't give; README.md names them
					return null;
			}
			return double.IsNaN( result ) || double.IsInfinity( result ) ? (double?)null : result;
		}

		/// <summary>The functions of two characteristics, the values taken as the coordinates of points around the nominal position.</summary>
		public static double? ComputeDouble( StatisticsFunctionKey function, StatisticsEvaluationContext2D context )
		{
			if( context == null || context.Count == 0 )
				return null;
			var distances = context.Values.Select( p => Math.Sqrt( p.Item1 * p.Item1 + p.Item2 * p.Item2 ) ).ToArray();
			switch( function )
			{
				case StatisticsFunctionKey.CalculateUnifiedLocation:
					var meanX = context.Values.Average( p => p.Item1 );
					var meanY = context.Values.Average( p => p.Item2 );
					return Math.Sqrt( meanX * meanX + meanY * meanY );
				case StatisticsFunctionKey.CalculateUnifiedSpread:
					return distances.Length > 1 ? 6 * StandardDeviation( distances ) : (double?)null;
				case StatisticsFunctionKey.CalculateSingleValueDistance:
					return distances.Max();
				default:
					return null;
			}
		}

		public static double Mean( StatisticsEvaluationContext context ) => context.Count > 0 ? context.Values.Average() : double.NaN;

		/// <summary>The standard deviation of the sample (n - 1).</summary>
		public static double Sigma( StatisticsEvaluationContext context ) => StandardDeviation( context.Values );

		public static double Range( StatisticsEvaluationContext context ) => context.Count > 0 ? context.Values.Max() - context.Values.Min() : double.NaN;

		/// <summary>The process capability (USL - LSL) / 6 sigma; NaN unless both limits are tolerances.</summary>
		public static double Cp( StatisticsEvaluationContext context ) => Cp( context, context.Characteristic.LowerSpecificationLimit, context.Characteristic.UpperSpecificationLimit );

		/// <summary>The process capability index: the distance of the mean to the nearer tolerance limit over 3 sigma; a natural boundary is no limit.</summary>
		public static double Cpk( StatisticsEvaluationContext context ) => Cpk( context, context.Characteristic.LowerSpecificationLimit, context.Characteristic.UpperSpecificationLimit );

		/// <summary>Like <see cref="Cp(StatisticsEvaluationContext)"/>, from the tolerance as it is, natural boundaries included.</summary>
		public static double SimpleCp( StatisticsEvaluationContext context ) => Cp( context, context.Characteristic.Tolerance.LowerTol, context.Characteristic.Tolerance.UpperTol );

		public static double SimpleCpk( StatisticsEvaluationContext context ) => Cpk( context, context.Characteristic.Tolerance.LowerTol, context.Characteristic.Tolerance.UpperTol );

		private static double Cp( StatisticsEvaluationContext context, double? lower, double? upper )
		{
			return lower.HasValue && upper.HasValue ? ( upper.Value - lower.Value ) / ( 6 * Sigma( context ) ) : double.NaN;
		}

		private static double Cpk( StatisticsEvaluationContext context, double? lower, double? upper )
		{
			if( !lower.HasValue && !upper.HasValue )
				return double.NaN;
			var mean = Mean( context );
			var sigma = Sigma( context );
			var toUpper = upper.HasValue ? ( upper.Value - mean ) / ( 3 * sigma ) : double.PositiveInfinity;
			var toLower = lower.HasValue ? ( mean - lower.Value ) / ( 3 * sigma ) : double.PositiveInfinity;
			return Math.Min( toUpper, toLower );
		}

		private static double StandardDeviation( IReadOnlyCollection<double> values )
		{
			if( values.Count < 2 )
				return double.NaN;
			var mean = values.Average();
			return Math.Sqrt( values.Sum( v => ( v - mean ) * ( v - mean ) ) / ( values.Count - 1 ) );
		}

		/// <summary>The function that <paramref name="legacyKey"/>, the number of a function in older reports, names; null for an unknown number.</summary>
		public static StatisticsFunctionKey? KValueToFunctionKey( int legacyKey )
		{
			return Enum.IsDefined( typeof( StatisticsFunctionKey ), legacyKey ) ? (StatisticsFunctionKey)legacyKey : (StatisticsFunctionKey?)null;
		}

		#endregion

		#region control charts

		/// <summary>The setup of the control chart of <paramref name="type"/>: its default setup, else its first setup, else one found from the data.</summary>
		public static ChartConfiguration GetControlChartConfiguration( StatisticsEvaluationContext context, SampleStatisticType type )
		{
			var configurations = context.Configuration.ControlChartConfiguration?.ChartConfigurations?.Where( c => c.SampleStatisticType == type ).ToArray() ?? new ChartConfiguration[ 0 ];
			return configurations.FirstOrDefault( c => c.IsDefault() ) ?? configurations.FirstOrDefault() ?? new AutoControlChartConfiguration( type );
		}

		/// <summary>The first setup that <paramref name="predicate"/> accepts, or null.</summary>
		public static ChartConfiguration GetControlChartConfiguration( StatisticsEvaluationContext context, Func<ChartConfiguration, bool> predicate )
		{
			return context.Configuration.ControlChartConfiguration?.ChartConfigurations?.FirstOrDefault( predicate );
		}

		/// <summary>The sample statistics of the values, in the order of the values: each value, or the mean or the standard deviation of each full sample.</summary>
		public static IEnumerable<double> ApplySampleStatistic( StatisticsEvaluationContext context, SampleStatisticType type )
		{
			return ApplySampleStatistic( context, GetControlChartConfiguration( context, type ) );
		}

		/// <summary>The control chart: the average of the sample statistics and, per coverage interval, the limits that enclose its yield of a normally distributed statistic.</summary>
		public static Chart ControlChart( StatisticsEvaluationContext context, ChartConfiguration configuration, IEnumerable<CoverageInterval> intervals )
		{
			var statistics = ApplySampleStatistic( context, configuration ).ToArray();
			if( statistics.Length == 0 )
				throw new InvalidOperationException( "The values do not fill a single sample." );

			var average = statistics.Average();
			var sigma = statistics.Length > 1 ? StandardDeviation( statistics ) : 0;
			var limits = ( intervals ?? Enumerable.Empty<CoverageInterval>() ).Select( interval =>
			{
				var z = GetCoverageFactor( interval );
				return new Zenlelio.DortaRa.Statistics.ControlChart.CoverageInterval( interval, average - z * sigma, average + z * sigma );
			} ).ToArray();
			return new Chart( average, limits );
		}

		public static double LowerControlChartLimit( StatisticsEvaluationContext context, ChartConfiguration configuration, CoverageInterval interval )
		{
			var statistics = ApplySampleStatistic( context, configuration ).ToArray();
			return statistics.Average() - GetCoverageFactor( interval ) * StandardDeviation( statistics );
		}

		public static double UpperControlChartLimit( StatisticsEvaluationContext context, ChartConfiguration configuration, CoverageInterval interval )
		{
			var statistics = ApplySampleStatistic( context, configuration ).ToArray();
			return statistics.Average() + GetCoverageFactor( interval ) * StandardDeviation( statistics );
		}

		public static double? AverageControlChartValue( StatisticsEvaluationContext context, ChartConfiguration configuration )
		{
			var statistics = ApplySampleStatistic( context, configuration ).ToArray();
			return statistics.Length > 0 ? statistics.Average() : (double?)null;
		}

		private static IEnumerable<double> ApplySampleStatistic( StatisticsEvaluationContext context, ChartConfiguration configuration )
		{
			var size = Math.Max( 1, configuration?.SampleSize ?? 1 );
			var type = configuration?.SampleStatisticType ?? SampleStatisticType.IMean;
			if( type == SampleStatisticType.IMean )
				return context.Values;

			var samples = Enumerable.Range( 0, context.Count / size ).Select( i => context.Values.Skip( i * size ).Take( size ).ToArray() );
			return type == SampleStatisticType.Mean ? samples.Select( s => s.Average() ) : samples.Where( s => s.Length > 1 ).Select( s => StandardDeviation( s ) );
		}

		/// <summary>The number of standard deviations on each side that enclose the interval's yield; 3 without an interval.</summary>
		private static double GetCoverageFactor( CoverageInterval interval )
		{
			return interval == null ? 3 : NormalDistribution.Quantile( ( 1 + interval.Yield ) / 2 );
		}

		#endregion
	}
}
