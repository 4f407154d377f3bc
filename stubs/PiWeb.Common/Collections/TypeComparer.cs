// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.TypeComparer: counts objects as equal when they
// are of the same runtime type.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public sealed class TypeComparer<T> : IEqualityComparer<T>
	{
		public bool Equals(T x, T y)
		{
			return x?.GetType() == y?.GetType();
		}

		public int GetHashCode(T obj)
		{
			return obj?.GetType().GetHashCode() ?? 0;
		}
	}
}
