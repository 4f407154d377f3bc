// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.SortedList: a list that keeps its items in
// their natural order (IComparable, or a given comparer); equal items keep the order in which they were added.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class SortedList<T> : ICollection<T>, IReadOnlyList<T>
	{
		private readonly List<T> _Items = new List<T>();
		private readonly IComparer<T> _Comparer;

		public SortedList()
			: this((IComparer<T>)null)
		{
		}

		public SortedList(IComparer<T> comparer)
		{
			_Comparer = comparer ?? Comparer<T>.Default;
		}

		public SortedList(IEnumerable<T> items)
			: this((IComparer<T>)null)
		{
			AddRange(items);
		}

		public int Count => _Items.Count;

		public bool IsReadOnly => false;

		public T this[int index] => _Items[index];

		public void Add(T item)
		{
			var index = _Items.Count;
			while (index > 0 && _Comparer.Compare(_Items[index - 1], item) > 0)
				index--;

			_Items.Insert(index, item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			if (items == null)
				return;

			foreach (var item in items)
				Add(item);
		}

		public bool Remove(T item)
		{
			return _Items.Remove(item);
		}

		public bool Contains(T item)
		{
			return _Items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return _Items.IndexOf(item);
		}

		public void Clear()
		{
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
