/*
 * Wraps another category selection service and memoizes its two category queries per search
 * criteria selector, while selection reads and writes pass straight through. The constructor
 * subscribes to the inner service's change events, to every property change of the search criteria
 * manager and to measurement value changes. The last two empty both memo tables and raise
 * AvailableCategoriesChanged, so listeners re-query and the next call recomputes through the inner
 * service. The two dictionaries and the wrapped service are the only state this class keeps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService
{
    /// <summary>
    /// Cache decorator for <see cref="ICategorySelectionService"/>
    /// </summary>
    /// <remarks>
    /// Computation of available categories is very expensive.
    /// It will now be recomputed only when the search criterias or the measurement values were changed.
    /// </remarks>
    public class CachingCategorySelectionService : ICategorySelectionService
    {
        /// <summary>
        /// The measurement service and search criteria manager are used here only to attach
        /// invalidation handlers and are not stored. All three arguments must be non-null.
        /// </summary>
        public CachingCategorySelectionService(IMeasurementService measurementService, ISearchCriteriaManager searchCriteriaManager, ICategorySelectionService categorySelectionService)
        {
            if (measurementService == null)
            {
                throw new ArgumentNullException(nameof(measurementService));
            }

            if (searchCriteriaManager == null)
            {
                throw new ArgumentNullException(nameof(searchCriteriaManager));
            }

            _CategorySelectionService = categorySelectionService ?? throw new ArgumentNullException(nameof(categorySelectionService));

            // Inner events are re-raised with this instance as sender, so subscribers see the
            // decorator and not the wrapped service. Forwarded events do not clear the caches.
            categorySelectionService.AvailableCategoriesChanged += CategorySelectionService_AvailableCategoriesChanged;
            categorySelectionService.SelectedCategoriesChanged += CategorySelectionService_SelectedCategoriesChanged;
            // Any property change on the criteria manager empties the caches, whatever the
            // property name.
            searchCriteriaManager.PropertyChanged += SearchCriteriaManager_PropertyChanged;
            measurementService.MeasurementValuesChanged += MeasurementService_MeasurementValuesChanged;
        }
        private void CategorySelectionService_SelectedCategoriesChanged(object sender, SearchCriteriaSelectorEventArgs e)
        {
            SelectedCategoriesChanged?.Invoke(this, e);
        }

        private void CategorySelectionService_AvailableCategoriesChanged(object sender, EventArgs e)
        {
            AvailableCategoriesChanged?.Invoke(this, e);
        }

        private void MeasurementService_MeasurementValuesChanged(object sender, EventArgs e)
        {
            InvalidateCache();
        }

        private void SearchCriteriaManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateCache();
        }

        /// <summary>
        /// Both tables are cleared before the event is raised, so handlers that query categories in
        /// response get freshly computed results rather than stale entries.
        /// </summary>
        private void InvalidateCache()
        {
            _AvailableCategoriesCache.Clear();
            _MeasurementCategoriesCache.Clear();
            AvailableCategoriesChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> AvailableCategoriesChanged;

        public event EventHandler<SearchCriteriaSelectorEventArgs> SelectedCategoriesChanged;

        #region ICategorySelectionService

        public void SetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector, params Category[] categories)
        {
            _CategorySelectionService.SetSelectedCategories(searchCriteriaSelector, categories);
        }

        public Category[] GetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            return _CategorySelectionService.GetSelectedCategories(searchCriteriaSelector);
        }

        public Category[] GetAvailableCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            // A null result from the inner service is stored as well, so TryGetValue succeeds and
            // null is returned again until the next invalidation. A null selector makes the
            // dictionary throw ArgumentNullException.
            if (_AvailableCategoriesCache.TryGetValue(searchCriteriaSelector, out var categories))
            {
                return categories;
            }

            categories = _CategorySelectionService.GetAvailableCategories(searchCriteriaSelector);
            _AvailableCategoriesCache[searchCriteriaSelector] = categories;
            return categories;
        }

        public IDictionary<CategoryIndex, Category> GetMeasurementCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            if (_MeasurementCategoriesCache.TryGetValue(searchCriteriaSelector, out var categories))
            {
                return categories;
            }

            categories = _CategorySelectionService.GetMeasurementCategories(searchCriteriaSelector);
            // The same dictionary instance is handed to every caller until invalidated, so a
            // change one caller makes to it is seen by later callers.
            _MeasurementCategoriesCache[searchCriteriaSelector] = categories;
            return categories;
        }

        #endregion ICategorySelectionService

        private readonly ICategorySelectionService _CategorySelectionService;

        /// <summary>
        /// Keyed by selector, so the equality and hash code of SearchCriteriaSelector decide when
        /// two requests share one cached result.
        /// </summary>
        private readonly Dictionary<SearchCriteriaSelector, Category[]> _AvailableCategoriesCache
            = new Dictionary<SearchCriteriaSelector, Category[]>();

        private readonly Dictionary<SearchCriteriaSelector, IDictionary<CategoryIndex, Category>> _MeasurementCategoriesCache
            = new Dictionary<SearchCriteriaSelector, IDictionary<CategoryIndex, Category>>();
    }
}
