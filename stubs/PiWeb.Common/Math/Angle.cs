// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Math.Angle: conversions and normalization of angles.
namespace Zenlelio.WELVIREL.PiWeb.Common.Math
{
	public static class Angle
	{
		/// <summary>
		/// Angles within this many degrees of a multiple of 45 degrees engage on it.
		/// </summary>
		public const double EngageTolerance = 3.0;

		public static double Deg2Rad(this double degrees)
		{
			return degrees * System.Math.PI / 180.0;
		}

		public static double Rad2Deg(this double radians)
		{
			return radians * 180.0 / System.Math.PI;
		}

		/// <summary>
		/// Returns <paramref name="degrees"/> in the range [0, 360).
		/// </summary>
		public static double AdjustAngle(this double degrees)
		{
			var result = degrees % 360.0;
			if (result < 0)
				result += 360.0;

			return result >= 360.0 ? 0.0 : result;
		}

		/// <summary>
		/// Returns <paramref name="radians"/> in the range [0, 2π).
		/// </summary>
		public static double AdjustAngleRadiant(this double radians)
		{
			var fullCircle = 2.0 * System.Math.PI;
			var result = radians % fullCircle;
			if (result < 0)
				result += fullCircle;

			return result >= fullCircle ? 0.0 : result;
		}

		/// <summary>
		/// Snaps <paramref name="degrees"/> to the nearest multiple of 45 degrees when it is within
		/// <see cref="EngageTolerance"/> of it; otherwise the angle is returned as it is.
		/// </summary>
		public static double EngageAngle(this double degrees)
		{
			var nearest = System.Math.Round(degrees / 45.0) * 45.0;
			return System.Math.Abs(degrees - nearest) <= EngageTolerance ? nearest : degrees;
		}
	}
}
