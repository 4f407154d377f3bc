/*
 * Helpers that ask a search-criteria manager whether a data source or selector maps to an AMS
 * layer, and that switch the aggregated-measurements flag on a page's base search criteria.
 */
using System;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public static class SearchCriteriaManagerExtensions
    {
        public static bool IsAms(this ISearchCriteriaManager searchCriteriaManager, IDataBindingSource dataBindingSource)
        {
            return searchCriteriaManager.GetAmsLayer(dataBindingSource.SearchCriteriaSelector) != null;
        }

        public static bool IsDefaultLayer(this SearchCriteriaSelector searchCriteriaSelector, ISearchCriteriaManager searchCriteriaManager)
        {
            // An empty AmsID returns true at once, without asking the manager for a layer.
            return searchCriteriaSelector.AmsID == AmsID.Empty || searchCriteriaManager.GetAmsLayer(searchCriteriaSelector) == null;
        }

        public static bool SetIsShowingAggregatedMeasurements(this ISearchCriteriaManager searchCriteriaManager, Page page, bool value)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            SearchCriteriaDescription retVal = searchCriteriaManager.GetBaseSearchCriteria(page);
            // Returns false and stores nothing when the flag already has the requested value.
            if (Equals(retVal.AggregationMeasurementsSettings.IsActive, value))
                return false;

            // The flag is changed on a clone, leaving the object returned by GetBaseSearchCriteria
            // untouched until SetSearchCriteria stores the clone.
            SearchCriteriaDescription searchCriteriaDescription = InMemorySnapshot.Clone(retVal);
            searchCriteriaDescription.AggregationMeasurementsSettings.IsActive = value;
            searchCriteriaManager.SetSearchCriteria(page, searchCriteriaDescription);
            return true;
        }
    }
}
