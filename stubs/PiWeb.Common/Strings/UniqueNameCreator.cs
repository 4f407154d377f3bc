// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Strings.UniqueNameCreator: finds names that are not taken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class UniqueNameCreator
	{
		/// <summary>
		/// Returns <paramref name="name"/>, or the first of "name (2)", "name (3)" ... that is not in
		/// <paramref name="existingNames"/> (compared ignoring case).
		/// </summary>
		public static string FindUniqueName(this string name, IEnumerable<string> existingNames)
		{
			return FindUniqueNameFixedFormat(name, existingNames, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Returns <paramref name="name"/> followed by " (2)", " (3)" ... , the first that is not in <paramref name="existingNames"/>.
		/// </summary>
		public static string FindUniqueNameFixedFormat(string name, IEnumerable<string> existingNames, StringComparison comparison)
		{
			var existing = existingNames as ICollection<string> ?? existingNames.ToList();
			bool Taken(string candidate) => existing.Any(e => string.Equals(e, candidate, comparison));

			if (!Taken(name))
				return name;

			for (var i = 2; ; i++)
			{
				var candidate = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, i);
				if (!Taken(candidate))
					return candidate;
			}
		}
	}
}
