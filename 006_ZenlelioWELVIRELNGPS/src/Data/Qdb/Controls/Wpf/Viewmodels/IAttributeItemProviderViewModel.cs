namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using System.Collections.Generic;

    /// <summary>
    /// An interface for view models that can provide all attributes.
    /// </summary>
    public interface IAttributeItemProviderViewModel
    {
        #region Events

        /// <summary>
        /// Occurs if the selected items changed.
        /// </summary>
        event System.EventHandler<System.EventArgs> SelectedItemsChanged;

        /// <summary>
        /// Occurs if the items changed.
        /// </summary>
        event System.EventHandler<System.EventArgs> ItemsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        Configuration Configuration { get; }

        /// <summary>
        /// Gets the catalogs.
        /// </summary>
        CatalogCollection Catalogs { get; }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        Entity Entity { get; }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        IEnumerable<IAttributeValueProviderViewModel> SelectedItems { get; }

        /// <summary>
        /// Gets the items.
        /// </summary>
        IEnumerable<IAttributeValueProviderViewModel> Items { get; }

        /// <summary>
        /// Gets the sorting view model.
        /// </summary>
        AttributeItemProviderSortingViewModel SortingViewModel { get; }

        /// <summary>
        /// Gets the grouping view model.
        /// </summary>
        AttributeItemProviderGroupingViewModel GroupingViewModel { get; }

        /// <summary>
        /// Gets the filter view model.
        /// </summary>
        AttributeItemProviderFilterViewModel FilterViewModel { get; }

        #endregion

        #region Methos

        /// <summary>
        /// Gets the comparer.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The comparer.</returns>
        IComparer<IAttributeValueProviderViewModel> GetComparer(string path);

        #endregion
    }

    /// <summary>
    /// An interface for view models that can provide all attributes.
    /// </summary>
    public interface IAttributeItemProviderViewModel<T>
        where T : IAttributeValueProviderViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        global::Zenlelio.WELVIREL.PiWeb.Common.Collections.BulkObservableCollection<T> SelectedItems { get; }

        /// <summary>
        /// Gets all items.
        /// </summary>
        IReadOnlyCollection<T> Items { get; }

        #endregion
    }
}
