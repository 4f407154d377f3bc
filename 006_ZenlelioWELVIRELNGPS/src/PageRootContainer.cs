/*
 * Root container of a page that always reports itself as pinned, ignores attempts to unpin it, and
 * gets its page and page layout only when SetPage is called.
 */
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Layout;

namespace Zenlelio.WELVIREL.NGPS
{
	public class PageRootContainer : Container
	{
		public PageRootContainer( ILayoutProvider layoutProvider )
			: base( layoutProvider )
		{
			SupportsHyperRefs = false;
		}

		Page _Page;

		public override Page Page => this._Page;


		public override bool Pinned
		{
			get => true;
			set { }
		}


		public void SetPage( Page page )
		{
			this._Page = page;
			SetLayout( new PageLayout( page, this ) );
		}
	}
}
