/*
 * Report.UpdatePage sets Cancelled, HasData or Error. OnPageUpdateRequested skips pages that
 * already have HasData unless the update is forced.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public enum PageDataState {
		NeedsData,
		Cancelled,
		HasData,
		Error
	}
}
