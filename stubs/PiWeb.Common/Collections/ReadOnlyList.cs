// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.ReadOnlyList: a list that cannot be changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public sealed class ReadOnlyList<T> : IList<T>, IReadOnlyList<T>
	{
		#region members

		private readonly IList<T> _Items;

		#endregion

		#region constructors

		public ReadOnlyList()
		{
			_Items = Array.Empty<T>();
		}

		/// <summary>
		/// Creates a list holding a copy of <paramref name="items"/>.
		/// </summary>
		public ReadOnlyList(IEnumerable<T> items)
		{
			_Items = items?.ToArray() ?? Array.Empty<T>();
		}

		public ReadOnlyList(params T[] items)
			: this((IEnumerable<T>)items)
		{
		}

		private ReadOnlyList(IList<T> items, bool wrap)
		{
			_Items = items;
		}

		#endregion

		#region properties

		public int Count => _Items.Count;

		public bool IsReadOnly => true;

		public T this[int index]
		{
			get => _Items[index];
			set => throw new NotSupportedException();
		}

		#endregion

		#region methods

		/// <summary>
		/// Wraps <paramref name="items"/> without copying it; the caller must not change the list afterwards.
		/// </summary>
		public static ReadOnlyList<T> Adapter(IList<T> items)
		{
			return new ReadOnlyList<T>(items ?? Array.Empty<T>(), true);
		}

		public bool Contains(T item)
		{
			return _Items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return _Items.IndexOf(item);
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

		void ICollection<T>.Add(T item) => throw new NotSupportedException();

		void ICollection<T>.Clear() => throw new NotSupportedException();

		bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

		void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

		void IList<T>.RemoveAt(int index) => throw new NotSupportedException();

		#endregion
	}
}
