namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using System.ComponentModel;

    /// <summary>
    /// An interface for view models that can provide all attributes
    /// </summary>
    public interface IEntityCollectionViewModel
    {
        /// <summary>
        /// Gets all items.
        /// </summary>
        ICollectionView Items { get; }

        /// <summary>
        /// Gets the type of the entities.
        /// </summary>
        Entity EntityType { get; }

        /// <summary>
        /// Gets a value indicator if the ViewModel is loading data
        /// </summary>
        bool IsRunning { get; }
        /// <summary>
        /// Reports whether the items were loaded at least once, separate from IsRunning, which
        /// covers a load in progress.
        /// </summary>
        bool IsInitialized { get; }
    }
}
