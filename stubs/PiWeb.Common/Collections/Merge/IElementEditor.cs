// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.IElementEditor: one of the lists
// that a merge list shows together, with the changes the merge list makes to it.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public interface IElementEditor<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; set; }

		void Add(T element);

		void RemoveAt(int index);

		void Move(int oldIndex, int newIndex);
	}
}
