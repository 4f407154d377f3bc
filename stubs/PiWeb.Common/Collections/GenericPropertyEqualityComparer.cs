// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.GenericPropertyEqualityComparer: compares
// objects by one of their properties (e.g. their uuid).
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public sealed class GenericPropertyEqualityComparer<T, TProperty> : IEqualityComparer<T>
	{
		private readonly Func<T, TProperty> _Property;

		public GenericPropertyEqualityComparer(Func<T, TProperty> property)
		{
			_Property = property ?? throw new ArgumentNullException(nameof(property));
		}

		public bool Equals(T x, T y)
		{
			if (x == null || y == null)
				return x == null && y == null;

			return EqualityComparer<TProperty>.Default.Equals(_Property(x), _Property(y));
		}

		public int GetHashCode(T obj)
		{
			return obj == null ? 0 : EqualityComparer<TProperty>.Default.GetHashCode(_Property(obj));
		}
	}
}
