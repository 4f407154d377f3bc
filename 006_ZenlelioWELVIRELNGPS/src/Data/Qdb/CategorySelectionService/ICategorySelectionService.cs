/*
 * Keeps the selected categories for each search criteria selector and lists the categories
 * available to it. It raises events when the available categories change and when a selection
 * changes, where the event arguments carry the selector.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService {
	public interface ICategorySelectionService {
		/// <summary>
		/// Plain EventArgs, so listeners learn that the available categories changed but must ask
		/// again to see what they are.
		/// </summary>
		event EventHandler<EventArgs> AvailableCategoriesChanged;
		event EventHandler<SearchCriteriaSelectorEventArgs> SelectedCategoriesChanged;

		Category[] GetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector);
		/// <summary>
		/// Params array, so a caller can pass any number of categories, or none, without building
		/// an array first.
		/// </summary>
		void SetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector, params Category[] categories);

		Category[] GetAvailableCategories(SearchCriteriaSelector searchCriteriaSelector);
		/// <summary>
		/// Returns the measurement categories keyed by category index for the given selector.
		/// </summary>
		IDictionary<CategoryIndex, Category> GetMeasurementCategories(SearchCriteriaSelector searchCriteriaSelector);
	}
}
