// Stand-in for a helper of the outside namespace Zenlelio.WELVIREL.PiWeb.Common.Util: applies an action to an object
// in the middle of an expression.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public static class ObjectExtensions
	{
		/// <summary>Runs <paramref name="action"/> on <paramref name="item"/> and returns the item.</summary>
		public static T With<T>(this T item, Action<T> action) where T : class
		{
			if (item != null)
				action(item);
			return item;
		}

		/// <summary>Runs <paramref name="action"/> on <paramref name="item"/> when it is not null (for example the result of an <c>as</c> cast).</summary>
		public static void If<T>(this T item, Action<T> action) where T : class
		{
			if (item != null)
				action(item);
		}
	}
}
