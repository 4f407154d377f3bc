// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.EnumerableExtensions: helpers for sequences.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Leaves out the <see langword="null"/> items.
		/// </summary>
		public static IEnumerable<T> FilterNull<T>(this IEnumerable<T> items) where T : class
		{
			return items.Where(item => item != null);
		}

		/// <summary>
		/// Leaves out the missing values and hands out the others.
		/// </summary>
		public static IEnumerable<T> FilterNull<T>(this IEnumerable<T?> items) where T : struct
		{
			return items.Where(item => item.HasValue).Select(item => item.Value);
		}

		/// <summary>
		/// Each item as a <typeparamref name="T"/>, or <see langword="default"/> where it is not one.
		/// </summary>
		public static IEnumerable<T> OfTypeOrDefault<T>(this IEnumerable items)
		{
			foreach (var item in items)
				yield return item is T value ? value : default(T);
		}

		/// <summary>
		/// The position of the first item for which <paramref name="predicate"/> holds, or -1.
		/// </summary>
		public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			var index = 0;
			foreach (var item in items)
			{
				if (predicate(item))
					return index;
				index++;
			}

			return -1;
		}

		/// <summary>
		/// An empty sequence in place of <see langword="null"/>.
		/// </summary>
		public static IEnumerable<T> AllowNull<T>(this IEnumerable<T> items)
		{
			return items ?? Enumerable.Empty<T>();
		}

		/// <summary>
		/// True when both sequences hold the same number of items and <paramref name="equals"/> holds for each pair.
		/// </summary>
		public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals)
		{
			using (var left = first.GetEnumerator())
			using (var right = second.GetEnumerator())
			{
				while (left.MoveNext())
				{
					if (!right.MoveNext() || !equals(left.Current, right.Current))
						return false;
				}

				return !right.MoveNext();
			}
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
		{
			return items == null || items.IsEmpty();
		}

		public static bool IsEmpty<T>(this IEnumerable<T> items)
		{
			if (items is ICollection<T> collection)
				return collection.Count == 0;
			if (items is IReadOnlyCollection<T> readOnlyCollection)
				return readOnlyCollection.Count == 0;

			return !items.Any();
		}

		public static bool IsEmpty(this IEnumerable items)
		{
			if (items is ICollection collection)
				return collection.Count == 0;

			var enumerator = items.GetEnumerator();
			try
			{
				return !enumerator.MoveNext();
			}
			finally
			{
				(enumerator as IDisposable)?.Dispose();
			}
		}

		/// <summary>
		/// <see langword="true"/> when the sequence has exactly one item.
		/// </summary>
		public static bool IsSingle<T>(this IEnumerable<T> items)
		{
			return items.Take(2).Count() == 1;
		}

		/// <summary>
		/// <see langword="true"/> when the sequence has more than one item.
		/// </summary>
		public static bool IsMultiple<T>(this IEnumerable<T> items)
		{
			return items.Take(2).Count() == 2;
		}

		/// <summary>
		/// The items with distinct keys: the first item of each key, in the order of the sequence
		/// (for the mesh model merge; parts 002, 004 and 006 call it too).
		/// </summary>
		public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
		{
			var keys = new HashSet<TKey>();
			foreach (var item in items)
			{
				if (keys.Add(keySelector(item)))
					yield return item;
			}
		}

		public static bool HasAtLeast<T>(this IEnumerable<T> items, int count)
		{
			return count <= 0 || items.Take(count).Count() == count;
		}

		public static IEnumerable<T> SkipFirst<T>(this IEnumerable<T> items)
		{
			return items.Skip(1);
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		/// <summary>
		/// <see langword="true"/> when every item of <paramref name="required"/> is in <paramref name="items"/>.
		/// </summary>
		public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> required)
		{
			var set = items as ISet<T> ?? new HashSet<T>(items);
			return required.All(set.Contains);
		}

		/// <summary>
		/// Cuts the sequence into lists of <paramref name="size"/> items; the last may be shorter.
		/// </summary>
		public static IEnumerable<List<T>> Split<T>(this IEnumerable<T> items, int size)
		{
			if (size <= 0)
				throw new ArgumentOutOfRangeException(nameof(size));

			var chunk = new List<T>(size);
			foreach (var item in items)
			{
				chunk.Add(item);
				if (chunk.Count == size)
				{
					yield return chunk;
					chunk = new List<T>(size);
				}
			}

			if (chunk.Count > 0)
				yield return chunk;
		}

		/// <summary>
		/// The items of <paramref name="items"/> from the last to the first, without copying a list.
		/// </summary>
		public static IEnumerable<T> AsReversed<T>(this IList<T> items)
		{
			for (var i = items.Count - 1; i >= 0; i--)
				yield return items[i];
		}

		/// <summary>
		/// The one value that all items share, or <see langword="default"/> when they differ or there are none.
		/// </summary>
		public static T UniqueOrDefault<T>(this IEnumerable<T> items)
		{
			return UniqueOrDefault(items, default(T), EqualityComparer<T>.Default);
		}

		/// <summary>
		/// The one value that all items share, or <paramref name="defaultValue"/> when they differ or there are none.
		/// </summary>
		public static T UniqueOrDefault<T>(this IEnumerable<T> items, T defaultValue, IEqualityComparer<T> comparer = null)
		{
			comparer = comparer ?? EqualityComparer<T>.Default;
			var found = false;
			var result = defaultValue;
			foreach (var item in items)
			{
				if (!found)
				{
					result = item;
					found = true;
				}
				else if (!comparer.Equals(result, item))
				{
					return defaultValue;
				}
			}

			return found ? result : defaultValue;
		}

		/// <summary>
		/// The items in a new observable collection.
		/// </summary>
		public static System.Collections.ObjectModel.ObservableCollection<T> ToObservable<T>(this IEnumerable<T> items)
		{
			return new System.Collections.ObjectModel.ObservableCollection<T>(items);
		}
	}
}
