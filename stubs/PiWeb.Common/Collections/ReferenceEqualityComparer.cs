// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.ReferenceEqualityComparer: compares objects by
// identity.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
	{
		public static readonly ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

		public bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
