// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.IMergeListEntry: one entry of a
// merge list, standing for equal elements of several lists.
namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public interface IMergeListEntry<T>
	{
		/// <summary>
		/// The element of the first list that holds the entry.
		/// </summary>
		T Element { get; }
	}
}
