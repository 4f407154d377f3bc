/*
 * Logs the filter attributes of a measurement search.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface ISearchCriteriaLogger {
		void LogSearchCriteria(MeasurementFilterAttributes filter);
	}
}
