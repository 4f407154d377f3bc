// Stand-in for the data-service client library: how measurements of several parts are merged.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum MeasurementMergeCondition
	{
		None,
		MeasurementsInAtLeastTwoParts,
		MeasurementsInAllParts,

		/// <summary>Measurements whose merge attribute values are equal are merged, with no further condition.</summary>
		SameAttributeValue = None,
		/// <summary>Merged by the part serial; the stand-in merges these like <see cref="None"/>.</summary>
		SamePartSerial
	}
}
