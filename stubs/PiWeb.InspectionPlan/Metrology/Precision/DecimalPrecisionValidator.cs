// Stand-in for the outside metrology library: keeps a number of decimals within what values can be shown with
// (for UnitConverter and LabelElement).
using System;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Precision
{
	public static class DecimalPrecisionValidator
	{
		/// <summary>The most decimals that a double shows (and that rounding takes).</summary>
		private const int MaxPrecision = 15;

		/// <summary><paramref name="precision"/> limited to 0 to 15.</summary>
		public static int ClampPrecision( int precision )
		{
			return Math.Min( MaxPrecision, Math.Max( 0, precision ) );
		}

		/// <summary><paramref name="precision"/> limited to 0 to 15; no precision stays none.</summary>
		public static int? ValidatePrecision( int? precision )
		{
			return precision.HasValue ? ClampPrecision( precision.Value ) : (int?)null;
		}
	}
}
