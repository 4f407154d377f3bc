// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.IMergeStrategy: decides which
// elements of different lists a merge list shows as one entry.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public interface IMergeStrategy<T>
	{
		/// <summary>
		/// Elements that are equal by this comparer form one entry.
		/// </summary>
		IEqualityComparer<T> Comparer { get; }

		/// <summary>
		/// When set, equal elements of one list form entries of their own (the n-th of each list together); otherwise
		/// they fold into one entry.
		/// </summary>
		bool AllowDuplicates { get; }
	}
}
