/*
 * Offers every MeasurementSearchMode value as a list of named items, with the first item selected
 * at the start. SelectedSearchModeChanged is raised whenever the selection moves to a different
 * item. Each item pairs a mode with a localized display name, which is looked up once in its
 * constructor. The enum values form the base model, and the item list and its default collection
 * view are built from them once.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    public class MeasurementSearchModeSelectionViewModel : ViewModelBase<IEnumerable<MeasurementSearchMode>>
    {
        #region Fields

        private IEnumerable<MeasurementSearchModeViewModel> _SearchModeViewModels;

        private ICollectionView _SearchModes;

        private MeasurementSearchModeViewModel _SelectedSearchMode;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The model is every value of the enumeration, ordered by numeric value.
        /// </summary>
        public MeasurementSearchModeSelectionViewModel()
            : base(Enum.GetValues(typeof(MeasurementSearchMode)).Cast<MeasurementSearchMode>())
        {
            // The view models are created once, so each enumeration yields the same instances,
            // and their references match SelectedSearchMode.
            SearchModeViewModels = Model.Select(mode => new MeasurementSearchModeViewModel(mode)).ToList();
            // GetDefaultView returns the same default view each time it is called for the same
            // list.
            SearchModes = CollectionViewSource.GetDefaultView(SearchModeViewModels);
            // Selecting the first item raises SelectedSearchModeChanged during construction,
            // before any handler can be attached. An empty enumeration would leave the selection
            // null.
            SelectedSearchMode = SearchModeViewModels.FirstOrDefault();
        }

        #endregion

        #region Public Events

        public event EventHandler<EventArgs> SelectedSearchModeChanged;

        #endregion

        #region Properties

        public IEnumerable<MeasurementSearchModeViewModel> SearchModeViewModels { get => _SearchModeViewModels; set => Set(ref _SearchModeViewModels, value); }

        public ICollectionView SearchModes { get => _SearchModes; set => Set(ref _SearchModes, value); }

        public MeasurementSearchModeViewModel SelectedSearchMode
        {
            get => _SelectedSearchMode;

            set
            {
                // The comparison is by reference, so the event fires only for a different item
                // instance; null is accepted as a value.
                if (_SelectedSearchMode != value)
                {
                    _SelectedSearchMode = value;
                    RaisePropertyChanged(nameof(SelectedSearchMode));
                    RaiseSelectedSearchModeChanged();
                }
            }
        }

        #endregion

        #region Methods

        private void RaiseSelectedSearchModeChanged()
        {
            SelectedSearchModeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }

    public class MeasurementSearchModeViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Fields

        private MeasurementSearchMode _Value;

        private string _Name;

        #endregion

        #region Constructors and Destructors

        public MeasurementSearchModeViewModel(MeasurementSearchMode model)
        {
            _Value = model;
            // A mode outside these three cases keeps a null name.
            switch (model)
            {
                case MeasurementSearchMode.Current:
                    _Name = ResourceHelper.Get<MeasurementSearchModeViewModel>("Current");
                    break;
                case MeasurementSearchMode.Children:
                    _Name = ResourceHelper.Get<MeasurementSearchModeViewModel>("Children");
                    break;
                case MeasurementSearchMode.Deep:
                    _Name = ResourceHelper.Get<MeasurementSearchModeViewModel>("Deep");
                    break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Calling Set with broadcast false raises PropertyChanged without sending a message
        /// through the MVVM Light messenger.
        /// </summary>
        public MeasurementSearchMode Value { get { return _Value; } set { this.Set(ref this._Value, value, false, "Value"); } }

        public string Name { get { return _Name; } set { this.Set(ref this._Name, value, false, "Name"); } }

        #endregion
    }
}
