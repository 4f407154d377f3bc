/*
 * Sits between callers and an ISearchCriteriaStore and hands out or replaces search criteria
 * either per base page or globally, depending on the mode kept in the dependencies object. Every
 * read and write goes through GetSearchCriterionInternal or SetSearchCriterionInternal, which map
 * a page and a mode to the store's per-page or global criterion. Changes raise
 * SearchCriteriaChanged, and mode changes also raise PropertyChanged. SaveState and
 * RestoreSavedState keep a cloned snapshot of the store together with the mode, so a series of
 * edits can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriteriaManager : ISearchCriteriaManager, INotifyPropertyChanged
    {
        #region Construction

        /// <summary>
        /// Also the only place the search criteria mode is stored. The SearchCriteriaMode property
        /// reads and writes it here.
        /// </summary>
        private readonly ISearchCriteriaDependencies _Dependencies;
        private ISearchCriteriaStore _SavedStore;
        private SearchCriteriaMode _SavedSearchCriteriaMode;

        /// <summary>
        /// _Dependencies has to be assigned before SaveState, because SaveState reads
        /// SearchCriteriaMode through it.
        /// </summary>
        public SearchCriteriaManager(ISearchCriteriaStore searchCriteriaStore, ISearchCriteriaDependencies dependencies)
        {
            _Dependencies = dependencies;

            this.SearchCriteriaStore = searchCriteriaStore;
            this.SaveState();
        }

        #endregion

        #region Properties
        
        public ISearchCriteriaStore SearchCriteriaStore { get; private set; }
        
        [Obsolete("remove this method when ISearchCriteriaStore can serialize and deserialize.")]
        public void ReplaceStore(ISearchCriteriaStore searchCriteriaStore)
        {
            SearchCriteriaStore = searchCriteriaStore;
            this.SaveState();
        }

        /// <summary>
        /// AMS descriptions go to the given layer and must refer to the page criteria currently
        /// active for the page. Any other description replaces the criterion's base description.
        /// </summary>
        private void SetAmsSearchCriteriaOrPageSearchCriteria(Page page, AmsLayer amsLayer, SearchCriterion criterion, SearchCriteriaDescription criteria)
        {
            if (criteria is AmsSearchCriteriaDescription amsCriteria)
            {
                if (amsLayer == null)
                    throw new InvalidOperationException("Cannot set ams criteria if there is no active ams layer.");

                if (amsCriteria.PageCriteria != GetSearchCriterionInternal(page, SearchCriteriaMode).BaseSearchCriteriaDescription)
                    throw new InvalidOperationException("Cannot set ams criteria that has a different page criteria than the active page criteria.");

                criterion.SetAmsSearchCriteriaDescription(amsLayer, amsCriteria);
            }
            else
            {
                criterion.SetSearchCriteriaDescription(criteria);
            }
        }

        /// <summary>
        /// Resolves the page to its base page's ID. A null page becomes PageID.Empty, which is
        /// accepted only in global mode.
        /// </summary>
        private SearchCriterion GetSearchCriterionInternal(Page page, SearchCriteriaMode mode)
        {
            var pageID = page != null ? page.GetBasePage().ID : PageID.Empty;
            return GetSearchCriterionInternal(pageID, mode);
        }

        private SearchCriterion GetSearchCriterionInternal(PageID pageID, SearchCriteriaMode mode)
        {
            switch (mode)
            {
                // Per-page lookups create a criterion for the page if the store has none yet, so
                // reading can add entries to the store.
                case SearchCriteriaMode.UsePerPageSearchCriteria:
                    if (pageID == PageID.Empty)
                        throw new InvalidOperationException("The page cannot be null when using "
                                                            + SearchCriteriaMode.UsePerPageSearchCriteria);

                    return SearchCriteriaStore.GetOrCreateSearchCriterion(pageID);

                case SearchCriteriaMode.UseGlobalSearchCriteriaOnly:
                    return SearchCriteriaStore.GlobalSearchCriterion;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, "The search criteria mode is not supported.");
            }
        }

        /// <summary>
        /// In global mode the page is used only for the change event. In per-page mode it selects
        /// the store entry by its base page ID.
        /// </summary>
        private void SetSearchCriterionInternal(SearchCriterion criterion, SearchCriteriaMode mode, Page page = null)
        {
            switch (mode)
            {
                case SearchCriteriaMode.UsePerPageSearchCriteria:
                    if (page == null)
                        throw new InvalidOperationException("The page cannot be null when using "
                                                            + SearchCriteriaMode.UsePerPageSearchCriteria);

                    SearchCriteriaStore.SetSearchCriterion(page.GetBasePage().ID, criterion);
                    break;

                case SearchCriteriaMode.UseGlobalSearchCriteriaOnly:
                    SearchCriteriaStore.GlobalSearchCriterion = criterion;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, "The search criteria mode is not supported.");
            }

            RaiseSearchCriteriaChanged(page);
        }
        #endregion

        #region Save / Restore
        public void SaveState()
        {
            // The store is cloned here and cloned again on restore, so the snapshot stays
            // untouched and can be restored more than once.
            this._SavedStore = this.SearchCriteriaStore.Clone();
            this._SavedSearchCriteriaMode = this.SearchCriteriaMode;
        }
        
        public void RestoreSavedState()
        {
            this.SearchCriteriaStore = this._SavedStore.Clone();
            this.SearchCriteriaMode = this._SavedSearchCriteriaMode;
            // Raised without a page. Assigning SearchCriteriaMode on the line before raises its
            // own events only when the mode actually changes.
            RaiseSearchCriteriaChanged();
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region SearchCriteriaChanged Event
        public event EventHandler<SearchCriteriaChangedEventArgs> SearchCriteriaChanged;

        private void RaiseSearchCriteriaChanged(Page page = null)
        {
            this.SearchCriteriaChanged?.Invoke(this, new SearchCriteriaChangedEventArgs(this.SearchCriteriaMode, page));
        }
        #endregion

        #region AmsDescription methods
        public IEnumerable<AmsLayer> GetAvailableAmsLayers(Page page)
        {
            if (page == null)
                return Enumerable.Empty<AmsLayer>();
            // In global mode every page sees the global criterion's layers. A null page returns an
            // empty list in either mode.
            return GetSearchCriterionInternal(page, this.SearchCriteriaMode).AmsLayers;
        }

        public void SetAvailableAmsLayers(Page page, params AmsLayer[] layer)
        {
            // A null page is allowed in global mode but throws in per-page mode.
            this.GetSearchCriterionInternal(page, this.SearchCriteriaMode).SetAmsLayers(layer);
            this.RaiseSearchCriteriaChanged(page);
        }
        #endregion

        #region Search Criteria Methods

        public SearchCriteriaMode SearchCriteriaMode
        {
            get => _Dependencies.SearchCriteriaMode;
            set
            {
                // Assigning the current value does nothing and raises no event.
                if (_Dependencies.SearchCriteriaMode == value)
                    return;

                // Switching to global mode clears every per-page criterion in the store. Switching
                // back to per-page does not bring them back, except through RestoreSavedState.
                if (value == SearchCriteriaMode.UseGlobalSearchCriteriaOnly)
                    this.SearchCriteriaStore.ClearPerPageSearchCriteria();

                _Dependencies.SearchCriteriaMode = value;
                RaisePropertyChanged(nameof(SearchCriteriaMode));
                RaiseSearchCriteriaChanged();
            }
        }

        /// <summary>
        /// The page selector always comes first, followed by one selector per AMS layer of the
        /// criterion active for that page. For a page with two layers the array holds three
        /// selectors.
        /// </summary>
        public SearchCriteriaSelector[] GetAllSearchCriteriaSelectors(Page page)
        {
            if (page == null)
                return new SearchCriteriaSelector[0];
            var layerCriteriaSelectors =
                from c in GetSearchCriterionInternal(page, this.SearchCriteriaMode).AmsLayers
                select SearchCriteriaSelector.Create(page, c.ID);

            var pageCriteriaSelector = SearchCriteriaSelector.Create(page);
            return new[] {pageCriteriaSelector}.Concat(layerCriteriaSelectors).ToArray();
        }

        public void SetGlobalSearchCriteria(SearchCriteriaDescription criteria, AmsLayer layer = null)
        {
            // Forces global mode. If the mode was per-page, this clears the per-page criteria and
            // raises change events before the new criteria are applied.
            this.SearchCriteriaMode = SearchCriteriaMode.UseGlobalSearchCriteriaOnly;

            var criterion = GetSearchCriterionInternal(null, this.SearchCriteriaMode);
            SetAmsSearchCriteriaOrPageSearchCriteria(null, layer, criterion, criteria);

            // Every base page is marked as needing data, because all pages share the global
            // criterion.
            _Dependencies.BasePages.ForEach(p => p.DataState = PageDataState.NeedsData);
            this.RaiseSearchCriteriaChanged();
        }

        public void SetSearchCriteria(Page page, SearchCriteriaDescription criteria, AmsLayer layer = null)
        {
            // In global mode the page argument is ignored and the call becomes a global update
            // that refreshes all base pages.
            if (this.SearchCriteriaMode == SearchCriteriaMode.UseGlobalSearchCriteriaOnly)
            {
                this.SetGlobalSearchCriteria(criteria, layer);
                return;
            }

            var criterion = GetSearchCriterionInternal(page, this.SearchCriteriaMode);
            SetAmsSearchCriteriaOrPageSearchCriteria(page, layer, criterion, criteria);

            // Reached only in per-page mode, where a null page has already thrown inside
            // GetSearchCriterionInternal.
            page.DataState = PageDataState.NeedsData;
            RaiseSearchCriteriaChanged(page);
        }

        public SearchCriterion GetSearchCriterion(Page page)
        {
            // The result of Clone is handed out, so callers have to pass changes back through
            // SetSearchCriterion.
            return GetSearchCriterionInternal(page, this.SearchCriteriaMode).Clone();
        }

        public void SetSearchCriterion(Page page, SearchCriterion criterion)
        {
            // Cloned before storing, so the stored object is not the caller's instance.
            criterion = criterion.Clone();
            this.SetSearchCriterionInternal(criterion, this.SearchCriteriaMode, page);
        }

        /// <summary>
        /// Ignores the current mode and always works on the page's own entry, so the page must not
        /// be null.
        /// </summary>
        public SearchCriterion GetPerPageSearchCriterion(Page page)
        {
            return GetSearchCriterionInternal(page, SearchCriteriaMode.UsePerPageSearchCriteria).Clone();
        }

        public void SetPerPageSearchCriterion(Page page, SearchCriterion criterion)
        {
            criterion = criterion.Clone();
            // Writes a per-page entry even while the mode is global, and SearchCriteriaMode stays
            // unchanged.
            this.SetSearchCriterionInternal(criterion, SearchCriteriaMode.UsePerPageSearchCriteria, page);
        }

        public void SetGlobalSearchCriterion(SearchCriterion criterion)
        {
            criterion = criterion.Clone();
            this.SetSearchCriterionInternal(criterion, SearchCriteriaMode.UseGlobalSearchCriteriaOnly);
        }

        /// <summary>
        /// applyToAllPages matters only in per-page mode. In global mode the single global
        /// criterion is updated, which already affects every page. Each target gets its own clone
        /// of the settings. Page data states are not changed, and the change event carries no page.
        /// </summary>
        public void SetPrimaryMeasurementKey(Page page, PrimaryMeasurementKeySettings settings, bool applyToAllPages)
        {
            if (applyToAllPages && this.SearchCriteriaMode == SearchCriteriaMode.UsePerPageSearchCriteria)
            {
                foreach (var c in _Dependencies.BasePages)
                    GetSearchCriterionInternal(c, this.SearchCriteriaMode).BaseSearchCriteriaDescription.PrimaryMeasurementKeySettings = InMemorySnapshot.Clone(settings);
            }
            else
            {
                GetSearchCriterionInternal(page, this.SearchCriteriaMode).BaseSearchCriteriaDescription.PrimaryMeasurementKeySettings = InMemorySnapshot.Clone(settings);
            }

            RaiseSearchCriteriaChanged();
        }

        public SearchCriteriaDescription GetBaseSearchCriteria(Page page)
        {
            // Unlike GetSearchCriterion, no Clone is taken here.
            return GetSearchCriterionInternal(page, this.SearchCriteriaMode).BaseSearchCriteriaDescription;
        }

        public SearchCriteriaDescription GetSearchCriteria(SearchCriteriaSelector selector)
        {
            // The default layer maps to the base description. Any other selector looks up the AMS
            // description by the selector's AmsID on the criterion for the selector's page.
            return selector.IsDefaultLayer(this)
                ? GetSearchCriterionInternal(selector.PageID, this.SearchCriteriaMode).BaseSearchCriteriaDescription
                : GetSearchCriterionInternal(selector.PageID, this.SearchCriteriaMode).GetAmsSearchCriteriaDescription(selector.AmsID);
        }

        public SearchCriteriaDescription GetResultingSearchCriteria(SearchCriteriaSelector selector)
        {
            var criteria = this.GetSearchCriteria(selector);
            // AMS descriptions are resolved through their own GetResultingSearchCriteria, while a
            // base description is returned unchanged.
            if (criteria is AmsSearchCriteriaDescription amsCriteria)
                criteria = amsCriteria.GetResultingSearchCriteria();
            return criteria;
        }

        public AmsLayer GetAmsLayer(SearchCriteriaSelector searchCriteriaSelector)
        {
            return GetSearchCriterionInternal(searchCriteriaSelector.PageID, this.SearchCriteriaMode).GetAmsLayer(searchCriteriaSelector.AmsID);
        }
        #endregion
    }
}
