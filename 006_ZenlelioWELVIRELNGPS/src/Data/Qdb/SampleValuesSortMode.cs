/*
 * Sample values are left unsorted, or sorted ascending or descending.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public enum SampleValuesSortMode {
		Unsorted,
		Ascending,
		Descending
	}
}
