// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Collections.IMultiDictionary: a dictionary that holds
// several values per key.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public interface IMultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		/// <summary>
		/// The number of key/value pairs.
		/// </summary>
		int Count { get; }

		ICollection<TKey> Keys { get; }

		/// <summary>
		/// All values of all keys.
		/// </summary>
		IEnumerable<TValue> Values { get; }

		/// <summary>
		/// Every key with the list of its values.
		/// </summary>
		IEnumerable<KeyValuePair<TKey, List<TValue>>> KeyValues { get; }

		IList<TValue> this[TKey key] { get; }

		bool ContainsKey(TKey key);

		bool TryGetValue(TKey key, out IList<TValue> values);
	}
}
