// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Util.TryConvert: conversions that report failure instead
// of throwing.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public static class TryConvert
	{
		/// <summary>
		/// Converts a whole number within the range of <see cref="short"/>.
		/// </summary>
		public static bool ToInt16(double value, out short result)
		{
			if (!double.IsNaN(value) && value >= short.MinValue && value <= short.MaxValue && System.Math.Abs(value - System.Math.Round(value)) < double.Epsilon)
			{
				result = (short)value;
				return true;
			}

			result = 0;
			return false;
		}

		/// <summary>
		/// Converts a number or a culture independent numeric text within the range of <see cref="short"/>.
		/// </summary>
		public static bool ToInt16(object value, out short result)
		{
			switch (value)
			{
				case null:
					result = 0;
					return false;
				case short s:
					result = s;
					return true;
				case string text:
					return short.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
				case IConvertible convertible:
					try
					{
						return ToInt16(convertible.ToDouble(CultureInfo.InvariantCulture), out result);
					}
					catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
					{
						result = 0;
						return false;
					}
				default:
					result = 0;
					return false;
			}
		}
	}
}
