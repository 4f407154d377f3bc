/*
 * Selects pages that have measured data, warnings or errors, the latter two optionally for the
 * last measurement only.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public enum MeasuredDataPageSelector {
		PagesWithMeasData,
		PagesWithWarnings,
		PagesWithWarningsLastMeasurement,
		PagesWithErrors,
		PagesWithErrorsLastMeasurement
	}
}
