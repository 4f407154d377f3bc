/*
 * Returns the sort mode for the sample values of the attribute with the given key.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls {
	public interface ISampleValueSortInfo {
		SampleValuesSortMode GetSampleValuesSortMode(ushort key);
	}
}
