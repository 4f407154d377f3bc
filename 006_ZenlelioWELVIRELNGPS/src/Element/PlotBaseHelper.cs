using System;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     Rounds plot scales and tick distances to readable values: 1, 2 or 5 times a power of ten.
	/// </summary>
	public static class PlotBaseHelper
	{
		/// <summary>
		///     The mantissas of the readable values, in ascending order.
		/// </summary>
		private static readonly double[] Steps = { 1, 2, 5, 10 };

		/// <summary>
		///     Rounds <paramref name="value" /> down to the next readable value, so a scale computed to fit
		///     still fits after rounding; e.g. 0.47 becomes 0.2 and 730 becomes 500.
		/// </summary>
		public static double RoundValue(double value)
		{
			if (!IsRoundable(value))
				return value;

			var magnitude = Math.Abs(value);
			var power = Math.Pow(10, Math.Floor(Math.Log10(magnitude)));
			var mantissa = magnitude / power;

			var step = Steps[0];
			foreach (var candidate in Steps)
			{
				// The small tolerance keeps values like 2 * 10^n that arrive as 1.9999999 on their step.
				if (candidate <= mantissa * (1 + 1e-9))
					step = candidate;
			}

			return Math.Sign(value) * step * power;
		}

		/// <summary>
		///     Rounds <paramref name="value" /> to the nearest readable value; e.g. 0.4 becomes 0.5 and 0.27
		///     becomes 0.2.
		/// </summary>
		public static double RoundValueToNearest(double value)
		{
			return RoundValueToNearest(value, out _);
		}

		/// <summary>
		///     Rounds <paramref name="value" /> to the nearest readable value; <paramref name="precision" />
		///     gets the number of decimal places needed to print it (0 for values of 1 and above).
		/// </summary>
		public static double RoundValueToNearest(double value, out int precision)
		{
			precision = 0;
			if (!IsRoundable(value))
				return value;

			var magnitude = Math.Abs(value);
			var exponent = Math.Floor(Math.Log10(magnitude));
			var power = Math.Pow(10, exponent);
			var mantissa = magnitude / power;

			var step = Steps[0];
			foreach (var candidate in Steps)
			{
				if (Math.Abs(candidate - mantissa) < Math.Abs(step - mantissa))
					step = candidate;
			}

			// A mantissa rounded up to 10 moves the value into the next decade.
			if (step >= 10)
			{
				step = 1;
				exponent++;
				power *= 10;
			}

			precision = Math.Max(0, -(int)exponent);
			return Math.Sign(value) * step * power;
		}

		private static bool IsRoundable(double value)
		{
			return !double.IsNaN(value) && !double.IsInfinity(value) && value != 0;
		}
	}
}
