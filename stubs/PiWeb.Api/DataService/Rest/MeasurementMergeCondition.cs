// Stand-in for the data-service client library: how measurements of several parts are merged.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum MeasurementMergeCondition
	{
		None,
		MeasurementsInAtLeastTwoParts,
		MeasurementsInAllParts
	}
}
