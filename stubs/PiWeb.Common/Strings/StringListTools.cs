// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.StringListTools: lists of texts in one string,
// separated by a separator character; a value holding the separator is enclosed in quote characters, a quote character
// inside a quoted value is doubled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class StringListTools
	{
		/// <summary>
		/// The values read by <see cref="SplitExt"/>; <see cref="Strings"/> is <see langword="null"/> when the text cannot be read.
		/// </summary>
		public sealed class SplitResult
		{
			public SplitResult(string[] strings, string error)
			{
				Strings = strings;
				Error = error;
			}

			public string[] Strings { get; }

			public string Error { get; }

			public bool Success => Strings != null;
		}

		/// <summary>
		/// Splits <paramref name="text"/>; throws an <see cref="InvalidOperationException"/> when a quote is not closed.
		/// </summary>
		public static List<string> Split(string text, char separator, char quote)
		{
			var result = SplitExt(text, separator, quote);
			if (!result.Success)
				throw new InvalidOperationException(result.Error);

			return result.Strings.ToList();
		}

		public static SplitResult SplitExt(string text, char separator, char quote)
		{
			var values = new List<string>();
			if (string.IsNullOrEmpty(text))
				return new SplitResult(values.ToArray(), null);

			var current = new StringBuilder();
			var quoted = false;
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (quoted)
				{
					if (c == quote)
					{
						if (i + 1 < text.Length && text[i + 1] == quote)
						{
							current.Append(quote);
							i++;
						}
						else
						{
							quoted = false;
						}
					}
					else
					{
						current.Append(c);
					}
				}
				else if (c == quote)
				{
					quoted = true;
				}
				else if (c == separator)
				{
					values.Add(current.ToString());
					current.Clear();
				}
				else
				{
					current.Append(c);
				}
			}

			if (quoted)
				return new SplitResult(null, $"The quote {quote} opened in '{text}' is not closed.");

			values.Add(current.ToString());
			return new SplitResult(values.ToArray(), null);
		}

		public static string Join(IEnumerable<string> values, char separator, char quote)
		{
			return string.Join(separator.ToString(), (values ?? Enumerable.Empty<string>()).Select(v => Quote(v ?? string.Empty, separator, quote)));
		}

		internal static string Quote(string value, char separator, char quote)
		{
			if (value.IndexOf(separator) < 0 && value.IndexOf(quote) < 0)
				return value;

			return quote + value.Replace(quote.ToString(), new string(quote, 2)) + quote;
		}
	}
}
