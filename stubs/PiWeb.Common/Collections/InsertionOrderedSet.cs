// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.InsertionOrderedSet: a set of distinct items
// that keeps the order in which they were first added.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class InsertionOrderedSet<T> : ICollection<T>, IReadOnlyCollection<T>
	{
		private readonly HashSet<T> _Set;
		private readonly List<T> _Items = new List<T>();

		public InsertionOrderedSet()
			: this(null)
		{
		}

		public InsertionOrderedSet(IEqualityComparer<T> comparer)
		{
			_Set = new HashSet<T>(comparer ?? EqualityComparer<T>.Default);
		}

		public int Count => _Items.Count;

		public bool IsReadOnly => false;

		public bool Add(T item)
		{
			if (!_Set.Add(item))
				return false;

			_Items.Add(item);
			return true;
		}

		void ICollection<T>.Add(T item)
		{
			Add(item);
		}

		public void UnionWith(IEnumerable<T> items)
		{
			foreach (var item in items)
				Add(item);
		}

		public bool Remove(T item)
		{
			if (!_Set.Remove(item))
				return false;

			_Items.RemoveAt(_Items.FindIndex(i => _Set.Comparer.Equals(i, item)));
			return true;
		}

		public bool Contains(T item)
		{
			return _Set.Contains(item);
		}

		public void Clear()
		{
			_Set.Clear();
			_Items.Clear();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_Items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
