// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.HashSetDictionary: a dictionary that holds a
// set of distinct values per key. As a collection it is the sequence of its key/value pairs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class HashSetDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly Dictionary<TKey, HashSet<TValue>> _Dictionary = new Dictionary<TKey, HashSet<TValue>>();

		/// <summary>
		/// The number of key/value pairs.
		/// </summary>
		public int Count => _Dictionary.Values.Sum(set => set.Count);

		public ICollection<TKey> Keys => _Dictionary.Keys;

		/// <summary>
		/// The values of <paramref name="key"/>; an empty set for an unknown key.
		/// </summary>
		public ISet<TValue> this[TKey key] => _Dictionary.TryGetValue(key, out var set) ? set : new HashSet<TValue>();

		/// <summary>
		/// Adds <paramref name="value"/> to the values of <paramref name="key"/>; returns <see langword="false"/> when it was there.
		/// </summary>
		public bool Add(TKey key, TValue value)
		{
			if (!_Dictionary.TryGetValue(key, out var set))
				_Dictionary.Add(key, set = new HashSet<TValue>());

			return set.Add(value);
		}

		public bool Remove(TKey key, TValue value)
		{
			if (!_Dictionary.TryGetValue(key, out var set) || !set.Remove(value))
				return false;

			if (set.Count == 0)
				_Dictionary.Remove(key);

			return true;
		}

		public bool ContainsKey(TKey key)
		{
			return _Dictionary.ContainsKey(key);
		}

		public void Clear()
		{
			_Dictionary.Clear();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _Dictionary.SelectMany(entry => entry.Value, (entry, value) => new KeyValuePair<TKey, TValue>(entry.Key, value)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
