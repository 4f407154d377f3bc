namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using System.Collections.Generic;

    /// <summary>
    /// An interface for a class which preconfigures the data bindings.
    /// E.g. When using a characteristic filter, this class delivers all
    /// data bindings which are on the page where the filter is on.
    /// Also called generic data bindings.
    /// </summary>
    public interface IRelatedDataBindingProvider
    {
        #region Functions

        /// <summary>
        /// Gets the data bindings on the page of the passed page id.
        /// </summary>
        /// <param name="relatedPageID">The related page id.</param>
        IEnumerable<IDataBindingSource> GetDataBindingsOnPage(PageID relatedPageID);

        #endregion
    }
}
