/*
 * Report.ThumbnailUpdated passes the page whose thumbnail was rendered or became outdated.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public delegate void ThumbnailEventHandler(Page page);
}
