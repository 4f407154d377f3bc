using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// The pages the user has flagged in a report, kept by page ID so a page stays flagged while
	/// the collection is filtered or re-sorted.
	/// </summary>
	public class FlaggedPages
	{
		private readonly HashSet<PageID> _Pages = new HashSet<PageID>();

		public bool HasFlaggedPages
		{
			get
			{
				lock (_Pages)
					return _Pages.Count > 0;
			}
		}

		public bool IsFlagged(Page page)
		{
			if (page == null)
				return false;

			lock (_Pages)
				return _Pages.Contains(page.ID);
		}
	}
}
