// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.RegExTools: turns wildcard and path globbing
// patterns into regular expressions. '*' stands for any text, '?' for one character.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class RegExTools
	{
		/// <summary>
		/// Returns a regular expression that matches whole texts fitting the wildcard <paramref name="pattern"/>.
		/// </summary>
		public static Regex WildcardToRegex(this string pattern, bool ignoreCase)
		{
			return new Regex("^" + WildcardToPattern(pattern ?? string.Empty) + "$", Options(ignoreCase));
		}

		/// <summary>
		/// Returns the regular expression pattern of the wildcard <paramref name="pattern"/>; it is anchored at the start and
		/// the end of the text only when <paramref name="matchWholeText"/> is set.
		/// </summary>
		public static string ExtendedWildcardToRegexPattern(string pattern, bool matchWholeText)
		{
			var result = WildcardToPattern(pattern ?? string.Empty);
			return matchWholeText ? "^" + result + "$" : result;
		}

		/// <summary>
		/// Returns a regular expression that matches whole texts fitting any of the wildcard patterns in
		/// <paramref name="patterns"/>, separated by ';'.
		/// </summary>
		public static Regex SemicolonSeparatedWildcardsToRegEx(this string patterns, bool ignoreCase)
		{
			var parts = (patterns ?? string.Empty)
				.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Trim())
				.Where(p => p.Length > 0)
				.Select(WildcardToPattern);

			return new Regex("^(?:" + string.Join("|", parts) + ")$", Options(ignoreCase));
		}

		/// <summary>
		/// Returns a regular expression for a path pattern: '*' and '?' stay within one segment between
		/// <paramref name="separator"/>s, '**' spans segments. An empty pattern gives <see langword="null"/>.
		/// </summary>
		public static Regex PathGlobbingToRegex(this string pattern, string separator, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(pattern))
				return null;

			var escapedSeparator = Regex.Escape(separator ?? "/");
			var notSeparator = string.IsNullOrEmpty(separator) ? "." : "(?:(?!" + escapedSeparator + ").)";
			var result = new StringBuilder("^");
			for (var i = 0; i < pattern.Length; i++)
			{
				var c = pattern[i];
				if (c == '*' && i + 1 < pattern.Length && pattern[i + 1] == '*')
				{
					result.Append(".*");
					i++;
				}
				else if (c == '*')
				{
					result.Append(notSeparator).Append('*');
				}
				else if (c == '?')
				{
					result.Append(notSeparator);
				}
				else
				{
					result.Append(Regex.Escape(c.ToString()));
				}
			}

			return new Regex(result.Append('$').ToString(), Options(ignoreCase));
		}

		private static string WildcardToPattern(string pattern)
		{
			return Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".");
		}

		private static RegexOptions Options(bool ignoreCase)
		{
			return ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.CultureInvariant;
		}
	}
}
