/*
 * Returns the UUIDs of the parts that match the given search criteria.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface IPartUuidFetcher {
		Guid[] FetchPartUuids(SearchCriteriaSelector searchCriteriaSelector);
	}
}
