using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Orders elements by their place in the stacking order of their parent container, bottom first; an element
	/// without a parent container comes before all others.
	/// </summary>
	public class ZOrderComparer : IComparer<Element>
	{
		public int Compare(Element x, Element y)
		{
			return GetZIndex(x).CompareTo(GetZIndex(y));
		}

		private static int GetZIndex(Element element)
		{
			return element?.Parent is Container container ? container.Children.IndexOf(element) : -1;
		}
	}
}
