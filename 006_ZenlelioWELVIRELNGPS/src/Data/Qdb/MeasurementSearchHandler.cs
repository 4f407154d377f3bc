using System;
using System.Diagnostics;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    /// <summary>
    /// Handles the actual fetching of a measurements based on a search criteria.
    /// </summary>
    public class MeasurementSearchHandler
    {
        public static readonly ILog SearchHandlerLog = LogManager.GetLogger("SearchHandler");
        private readonly IMeasurementFetcher _MeasurementFetcher;
        private readonly IPartUuidFetcher _PartUuidFetcher;
        private readonly SearchCriteriaDescription _SearchCriteriaDescription;
        private readonly ISearchCriteriaLogger _SearchCriteriaLogger;

        public MeasurementSearchHandler(IMeasurementFetcher measurementFetcher, IPartUuidFetcher partUuidFetcher, SearchCriteriaDescription searchCriteriaDescription, ISearchCriteriaLogger searchCriteriaLogger = null)
        {
            _MeasurementFetcher = measurementFetcher ?? throw new ArgumentNullException(nameof(measurementFetcher));
            _PartUuidFetcher = partUuidFetcher ?? throw new ArgumentNullException(nameof(partUuidFetcher));
            _SearchCriteriaDescription = searchCriteriaDescription ?? throw new ArgumentNullException(nameof(searchCriteriaDescription));
            _SearchCriteriaLogger = searchCriteriaLogger;
        }

        /// <summary>
        /// Searches the measurements based on the search criteria given.
        /// </summary>
        /// <param name="searchCriteriaSelector">The search criteria according which to search the measurements.</param>
        /// <param name="filter">The filter which defines which additional conditions as well as which characteristics and attributes shall be loaded.</param>
        /// <param name="forceSearchByPart">true if forced searching measurements by part should be enabled.</param>
        /// <returns>The measurements which have been found.</returns>
        /// <exception cref="ArgumentNullException">
        /// searchCriteriaSelector
        /// or
        /// filter
        /// </exception>
        public SimpleMeasurement[] SearchMeasurements(SearchCriteriaSelector searchCriteriaSelector, MeasurementFilterAttributes filter, bool forceSearchByPart)
        {
            if (searchCriteriaSelector is null)
            {
                throw new ArgumentNullException(nameof(searchCriteriaSelector));
            }
            if (filter is null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // Part lookup and aggregation selection apply only when no measurement uuids are
            // given; an explicit uuid list is sent unchanged.
            if (filter.MeasurementUuids is null || filter.MeasurementUuids.Length == 0)
            {
                if (filter.PartUuids is null || filter.PartUuids.Length == 0)
                {
                    // Evaluate filter PartUuids function (by Uuid and Name)
                    filter.PartUuids = _PartUuidFetcher.FetchPartUuids(searchCriteriaSelector);
                }

                // Overwrites any aggregation setting already on the filter.
                filter.AggregationMeasurements = _SearchCriteriaDescription.AggregationMeasurementsSettings.IsActive
                    ? AggregationMeasurementSelection.AggregationOnly
                    : AggregationMeasurementSelection.ExcludeAggregation;
            }

            // The LastN strategy always searches per part, whatever forceSearchByPart says.
            var searchByPart = forceSearchByPart || _SearchCriteriaDescription.SearchStrategy == MeasurementSearchStrategy.LastN;

            // The logger is optional; the filter is logged after the part and aggregation changes
            // above.
            _SearchCriteriaLogger?.LogSearchCriteria(filter);
            var totalSearchTime = Stopwatch.StartNew();
            
            try
            {
                var result = _MeasurementFetcher.FetchMeasurements(filter, searchByPart);
                SearchHandlerLog.DebugFormat($"Got {result.Length} measurements in {totalSearchTime.ElapsedMilliseconds} ms.");
                return result;
            }
            catch (Exception ex)
            {
                SearchHandlerLog.Error("An error occurred while fetching measurements: " + Environment.NewLine + ex.Message, ex);
                // The error is logged and then rethrown with its original stack, so callers still
                // see the failure.
                throw;
            }
        }
    }
}
