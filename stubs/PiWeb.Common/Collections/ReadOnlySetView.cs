// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.ReadOnlySetView: a read-only view of a set.
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class ReadOnlySetView<T> : IReadOnlyCollection<T>
	{
		private readonly ISet<T> _Set;

		public ReadOnlySetView(ISet<T> set)
		{
			_Set = set ?? new HashSet<T>();
		}

		public int Count => _Set.Count;

		public bool Contains(T item)
		{
			return _Set.Contains(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _Set.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
