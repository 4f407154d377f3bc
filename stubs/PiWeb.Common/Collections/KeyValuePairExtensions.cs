// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.KeyValuePairExtensions: lets callers on
// .NET Framework 4.8 (whose KeyValuePair has no Deconstruct) write foreach (var (key, value) in dictionary).
// (for the deconstructing loops over dictionaries in part 006)
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class KeyValuePairExtensions
	{
		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}
}
