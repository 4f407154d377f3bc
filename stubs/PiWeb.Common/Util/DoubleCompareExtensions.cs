// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Util.DoubleCompareExtensions: comparisons of floating
// point numbers that treat values closer than a tolerance as equal. Without a given tolerance 1e-12 is used. A missing
// value (null) equals only a missing value and is neither greater nor less than anything.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public static class DoubleCompareExtensions
	{
		public const double DefaultEpsilon = 1e-12;

		public static bool IsEqualTo(this double value, double other, double epsilon = DefaultEpsilon)
		{
			if (value.Equals(other))
				return true;
			if (double.IsNaN(value) || double.IsNaN(other) || double.IsInfinity(value) || double.IsInfinity(other))
				return false;

			return System.Math.Abs(value - other) <= epsilon;
		}

		public static bool IsEqualTo(this double? value, double? other, double epsilon = DefaultEpsilon)
		{
			if (!value.HasValue || !other.HasValue)
				return !value.HasValue && !other.HasValue;

			return value.Value.IsEqualTo(other.Value, epsilon);
		}

		public static bool IsGreaterThan(this double value, double other, double epsilon = DefaultEpsilon)
		{
			return value > other && !value.IsEqualTo(other, epsilon);
		}

		public static bool IsGreaterThan(this double? value, double? other, double epsilon = DefaultEpsilon)
		{
			return value.HasValue && other.HasValue && value.Value.IsGreaterThan(other.Value, epsilon);
		}

		public static bool IsLessThan(this double value, double other, double epsilon = DefaultEpsilon)
		{
			return value < other && !value.IsEqualTo(other, epsilon);
		}

		public static bool IsLessThan(this double? value, double? other, double epsilon = DefaultEpsilon)
		{
			return value.HasValue && other.HasValue && value.Value.IsLessThan(other.Value, epsilon);
		}

		public static bool IsGreaterThanOrEqualTo(this double value, double other, double epsilon = DefaultEpsilon)
		{
			return value > other || value.IsEqualTo(other, epsilon);
		}

		public static bool IsGreaterThanOrEqualTo(this double? value, double? other, double epsilon = DefaultEpsilon)
		{
			return value.HasValue && other.HasValue && value.Value.IsGreaterThanOrEqualTo(other.Value, epsilon);
		}

		public static bool IsLessThanOrEqualTo(this double value, double other, double epsilon = DefaultEpsilon)
		{
			return value < other || value.IsEqualTo(other, epsilon);
		}

		public static bool IsLessThanOrEqualTo(this double? value, double? other, double epsilon = DefaultEpsilon)
		{
			return value.HasValue && other.HasValue && value.Value.IsLessThanOrEqualTo(other.Value, epsilon);
		}

		public static bool IsNaN(this double value)
		{
			return double.IsNaN(value);
		}
	}
}
