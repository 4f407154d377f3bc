// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.MultiDictionary: a dictionary that holds
// several values per key, in the order they were added. As a collection it is the sequence of its key/value pairs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class MultiDictionary<TKey, TValue> : IMultiDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>
	{
		#region members

		private readonly Dictionary<TKey, List<TValue>> _Dictionary;
		private int _Count;

		#endregion

		#region constructors

		public MultiDictionary()
			: this(null)
		{
		}

		public MultiDictionary(IEqualityComparer<TKey> comparer)
		{
			_Dictionary = new Dictionary<TKey, List<TValue>>(comparer ?? EqualityComparer<TKey>.Default);
		}

		#endregion

		#region properties

		public int Count => _Count;

		public bool IsReadOnly => false;

		public ICollection<TKey> Keys => _Dictionary.Keys;

		public IEnumerable<TValue> Values => _Dictionary.Values.SelectMany(list => list);

		public IEnumerable<KeyValuePair<TKey, List<TValue>>> KeyValues => _Dictionary;

		/// <summary>
		/// The values of <paramref name="key"/>; an empty list for an unknown key.
		/// </summary>
		public IList<TValue> this[TKey key] => _Dictionary.TryGetValue(key, out var list) ? (IList<TValue>)list : Array.Empty<TValue>();

		#endregion

		#region methods

		public void Add(TKey key, TValue value)
		{
			if (!_Dictionary.TryGetValue(key, out var list))
				_Dictionary.Add(key, list = new List<TValue>());

			list.Add(value);
			_Count++;
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		public void AddRange(TKey key, IEnumerable<TValue> values)
		{
			foreach (var value in values)
				Add(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return _Dictionary.ContainsKey(key);
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return _Dictionary.TryGetValue(item.Key, out var list) && list.Contains(item.Value);
		}

		public bool TryGetValue(TKey key, out IList<TValue> values)
		{
			if (_Dictionary.TryGetValue(key, out var list))
			{
				values = list;
				return true;
			}

			values = null;
			return false;
		}

		/// <summary>
		/// Removes one value of a key; the key goes when its last value goes.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			if (!_Dictionary.TryGetValue(item.Key, out var list) || !list.Remove(item.Value))
				return false;

			_Count--;
			if (list.Count == 0)
				_Dictionary.Remove(item.Key);

			return true;
		}

		public bool Remove(TKey key, TValue value)
		{
			return Remove(new KeyValuePair<TKey, TValue>(key, value));
		}

		/// <summary>
		/// Removes a key with all its values.
		/// </summary>
		public bool RemoveAll(TKey key)
		{
			if (!_Dictionary.TryGetValue(key, out var list))
				return false;

			_Count -= list.Count;
			return _Dictionary.Remove(key);
		}

		public void Clear()
		{
			_Dictionary.Clear();
			_Count = 0;
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (var pair in this)
				array[arrayIndex++] = pair;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			foreach (var entry in _Dictionary)
			{
				foreach (var value in entry.Value)
					yield return new KeyValuePair<TKey, TValue>(entry.Key, value);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
