namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// Stores a set of global settings and per-page settings in <see cref="SearchCriterion"/>s.
    /// </summary>
    public interface ISearchCriteriaStore : IExtendedSerializable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="SearchCriterion"/> which is used as fallback when no identical per-page search criterion is present.
        /// </summary>
        SearchCriterion GlobalSearchCriterion { get; set; }

        /// <summary>
        /// Gets the per-page <see cref="SearchCriterion"/>s.
        /// </summary>
        IReadOnlyDictionary<PageID, SearchCriterion> PerPageSearchCriteria { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the per-page <see cref="SearchCriterion"/> to <paramref name="criterion"/>. Overwrites if an exsiting <see cref="SearchCriterion"/> with the same <see cref="PageID"/> is present.
        /// </summary>
        /// <param name="pageID">The <see cref="PageID"/> to which the <paramref name="criterion"/> is set.</param>
        /// <param name="criterion">The <see cref="SearchCriterion"/>.</param>
        void SetSearchCriterion(PageID pageID, SearchCriterion criterion);

        /// <summary>
        /// Gets the <see cref="SearchCriterion"/> for the given <paramref name="pageID"/>. Creates a new <see cref="SearchCriterion"/> with default values if only <see cref="GlobalSearchCriterion"/> is set. Returns <code>null</code> if nothing is set at all.
        /// </summary>
        /// <param name="pageID">The page ID.</param>
        /// <returns>The <see cref="SearchCriterion"/> for the give <paramref name="pageID"/>.</returns>
        SearchCriterion GetOrCreateSearchCriterion(PageID pageID);

        /// <summary>
        /// Takes a deep clone of this store.
        /// </summary>
        /// <returns>A deep clone of this instance.</returns>
        ISearchCriteriaStore Clone();

        /// <summary>
        /// Lets the per page search criteria list be empty
        /// </summary>
        void ClearPerPageSearchCriteria();

        #endregion
    }
}
