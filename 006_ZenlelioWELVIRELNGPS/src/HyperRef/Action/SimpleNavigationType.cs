/*
 * Page navigation steps and back or forward moves through history.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	public enum SimpleNavigationType
	{
		NextPage,
		PreviousPage,
		FirstPage,
		LastPage,
		HistoryBack,
		HistoryForward,
		HistoryReportBack,
		HistoryReportForward
	}
}
