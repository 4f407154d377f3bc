using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	/// <summary>
	/// Event args containing the search selectors.
	/// </summary>
	public class SearchCriteriaSelectorEventArgs : EventArgs
	{
		/// <summary>
		/// Create a new instance of the <see cref="SearchCriteriaSelectorEventArgs"/>
		/// </summary>
		public SearchCriteriaSelectorEventArgs(SearchCriteriaSelector searchCriteriaSelector)
		{
			// The selector is required; null throws at construction.
			SearchCriteriaSelector = searchCriteriaSelector ?? throw new ArgumentNullException(nameof(searchCriteriaSelector));
		}

		/// <summary>
		/// Search criteria selector.
		/// </summary>
		public SearchCriteriaSelector SearchCriteriaSelector { get; }
	}
}
