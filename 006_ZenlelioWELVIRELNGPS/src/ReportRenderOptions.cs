/*
 * The target Report.Render draws a page for: none, display, printer or thumbnail.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public enum ReportRenderOptions {
		None,
		Display,
		Printer,
		Thumbnail
	}
}
