// Stand-in for the outside type Common.Tolerance: a lower and an upper tolerance limit, each optional.
using System;
using System.Globalization;

namespace Common
{
	public class Tolerance
	{
		public static readonly Tolerance Unbounded = new Tolerance(null, null);

		public Tolerance()
			: this(null, null)
		{
		}

		public Tolerance(double? lowerTol, double? upperTol)
		{
			LowerTol = lowerTol;
			UpperTol = upperTol;
		}

		public double? LowerTol { get; }

		public double? UpperTol { get; }

		public bool IsUnbounded => !LowerTol.HasValue && !UpperTol.HasValue;

		/// <summary>
		/// A tolerance without any limit.
		/// </summary>
		public bool IsEmpty => IsUnbounded;

		/// <summary>
		/// A tolerance with one limit only.
		/// </summary>
		public bool IsPartiallyUnbounded => LowerTol.HasValue != UpperTol.HasValue;

		/// <summary>
		/// The middle between the limits, or <see langword="null"/> when a limit is missing.
		/// </summary>
		public double? MidTol => (LowerTol + UpperTol) / 2.0;

		/// <summary>
		/// The width of the tolerance, or <see langword="null"/> when a limit is missing.
		/// </summary>
		public double? Length => UpperTol - LowerTol;

		public string ToString(IFormatProvider formatProvider, int decimals)
		{
			string Format(double? limit) => limit?.ToString("F" + decimals, formatProvider ?? CultureInfo.CurrentCulture) ?? "-";
			return IsUnbounded ? string.Empty : Format(LowerTol) + " / " + Format(UpperTol);
		}

		public string ToString(IFormatProvider formatProvider) => ToString(formatProvider, 3);

		public override string ToString() => ToString(CultureInfo.CurrentCulture, 3);
	}
}
