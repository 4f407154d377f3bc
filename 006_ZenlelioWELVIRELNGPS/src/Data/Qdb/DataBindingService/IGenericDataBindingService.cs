namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using System;

    /// <summary>
    /// Provides generic data bindings for given page or all pages.
    /// </summary>
    public interface IGenericDataBindingService
    {
        #region Functions

        /// <summary>
        /// Gets the generic data binding with optional filters for the given pageID.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <returns>The current generic <see cref="DataBinding"/> for the given <paramref name="pageId"/></returns>
        DataBinding GetGenericDataBinding(PageID pageId);

        #endregion

        #region Events

        /// <summary>
        /// Occurs if generic data binding on any page changed.
        /// </summary>
        event EventHandler<GenericDataBindingChangedEventArgs> GenericDataBindingChanged;

        #endregion
    }
}
