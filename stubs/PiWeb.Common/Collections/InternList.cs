// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Common.Collections.InternList<T> and InternList<TKey, T>: keep
// one shared instance per group of equal items, so that equal data is held once. Interned items are held weakly.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class InternList<T> where T : class
	{
		private readonly Dictionary<int, List<WeakReference<T>>> _Buckets = new Dictionary<int, List<WeakReference<T>>>();
		private readonly IEqualityComparer<T> _Comparer;
		private readonly object _Lock = new object();

		public InternList(IEqualityComparer<T> comparer = null)
		{
			_Comparer = comparer ?? EqualityComparer<T>.Default;
		}

		/// <summary>
		/// Returns the interned item equal to <paramref name="item"/>; <paramref name="item"/> itself becomes it when there is none.
		/// </summary>
		public T Intern(T item)
		{
			if (item == null)
				return null;

			lock (_Lock)
			{
				var hash = _Comparer.GetHashCode(item);
				if (!_Buckets.TryGetValue(hash, out var bucket))
					_Buckets.Add(hash, bucket = new List<WeakReference<T>>());

				bucket.RemoveAll(r => !r.TryGetTarget(out _));
				foreach (var reference in bucket)
				{
					if (reference.TryGetTarget(out var existing) && _Comparer.Equals(existing, item))
						return existing;
				}

				bucket.Add(new WeakReference<T>(item));
				return item;
			}
		}
	}

	/// <summary>
	/// Keeps one item per key, the key taken from the item by a key selector.
	/// </summary>
	public class InternList<TKey, T> where T : class
	{
		private readonly Dictionary<TKey, WeakReference<T>> _Items = new Dictionary<TKey, WeakReference<T>>();
		private readonly Func<T, TKey> _KeySelector;
		private readonly object _Lock = new object();

		public InternList(Func<T, TKey> keySelector)
		{
			_KeySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
		}

		public T Intern(T item)
		{
			if (item == null)
				return null;

			lock (_Lock)
			{
				var key = _KeySelector(item);
				if (_Items.TryGetValue(key, out var reference) && reference.TryGetTarget(out var existing))
					return existing;

				_Items[key] = new WeakReference<T>(item);
				return item;
			}
		}

		public IList<T> Intern(IEnumerable<T> items)
		{
			var result = new List<T>();
			foreach (var item in items)
				result.Add(Intern(item));

			return result;
		}

		/// <summary>
		/// Finds the interned item with the key of <paramref name="probe"/>.
		/// </summary>
		public bool TryFindInternedEntry(T probe, out T existing)
		{
			lock (_Lock)
			{
				if (probe != null && _Items.TryGetValue(_KeySelector(probe), out var reference) && reference.TryGetTarget(out existing))
					return true;
			}

			existing = null;
			return false;
		}
	}
}
