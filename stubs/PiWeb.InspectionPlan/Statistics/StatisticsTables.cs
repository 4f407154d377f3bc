// Stand-in for the outside statistics library: statistical tables, computed instead of looked up
// (for the type 2 gage study).
using System;

namespace Zenlelio.WELVIREL.PiWeb.Statistics
{
	public static class StatisticsTables
	{
		/// <summary>
		/// The critical value of the F distribution at 95 % (the 0.95 quantile) for the table row and column
		/// <paramref name="numeratorIndex"/> and <paramref name="denominatorIndex"/>, which count the degrees of
		/// freedom from 0 (index 0 is one degree of freedom).
		/// </summary>
		public static double F_95Pc_Critical( int numeratorIndex, int denominatorIndex )
		{
			if( numeratorIndex < 0 || denominatorIndex < 0 )
				throw new ArgumentOutOfRangeException( numeratorIndex < 0 ? nameof( numeratorIndex ) : nameof( denominatorIndex ) );

			return FQuantile( 0.95, numeratorIndex + 1, denominatorIndex + 1 );
		}

		/// <summary>The <paramref name="probability"/> quantile of the F distribution with d1 and d2 degrees of freedom.</summary>
		private static double FQuantile( double probability, double d1, double d2 )
		{
			// F = (d2 / d1) * x / (1 - x), where x is the quantile of the Beta(d1 / 2, d2 / 2) distribution.
			double low = 0, high = 1;
			for( var i = 0; i < 200; i++ )
			{
				var mid = ( low + high ) / 2;
				if( RegularizedIncompleteBeta( d1 / 2, d2 / 2, mid ) < probability )
					low = mid;
				else
					high = mid;
			}

			var x = ( low + high ) / 2;
			return d2 / d1 * x / ( 1 - x );
		}

		/// <summary>I_x(a, b), by its continued fraction.</summary>
		private static double RegularizedIncompleteBeta( double a, double b, double x )
		{
			if( x <= 0 )
				return 0;
			if( x >= 1 )
				return 1;

			var front = Math.Exp( LogGamma( a + b ) - LogGamma( a ) - LogGamma( b ) + a * Math.Log( x ) + b * Math.Log( 1 - x ) );
			if( x < ( a + 1 ) / ( a + b + 2 ) )
				return front * BetaContinuedFraction( a, b, x ) / a;
			return 1 - front * BetaContinuedFraction( b, a, 1 - x ) / b;
		}

		private static double BetaContinuedFraction( double a, double b, double x )
		{
			const double tiny = 1e-300;
			double c = 1, d = 1 - ( a + b ) * x / ( a + 1 );
			d = 1 / ( Math.Abs( d ) < tiny ? tiny : d );
			var result = d;
			for( var m = 1; m <= 300; m++ )
			{
				var m2 = 2 * m;
				var numerator = m * ( b - m ) * x / ( ( a + m2 - 1 ) * ( a + m2 ) );
				d = 1 + numerator * d;
				d = 1 / ( Math.Abs( d ) < tiny ? tiny : d );
				c = 1 + numerator / c;
				if( Math.Abs( c ) < tiny ) c = tiny;
				result *= d * c;

				numerator = -( a + m ) * ( a + b + m ) * x / ( ( a + m2 ) * ( a + m2 + 1 ) );
				d = 1 + numerator * d;
				d = 1 / ( Math.Abs( d ) < tiny ? tiny : d );
				c = 1 + numerator / c;
				if( Math.Abs( c ) < tiny ) c = tiny;
				var delta = d * c;
				result *= delta;
				if( Math.Abs( delta - 1 ) < 1e-15 )
					break;
			}

			return result;
		}

		/// <summary>ln Γ(x) for x &gt; 0 (Lanczos approximation).</summary>
		private static double LogGamma( double x )
		{
			double[] coefficients = { 76.18009172947146, -86.50532032941677, 24.01409824083091, -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5 };
			var y = x;
			var tmp = x + 5.5;
			tmp -= ( x + 0.5 ) * Math.Log( tmp );
			var series = 1.000000000190015;
			foreach( var coefficient in coefficients )
				series += coefficient / ++y;
			return -tmp + Math.Log( 2.5066282746310005 * series / x );
		}
	}
}
