namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using System.Collections.Generic;

    /// <summary>
    /// Dependencies needed by <see cref="IMeasurementDescription.GetGroupingSearchCriteria(Page, ISearchCriteriaDependencies)"/>
    /// </summary>
    public interface ISearchCriteriaDependencies
    {
        /// <summary>
        /// Gets the pages whose criteria act as the base for grouping criteria.
        /// </summary>
        IEnumerable<Page> BasePages { get; }
        /// <summary>
        /// Global or per-page search criteria; see SearchCriteriaMode.
        /// </summary>
        SearchCriteriaMode SearchCriteriaMode { get; set; }
    }
}
