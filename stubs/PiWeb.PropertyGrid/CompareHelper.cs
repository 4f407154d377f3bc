// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.CompareHelper: tells whether the values of
// several edited objects agree.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public static class CompareHelper
	{
		public static bool HasOneDistinctValue<T>(this IEnumerable<T> values, out T value)
		{
			return HasOneDistinctValue(values, out value, EqualityComparer<T>.Default);
		}

		/// <summary>True when there is at least one value and all values are equal; <paramref name="value"/> is then the first of them.</summary>
		public static bool HasOneDistinctValue<T>(this IEnumerable<T> values, out T value, IEqualityComparer<T> comparer)
		{
			value = default(T);
			if (values == null)
				return false;

			comparer = comparer ?? EqualityComparer<T>.Default;
			var first = true;
			foreach (var item in values)
			{
				if (first)
				{
					value = item;
					first = false;
				}
				else if (!comparer.Equals(value, item))
				{
					value = default(T);
					return false;
				}
			}

			return !first;
		}
	}
}
