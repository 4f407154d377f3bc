using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	/// <summary>
	/// Cache of data built for elements, one entry per element and page. Reports update pages
	/// in the background, so all access is locked.
	/// </summary>
	/// <typeparam name="T">The type of the cached data.</typeparam>
	public sealed class PageDataCache<T>
	{
		private readonly Dictionary<CompoundLinkID, T> _Data = new Dictionary<CompoundLinkID, T>();
		private readonly object _Lock = new object();

		/// <summary>
		/// Sets the data of an element, replacing what was cached for it before.
		/// </summary>
		public T this[CompoundLinkID id]
		{
			set
			{
				lock (_Lock)
				{
					_Data[id] = value;
				}
			}
		}

		public bool TryGetPageData(CompoundLinkID id, out T data)
		{
			lock (_Lock)
			{
				return _Data.TryGetValue(id, out data);
			}
		}

		public bool Remove(CompoundLinkID id)
		{
			lock (_Lock)
			{
				return _Data.Remove(id);
			}
		}

		/// <summary>
		/// Removes the data of all elements that stand on one of the pages.
		/// </summary>
		public void RemoveAllDataOfPages(IEnumerable<PageID> pageIds)
		{
			if (pageIds == null)
				return;

			lock (_Lock)
			{
				var pages = new HashSet<PageID>(pageIds);
				foreach (var id in _Data.Keys.Where(k => pages.Contains(k.PageID)).ToArray())
				{
					_Data.Remove(id);
				}
			}
		}

		public void Clear()
		{
			lock (_Lock)
			{
				_Data.Clear();
			}
		}
	}
}
