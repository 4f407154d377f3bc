/*
 * Finds the data-binding sources on one page of a report, meaning the elements on that page that
 * request measurement data on update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    public class ReportBasedRelatedDataBindingProvider : IRelatedDataBindingProvider
    {
        private readonly Report _Report;

        public ReportBasedRelatedDataBindingProvider(Report report)
        {
            _Report = report ?? throw new System.ArgumentNullException(nameof(report));
        }

        public IEnumerable<IDataBindingSource> GetDataBindingsOnPage(PageID relatedPageID)
        {
            Page relatedPage = _Report.Pages[relatedPageID];
            // A null or already disposed page yields an empty sequence instead of a search of its
            // elements.
            if (relatedPage == null || relatedPage.IsDisposed)
            {
                return Enumerable.Empty<IDataBindingSource>();
            }

            // Where is deferred, so the measurement-data check runs only when the caller
            // enumerates the result.
            return ElementFinder.FindAll<Element.Element>(relatedPage, true).Where(e => e.RequestedMeasurementDataOnUpdate != MeasurementDataType.None);
        }
    }
}
