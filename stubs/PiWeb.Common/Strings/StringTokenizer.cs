// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.StringTokenizer: splits a text at any of the given
// delimiter characters, leaving out empty parts.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public class StringTokenizer : IEnumerable<string>
	{
		private readonly string _Text;
		private readonly string _Delimiters;
		private readonly bool _ReturnDelimiters;

		/// <summary>
		/// Splits <paramref name="text"/> at every character of <paramref name="delimiters"/>; with
		/// <paramref name="returnDelimiters"/> the delimiters come as tokens of their own.
		/// </summary>
		public StringTokenizer(string text, string delimiters, bool returnDelimiters = false)
		{
			_Text = text ?? string.Empty;
			_Delimiters = delimiters ?? string.Empty;
			_ReturnDelimiters = returnDelimiters;
		}

		public IEnumerator<string> GetEnumerator()
		{
			var start = 0;
			for (var i = 0; i < _Text.Length; i++)
			{
				if (_Delimiters.IndexOf(_Text[i]) < 0)
					continue;

				if (i > start)
					yield return _Text.Substring(start, i - start);
				if (_ReturnDelimiters)
					yield return _Text[i].ToString();

				start = i + 1;
			}

			if (start < _Text.Length)
				yield return _Text.Substring(start);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
