/*
 * Given search criteria and a flag to force searching by part, returns simple measurements.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public delegate SimpleMeasurement[] MeasurementHandler(MeasurementFilterAttributes criteria, bool forceSearchByPart);
}
