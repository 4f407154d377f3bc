/*
 * Has no parameters and returns a page, so callers can fetch the currently selected one when they
 * need it.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls {
	public delegate Page SelectedPageHandler();
}
