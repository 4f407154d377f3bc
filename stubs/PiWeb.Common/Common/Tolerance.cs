// Stand-in for the outside type Common.Tolerance: a lower and an upper tolerance limit, each optional.
using System;
using System.Globalization;

namespace Common
{
	public class Tolerance
	{
		public static readonly Tolerance Unbounded = new Tolerance(null, null);

		public Tolerance(double? lowerTol, double? upperTol)
		{
			LowerTol = lowerTol;
			UpperTol = upperTol;
		}

		public double? LowerTol { get; }

		public double? UpperTol { get; }

		public bool IsUnbounded => !LowerTol.HasValue && !UpperTol.HasValue;

		public string ToString(IFormatProvider formatProvider, int decimals)
		{
			string Format(double? limit) => limit?.ToString("F" + decimals, formatProvider ?? CultureInfo.CurrentCulture) ?? "-";
			return IsUnbounded ? string.Empty : Format(LowerTol) + " / " + Format(UpperTol);
		}

		public override string ToString() => ToString(CultureInfo.CurrentCulture, 3);
	}
}
