// Stand-in for the outside class GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities: builds a list typed by the
// items it holds, so a drop target can test what kind of items are dragged.
using System;
using System.Collections;
using System.Linq;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
	public static class TypeUtilities
	{
		/// <summary>A List&lt;T&gt; of the items, T being the most derived type that all items share.</summary>
		public static IEnumerable CreateDynamicallyTypedList(IEnumerable source)
		{
			var items = source.Cast<object>().ToArray();
			var type = GetCommonBaseClass(items.Select(i => i?.GetType()).Where(t => t != null).ToArray());
			var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
			foreach (var item in items)
				list.Add(item);

			return list;
		}

		private static Type GetCommonBaseClass(Type[] types)
		{
			if (types.Length == 0)
				return typeof(object);

			var result = types[0];
			foreach (var type in types.Skip(1))
			{
				while (!result.IsAssignableFrom(type))
					result = result.BaseType ?? typeof(object);
			}

			return result;
		}
	}
}
