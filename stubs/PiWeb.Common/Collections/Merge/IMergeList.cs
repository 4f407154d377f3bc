// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.IMergeList: shows several lists (for
// instance the same property of several selected objects) as one, and applies changes to all of them.
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public interface IMergeList<T> : IEnumerable<IMergeListEntry<T>>
	{
		/// <summary>
		/// Raised when the entries were built anew (<see cref="ListChangedType.Reset"/>).
		/// </summary>
		event ListChangedEventHandler ListChanged;

		int Count { get; }

		IMergeListEntry<T> this[int index] { get; }

		/// <summary>
		/// Builds the entries from the elements of <paramref name="editors"/>, in the order in which they are first found.
		/// </summary>
		void Refresh(IEnumerable<IElementEditor<T>> editors);

		/// <summary>
		/// The elements of the entry, one per list that holds it.
		/// </summary>
		IEnumerable<T> GetElements(IMergeListEntry<T> entry);

		bool EntryExistsInAllLists(IMergeListEntry<T> entry);

		/// <summary>
		/// Adds <paramref name="element"/> to every list.
		/// </summary>
		void Add(T element);

		/// <summary>
		/// Adds the element of <paramref name="entry"/> to every list that does not hold it.
		/// </summary>
		void AddIfNotExists(IMergeListEntry<T> entry);

		/// <summary>
		/// Replaces the elements of <paramref name="entry"/> in all lists by <paramref name="element"/>.
		/// </summary>
		void Replace(IMergeListEntry<T> entry, T element);

		/// <summary>
		/// Removes the elements of <paramref name="entry"/> from all lists.
		/// </summary>
		void Remove(IMergeListEntry<T> entry);

		/// <summary>
		/// Moves <paramref name="entry"/> to position <paramref name="index"/> of the merge list, and its elements to the
		/// matching positions of the lists.
		/// </summary>
		void Move(IMergeListEntry<T> entry, int index);
	}
}
