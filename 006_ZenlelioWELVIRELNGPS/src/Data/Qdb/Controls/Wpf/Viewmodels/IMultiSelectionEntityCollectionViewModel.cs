namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System.Windows.Input;

    /// <summary>
    /// An interface for view models that can provide all attributes
    /// </summary>
    public interface IMultiSelectionEntityCollectionViewModel : IEntityCollectionViewModel
    {
        /// <summary>
        /// Bound from the view, because a multi-selection cannot be bound directly.
        /// </summary>
        ICommand SelectionChangedCommand { get; }

        /// <summary>
        /// Reapplies the stored selection to the view.
        /// </summary>
        ICommand RefreshSelectionCommand { get; }
    }
}
