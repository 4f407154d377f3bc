/*
 * Checks page IDs against one report. The master page, generated pages and IDs the report's pages
 * do not contain are all rejected.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public class ReportBasedSearchCriteriaValidator : ISearchCriteriaValidator
	{
		private readonly Report _Report;

		public ReportBasedSearchCriteriaValidator(Report report)
		{
			_Report = report ?? throw new ArgumentNullException(nameof(report));
		}

		public bool IsMasterPageID(PageID pageID)
		{
			// True when the page stored under the ID is a MasterPage, or when the ID is the
			// report's master page.
			return _Report.Pages[pageID] is MasterPage || _Report.MasterPage.ID == pageID;
		}

		public bool IsValidPageID(PageID pageID) => GetValidationErrorForPageID(pageID) == null;

		public void ValidatePageID(PageID pageID)
		{
			var error = GetValidationErrorForPageID(pageID);
			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// Returns the exception instead of throwing it, so IsValidPageID and ValidatePageID share
		/// the same checks. Null means the ID is valid.
		/// </summary>
		private Exception GetValidationErrorForPageID(PageID pageID)
		{
			if (pageID == _Report.MasterPage.ID)
			{
				return new InvalidOperationException("Cannot store search settings for the master page.");
			}

			var targetPage = new ReadOnlyAllPagesCollectionAdapter(_Report.Pages)[pageID];
			if (targetPage == null)
			{
				return new InvalidOperationException("The page doesn't belong to the report associated with this store.");
			}

			if (targetPage is GeneratedPage)
			{
				return new InvalidOperationException("Cannot store search settings for a generated page.");
			}

			return null;
		}
	}
}
