// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.InsertionOrderedDictionary: a dictionary that
// lists its entries in the order in which their keys were first added.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class InsertionOrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _Dictionary;
		private readonly List<TKey> _Keys = new List<TKey>();

		public InsertionOrderedDictionary()
			: this(null)
		{
		}

		public InsertionOrderedDictionary(IEqualityComparer<TKey> comparer)
		{
			_Dictionary = new Dictionary<TKey, TValue>(comparer ?? EqualityComparer<TKey>.Default);
		}

		public int Count => _Keys.Count;

		public bool IsReadOnly => false;

		public ICollection<TKey> Keys => _Keys.AsReadOnly();

		public ICollection<TValue> Values => _Keys.Select(k => _Dictionary[k]).ToList();

		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

		public TValue this[TKey key]
		{
			get => _Dictionary[key];
			set
			{
				if (!_Dictionary.ContainsKey(key))
					_Keys.Add(key);

				_Dictionary[key] = value;
			}
		}

		public void Add(TKey key, TValue value)
		{
			_Dictionary.Add(key, value);
			_Keys.Add(key);
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		public bool ContainsKey(TKey key)
		{
			return _Dictionary.ContainsKey(key);
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return _Dictionary.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _Dictionary.TryGetValue(key, out value);
		}

		public bool Remove(TKey key)
		{
			if (!_Dictionary.Remove(key))
				return false;

			_Keys.RemoveAt(_Keys.FindIndex(k => _Dictionary.Comparer.Equals(k, key)));
			return true;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return Contains(item) && Remove(item.Key);
		}

		public void Clear()
		{
			_Dictionary.Clear();
			_Keys.Clear();
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (var pair in this)
				array[arrayIndex++] = pair;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _Keys.Select(k => new KeyValuePair<TKey, TValue>(k, _Dictionary[k])).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
