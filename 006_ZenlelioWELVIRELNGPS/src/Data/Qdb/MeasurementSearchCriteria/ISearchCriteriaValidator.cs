namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    /// Checks whether page ids used by search criteria still refer to pages.
    /// </summary>
    public interface ISearchCriteriaValidator
    {
        #region Methods

        /// <summary>
        /// Determines whether the passed page id should still exist
        /// </summary>
        /// <param name="pageID">The page id</param>
        /// <returns>
        ///   <c>true</c> if the page id still exists; otherwise, <c>false</c>.
        /// </returns>
        bool IsValidPageID(PageID pageID);

        /// <summary>
        /// Determines whether the passed page id is a master page id.
        /// </summary>
        /// <param name="pageID">The page id</param>
        /// <returns>
        ///   <c>true</c> if the page id is master page id; otherwise, <c>false</c>.
        /// </returns>
        bool IsMasterPageID(PageID pageID);

        /// <summary>
        /// Validate the passed page id and reports for invalid page ids.
        /// </summary>
        /// <param name="pageID">The page id</param>
        void ValidatePageID(PageID pageID);
        #endregion
    }
}
