// Stand-in for the outside statistics library: the values of a characteristic (or of a pair of characteristics) that the statistics are computed from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	public class StatisticsEvaluationContext
	{
		public StatisticsEvaluationContext( StatisticsCharacteristic characteristic, double[] values, StatisticsConfiguration configuration )
		{
			Characteristic = characteristic ?? throw new ArgumentNullException( nameof( characteristic ) );
			Values = values?.Where( v => !double.IsNaN( v ) ).ToArray() ?? new double[ 0 ];
			Configuration = configuration ?? StatisticsConfiguration.Default;
		}

		public StatisticsCharacteristic Characteristic { get; }

		/// <summary>The values, in the order of the measurements.</summary>
		public IReadOnlyList<double> Values { get; }

		public StatisticsConfiguration Configuration { get; }

		public int Count => Values.Count;

		/// <summary>The quantile of the values at <paramref name="probability"/> (0..1), interpolated between the sorted values.</summary>
		public double EmpiricQuantile( double probability )
		{
			if( Count == 0 || probability < 0 || probability > 1 )
				return double.NaN;
			var sorted = Values.OrderBy( v => v ).ToArray();
			var position = probability * ( sorted.Length - 1 );
			var index = (int)Math.Floor( position );
			return index + 1 < sorted.Length ? sorted[ index ] + ( position - index ) * ( sorted[ index + 1 ] - sorted[ index ] ) : sorted[ index ];
		}

		/// <summary>The quantile at <paramref name="probability"/> of the normal distribution fitted to the values, as the process capability assumes it.</summary>
		public double QuantileCp( double probability ) => NormalDistribution.Quantile( probability, StatisticsEvaluation.Mean( this ), StatisticsEvaluation.Sigma( this ) );

		/// <summary>The quantile at <paramref name="probability"/> of the normal distribution fitted to the values, as the machine capability assumes it.</summary>
		public double QuantileCm( double probability ) => QuantileCp( probability );
	}

	/// <summary>The value pairs of two characteristics, each pair from one measurement.</summary>
	public class StatisticsEvaluationContext2D
	{
		public StatisticsEvaluationContext2D( StatisticsCharacteristic characteristic1, StatisticsCharacteristic characteristic2, Tuple<double, double>[] values, StatisticsConfiguration configuration )
		{
			Characteristic1 = characteristic1;
			Characteristic2 = characteristic2;
			Values = values ?? new Tuple<double, double>[ 0 ];
			Configuration = configuration ?? StatisticsConfiguration.Default;
		}

		public StatisticsCharacteristic Characteristic1 { get; }

		public StatisticsCharacteristic Characteristic2 { get; }

		public IReadOnlyList<Tuple<double, double>> Values { get; }

		public StatisticsConfiguration Configuration { get; }

		public int Count => Values.Count;
	}
}
