// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.SlimDictionary: a dictionary for few entries.
// This stand-in is the ordinary dictionary.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class SlimDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public SlimDictionary()
		{
		}

		public SlimDictionary(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}
	}
}
