// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.BidiDictionary: a one-to-one map that can be
// looked up from both sides.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class BidiDictionary<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, TSecond>>
	{
		private readonly Dictionary<TFirst, TSecond> _Forward = new Dictionary<TFirst, TSecond>();
		private readonly Dictionary<TSecond, TFirst> _Backward = new Dictionary<TSecond, TFirst>();

		public int Count => _Forward.Count;

		/// <summary>
		/// Maps <paramref name="first"/> and <paramref name="second"/> to each other, replacing their former partners.
		/// </summary>
		public void Add(TFirst first, TSecond second)
		{
			Remove(first);
			Remove(second);
			_Forward[first] = second;
			if (second != null)
				_Backward[second] = first;
		}

		public bool TryGetValue(TFirst first, out TSecond second)
		{
			return _Forward.TryGetValue(first, out second);
		}

		public bool TryGetKey(TSecond second, out TFirst first)
		{
			if (second == null)
			{
				first = default(TFirst);
				return false;
			}

			return _Backward.TryGetValue(second, out first);
		}

		public bool Remove(TFirst first)
		{
			if (first == null || !_Forward.TryGetValue(first, out var second))
				return false;

			_Forward.Remove(first);
			if (second != null)
				_Backward.Remove(second);
			return true;
		}

		public bool Remove(TSecond second)
		{
			if (second == null || !_Backward.TryGetValue(second, out var first))
				return false;

			_Backward.Remove(second);
			_Forward.Remove(first);
			return true;
		}

		public void Clear()
		{
			_Forward.Clear();
			_Backward.Clear();
		}

		public IEnumerator<KeyValuePair<TFirst, TSecond>> GetEnumerator()
		{
			return _Forward.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
