/*
 * Zoom choices for the page viewer: default, to width, to height, or fit.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls {
	public enum PageViewerZoomType {
		Default,
		ToWidth,
		ToHeight,
		Fit
	}
}
