// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.SlimList: a list for few items. This
// stand-in is the ordinary list.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class SlimList<T> : List<T>
	{
		public SlimList()
		{
		}

		public SlimList(IEnumerable<T> items)
			: base(items)
		{
		}
	}
}
