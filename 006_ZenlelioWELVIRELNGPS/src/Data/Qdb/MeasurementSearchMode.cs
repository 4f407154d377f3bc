/*
 * Searches the current part only, its children, or deeply.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public enum MeasurementSearchMode {
		Current,
		Children,
		Deep
	}
}
