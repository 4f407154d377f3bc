// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Enum.EnumParser: reads enum values from their names or
// numbers, ignoring case.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Enum
{
	public static class EnumParser<T> where T : struct
	{
		public static T Parse(string text)
		{
			if (!TryParse(text, out var result))
				throw new FormatException($"'{text}' is not a value of {typeof(T).Name}.");

			return result;
		}

		public static bool TryParse(string text, out T result)
		{
			result = default(T);
			if (string.IsNullOrWhiteSpace(text))
				return false;

			return System.Enum.TryParse(text.Trim(), true, out result);
		}
	}
}
