/*
 * Event data naming the search criteria mode and the page a search criteria change refers to.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public class SearchCriteriaChangedEventArgs : EventArgs
	{
		public SearchCriteriaChangedEventArgs(SearchCriteriaMode searchCriteriaMode, Page page)
		{
			SearchCriteriaMode = searchCriteriaMode;
			Page = page;
		}

		public SearchCriteriaMode SearchCriteriaMode { get; }

		public Page Page { get; }
	}
}
