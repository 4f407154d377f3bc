// Stand-in for string helpers of the outside namespace Zenlelio.WELVIREL.PiWeb.Common.Strings.
using System;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class StringExtensions
	{
		public static bool ContainsIgnoreCase(this string text, string value)
		{
			return text != null && value != null && text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}

		public static bool IsNullOrWhiteSpace(this string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}

		public static string StripControlCharacters(this string text)
		{
			return text == null ? null : new string(text.Where(c => !char.IsControl(c)).ToArray());
		}

		/// <summary>
		/// Shortens <paramref name="text"/> to <paramref name="maximumLength"/> characters, the last being an ellipsis.
		/// </summary>
		public static string Truncate(this string text, int maximumLength)
		{
			if (text == null || text.Length <= maximumLength)
				return text;

			return maximumLength <= 1 ? text.Substring(0, System.Math.Max(0, maximumLength)) : text.Substring(0, maximumLength - 1) + "…";
		}

		/// <summary>
		/// Removes one pair of <paramref name="quote"/> characters enclosing <paramref name="text"/>.
		/// </summary>
		public static string Unmask(this string text, char quote)
		{
			if (text != null && text.Length >= 2 && text[0] == quote && text[text.Length - 1] == quote)
				return text.Substring(1, text.Length - 2).Replace(new string(quote, 2), quote.ToString());

			return text;
		}

		/// <summary>
		/// Encloses <paramref name="text"/> in <paramref name="quote"/> characters where it holds the quote or the
		/// <paramref name="separator"/>, doubling the quotes inside; the reverse of <see cref="Unmask"/>.
		/// </summary>
		public static string Mask(this string text, char quote, char separator)
		{
			return text == null ? null : StringListTools.Quote(text, separator, quote);
		}

		/// <summary>
		/// Reads the number at the end of <paramref name="text"/> ("CW 12" gives 12).
		/// </summary>
		public static int GetTrailingNumber(this string text, IFormatProvider provider)
		{
			var trimmed = (text ?? string.Empty).TrimEnd();
			var start = trimmed.Length;
			while (start > 0 && char.IsDigit(trimmed[start - 1]))
				start--;

			if (start == trimmed.Length)
				throw new FormatException($"'{text}' does not end with a number.");

			return int.Parse(trimmed.Substring(start), NumberStyles.Integer, provider ?? CultureInfo.CurrentCulture);
		}
	}
}
