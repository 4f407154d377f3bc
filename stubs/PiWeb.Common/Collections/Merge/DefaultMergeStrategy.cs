// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge.DefaultMergeStrategy: merges elements
// that are equal by a comparer (by default their own equality).
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge
{
	public class DefaultMergeStrategy<T> : IMergeStrategy<T>
	{
		public DefaultMergeStrategy(IEqualityComparer<T> comparer = null, bool allowDuplicates = false)
		{
			Comparer = comparer ?? EqualityComparer<T>.Default;
			AllowDuplicates = allowDuplicates;
		}

		public IEqualityComparer<T> Comparer { get; }

		public bool AllowDuplicates { get; }
	}
}
