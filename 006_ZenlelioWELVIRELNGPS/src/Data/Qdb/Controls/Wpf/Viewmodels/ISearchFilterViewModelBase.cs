namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System.ComponentModel;

    /// <summary>
    /// Interface for viewmodels with a search filter using <see cref="GalaSoft.MvvmLight.ViewModelBase"/> as base implementation.
    /// </summary>
    public interface ISearchFilterViewModelBase : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets or sets the current search filter.
        /// </summary>
        string SearchFilter { get; set; }

        #endregion
    }
}
