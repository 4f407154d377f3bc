// Stand-in for the outside metrology library: the number of decimals that values are shown with.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Precision
{
	public static class DecimalPrecisionProvider
	{
		/// <summary>The most decimals that a double shows (and that rounding takes).</summary>
		private const int MaxPrecision = 15;

		/// <summary><paramref name="digits"/>, raised so that a small value shows its first significant digit; between 0 and 15.</summary>
		public static int GetPrecision( double value, int digits )
		{
			var precision = digits;
			if( value != 0 && !double.IsNaN( value ) && !double.IsInfinity( value ) )
				precision = Math.Max( precision, -(int)Math.Floor( Math.Log10( Math.Abs( value ) ) ) );
			return Math.Min( MaxPrecision, Math.Max( 0, precision ) );
		}

		/// <summary>The format string for <paramref name="precision"/> decimals, with trailing zeros ("0.00") or without ("0.##").</summary>
		public static string PrecisionToFormatString( ushort precision, bool trailingZeros = true )
		{
			return precision == 0 ? "0" : "0." + new string( trailingZeros ? '0' : '#', Math.Min( precision, (ushort)MaxPrecision ) );
		}
	}
}
