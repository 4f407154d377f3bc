// Stand-in for the outside metrology library: the arithmetic of limits, calculated limits, natural boundaries, limit usage and exceedance.
using System;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Limits
{
	public static class LimitAlgorithms
	{
		/// <summary>
		/// The limit: <paramref name="limit"/> where it has a bound; else, with <paramref name="autoLimit"/>, a limit at
		/// <paramref name="toleranceUsage"/> of the way from the reference (the nominal value in <see cref="ToleranceUsageMode.Relative"/>,
		/// else the middle of the tolerance) to each tolerance limit. A side on a natural boundary stays open.
		/// </summary>
		public static Tolerance GetLimit( bool autoLimit, ToleranceUsageMode toleranceUsageMode, double toleranceUsage, Tolerance limit, Tolerance tolerance, double? nominal, bool isLowerBoundaryNatural, bool isUpperBoundaryNatural )
		{
			if( limit != null && !limit.IsUnbounded )
				return limit;
			if( !autoLimit || tolerance == null || tolerance.IsUnbounded )
				return Tolerance.Unbounded;

			var reference = GetReference( tolerance, nominal, toleranceUsageMode );
			var lower = isLowerBoundaryNatural ? null : reference - toleranceUsage * ( reference - tolerance.LowerTol );
			var upper = isUpperBoundaryNatural ? null : reference + toleranceUsage * ( tolerance.UpperTol - reference );
			return new Tolerance( lower, upper );
		}

		/// <summary>Opens the sides of <paramref name="limit"/> that lie on a natural boundary.</summary>
		public static Tolerance GetNaturalBoundedLimit( Tolerance limit, bool isLowerBoundaryNatural, bool isUpperBoundaryNatural )
		{
			if( limit == null )
				return Tolerance.Unbounded;
			return new Tolerance( isLowerBoundaryNatural ? null : limit.LowerTol, isUpperBoundaryNatural ? null : limit.UpperTol );
		}

		public static bool ValueIsOutOfLimit( double value, Tolerance limit )
		{
			return limit != null && ( value < limit.LowerTol || value > limit.UpperTol );
		}

		/// <summary>
		/// The usage of <paramref name="limit"/> by <paramref name="value"/>: 0 at the reference, 1 at the limit, above 1 beyond it.
		/// A side without a limit (or on a natural boundary) counts from the natural boundary value, where the limit has only the other side.
		/// </summary>
		public static double? GetLimitUsage( double? value, Tolerance limit, double naturalBoundary, double? nominal, bool isLowerBoundaryNatural, bool isUpperBoundaryNatural, ToleranceUsageMode toleranceUsageMode )
		{
			if( !value.HasValue || double.IsNaN( value.Value ) || limit == null )
				return null;

			var lower = isLowerBoundaryNatural ? null : limit.LowerTol;
			var upper = isUpperBoundaryNatural ? null : limit.UpperTol;
			if( !lower.HasValue && !upper.HasValue )
				return null;

			// one-sided limits count from the natural boundary
			var reference = lower.HasValue && upper.HasValue ? GetReference( new Tolerance( lower, upper ), nominal, toleranceUsageMode ).Value : naturalBoundary;
			var side = value.Value >= reference ? upper : lower;
			if( !side.HasValue )
				return 0;

			var width = Math.Abs( side.Value - reference );
			if( width == 0 )
				return value.Value == reference ? 0 : double.PositiveInfinity;
			return Math.Abs( value.Value - reference ) / width;
		}

		/// <summary>How far <paramref name="value"/> lies beyond <paramref name="limit"/>: negative below the lower limit, positive above the upper limit, 0 within.</summary>
		public static double? GetLimitExceedance( double? value, Tolerance limit )
		{
			if( !value.HasValue || limit == null || limit.IsUnbounded )
				return null;
			if( value < limit.LowerTol )
				return value - limit.LowerTol;
			if( value > limit.UpperTol )
				return value - limit.UpperTol;
			return 0;
		}

		private static double? GetReference( Tolerance tolerance, double? nominal, ToleranceUsageMode toleranceUsageMode )
		{
			if( toleranceUsageMode == ToleranceUsageMode.Relative && nominal.HasValue )
				return nominal;
			if( tolerance.LowerTol.HasValue && tolerance.UpperTol.HasValue )
				return ( tolerance.LowerTol + tolerance.UpperTol ) / 2;
			return nominal ?? 0;
		}
	}
}
