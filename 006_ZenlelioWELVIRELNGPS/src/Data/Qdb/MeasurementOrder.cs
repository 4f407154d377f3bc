/*
 * Measurements are ordered either by selection or by sorting.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
  public enum MeasurementOrder {
		Selection,
		Sorting
	}
}
