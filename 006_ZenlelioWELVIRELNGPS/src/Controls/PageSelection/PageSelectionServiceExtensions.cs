using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;


namespace Zenlelio.WELVIREL.NGPS.Controls.PageSelection
{
    /// <summary>
    /// Extension methods for <see cref="IPageSelectionService"/>.
    /// </summary>
    public static class PageSelectionServiceExtensions
    {
        /// <summary>
        /// Creates the search criteria selector from current page selection service.
        /// </summary>
        /// <param name="pageSelectionService">The page selection service.</param>
        /// <returns>
        /// Search criteria selector for the selected page and layer.
        /// </returns>
        public static SearchCriteriaSelector CreateSearchCriteriaSelector(this IPageSelectionService pageSelectionService)
        {
            // Without a page there is nothing to select, so the empty selector is returned instead
            // of calling Create.
            if (pageSelectionService.SelectedPage == null)
            {
                return SearchCriteriaSelector.Empty;
            }

            // With no layer selected, AmsID.Empty is passed as the layer ID.
            return SearchCriteriaSelector.Create(pageSelectionService.SelectedPage, pageSelectionService.SelectedLayer?.ID ?? AmsID.Empty);
        }

        /// <summary>
        /// Use <see cref="ISearchCriteriaManager.GetBaseSearchCriteria" /> with current page selection.
        /// </summary>
        /// <returns>Base search criteria for selected page. Or <c>null</c> if no page is selected.</returns>
        public static SearchCriteriaDescription GetBaseSearchCriteria(this IPageSelectionService pageSelectionService, ISearchCriteriaManager searchCriteriaManager)
        {
            // The null page check keeps the manager from being called with no page; callers must
            // handle null.
            if (pageSelectionService.SelectedPage == null)
            {
                return null;
            }

            return searchCriteriaManager.GetBaseSearchCriteria(pageSelectionService.SelectedPage);
        }

        /// <summary>
        /// Use <see cref="ISearchCriteriaManager.GetSearchCriteria" /> with current page selection.
        /// </summary>
        /// <returns>
        /// Search criteria for current selected page and layer or <c>null</c> if no page was selected.
        /// </returns>
        public static SearchCriteriaDescription GetSearchCriteria(this IPageSelectionService pageSelectionService, ISearchCriteriaManager searchCriteriaManager)
        {
            if (pageSelectionService.SelectedPage == null)
            {
                return null;
            }

            // The selector includes the selected layer, unlike GetBaseSearchCriteria, which uses
            // only the page.
            return searchCriteriaManager.GetSearchCriteria(pageSelectionService.CreateSearchCriteriaSelector());
        }

        /// <summary>
        /// Use <see cref="ISearchCriteriaManager.GetResultingSearchCriteria" /> with current page selection.
        /// </summary>
        /// <returns>Result of selected pages and layers or <c>null</c> if no page was selected.</returns>
        public static SearchCriteriaDescription GetResultingSearchCriteria(this IPageSelectionService pageSelectionService, ISearchCriteriaManager searchCriteriaManager)
        {
            if (pageSelectionService.SelectedPage == null)
            {
                return null;
            }

            return searchCriteriaManager.GetResultingSearchCriteria(pageSelectionService.CreateSearchCriteriaSelector());
        }
    }
}
