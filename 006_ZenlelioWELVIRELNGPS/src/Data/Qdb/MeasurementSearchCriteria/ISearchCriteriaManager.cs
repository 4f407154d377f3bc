/*
 * Manages which measurement search criteria apply to each page. Criteria can be set globally or
 * per page, and SearchCriteriaMode decides whether per-page criteria are used or only the global
 * ones. Selectors can be resolved to their search criteria and to their AMS layer. Changes are
 * reported through SearchCriteriaChanged and property change notifications, and a saved state can
 * be restored.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using Zenlelio.WELVIREL.NGPS.Globals;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface ISearchCriteriaManager : INotifyPropertyChanged
    {
        event System.EventHandler<SearchCriteriaChangedEventArgs> SearchCriteriaChanged;

        SearchCriteriaMode SearchCriteriaMode { get; set; }
        IEnumerable<AmsLayer> GetAvailableAmsLayers(Page page);
        void SetAvailableAmsLayers(Page page, params AmsLayer[] layer);
        SearchCriteriaSelector[] GetAllSearchCriteriaSelectors(Page page);
        /// <summary>
        /// The layer is optional and defaults to null.
        /// </summary>
        void SetSearchCriteria(Page page, SearchCriteriaDescription criteria, AmsLayer layer = null);
        void SetGlobalSearchCriteria(SearchCriteriaDescription criteria, AmsLayer layer = null);
        SearchCriterion GetPerPageSearchCriterion(Page page);
        SearchCriterion GetSearchCriterion(Page page);
        void SetSearchCriterion(Page page, SearchCriterion criterion);
        void SetPerPageSearchCriterion(Page page, SearchCriterion criterion);
        void SetGlobalSearchCriterion(SearchCriterion criterion);
        void SetPrimaryMeasurementKey(Page page, PrimaryMeasurementKeySettings settings, bool applyToAllPages);
        SearchCriteriaDescription GetBaseSearchCriteria(Page page);
        SearchCriteriaDescription GetSearchCriteria(SearchCriteriaSelector selector);
        /// <summary>
        /// Kept apart from GetSearchCriteria; IEditMeasurementServiceDependencies requires its
        /// default measurement view setup to end in the same state as this method's result.
        /// </summary>
        SearchCriteriaDescription GetResultingSearchCriteria(SearchCriteriaSelector selector);
        AmsLayer GetAmsLayer(SearchCriteriaSelector searchCriteriaSelector);
        void RestoreSavedState();
    }
}
