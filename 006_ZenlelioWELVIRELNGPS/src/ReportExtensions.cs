/*
 * Lists a report's base pages: each page maps to its base page, and Distinct removes duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS;

public static class ReportExtensions
{
    public static IEnumerable<Page> GetBasePages(this Report report)
    {
        return report.Pages.AllPages.Select(PageExtensions.GetBasePage).Distinct();
    }
}
