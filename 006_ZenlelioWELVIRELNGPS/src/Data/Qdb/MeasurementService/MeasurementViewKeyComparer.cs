using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	/// <summary>
	/// Sorter class for sorting categories.
	/// </summary>
	public class MeasurementViewKeyComparer : IComparer<Category>
	{
		/// <summary>
		/// Compares the specified keys based on the category keys.
		/// </summary>
		/// <param name="key1">Key 1</param>
		/// <param name="key2">Key 2</param>
		/// <returns>A value less than zero if the first key sorts before the second, zero if both are equal, otherwise a value greater than zero.</returns>
		public int Compare(Category key1, Category key2)
		{
			// Null sorts after every category, and Undefined sorts after every defined category
			// but before null.
			if (Equals(key1, null) && Equals(key2, null))
			{
				return 0;
			}
			if (Equals(key1, null))
			{
				return 1;
			}
			if (Equals(key2, null))
			{
				return -1;
			}
			if (Equals(key1, Category.Undefined) && Equals(key2, Category.Undefined))
			{
				return 0;
			}
			if (Equals(key1, Category.Undefined))
			{
				return 1;
			}
			if (Equals(key2, Category.Undefined))
			{
				return -1;
			}

			// Strings use logical comparison, so "Part2" sorts before "Part10".
			if (key1.Key is string string1 && key2.Key is string string2)
			{
				return StringLogicalComparer.Default.Compare(string1, string2);
			}

			if (key1.Key is CatalogEntry catalogEntry1 && key2.Key is CatalogEntry catalogEntry2)
			{
				if (catalogEntry1.Key == catalogEntry2.Key)
				{
					return 0;
				}

				// A catalog entry with key 0 sorts after all others; the rest are ordered by their
				// display text, not their key.
				if (catalogEntry1.Key == 0 && catalogEntry2.Key != 0)
				{
					return 1;
				}

				if (catalogEntry1.Key != 0 && catalogEntry2.Key == 0)
				{
					return -1;
				}

				return StringLogicalComparer.Default.Compare(catalogEntry1.ToString(), catalogEntry2.ToString());
			}

			if (key1.Key is DayOfWeek dow1 && key2.Key is DayOfWeek dow2)
			{
				// Days are compared by their week number rather than the enum value, so the week
				// start follows that mapping.
				return Comparer<int>.Default.Compare(DateTimeRange.ToDayOfWeekNumber(dow1), DateTimeRange.ToDayOfWeekNumber(dow2));
			}

			// Only the first key is checked as comparable; a second key of another type is passed
			// as is to CompareTo.
			if (key1.Key is IComparable comparable1)
			{
				return comparable1.CompareTo(key2.Key);
			}

			return StringLogicalComparer.Default.Compare(key1.Key.ToString(), key2.Key.ToString());
		}
	}
}
