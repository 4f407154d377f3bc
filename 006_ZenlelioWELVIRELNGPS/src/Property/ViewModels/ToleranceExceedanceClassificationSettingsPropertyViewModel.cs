using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Visual Representation of ToleranceExceedanceClassificationSettingsPropertyViewModel.
    /// </summary>
    public class ToleranceExceedanceClassificationSettingsPropertyViewModel : PropertyViewModelBase<ToleranceExceedanceClassificationSettings>, ICollectionViewModel
    {
        /// <summary>
        /// NumericPropertyMetadata.
        /// </summary>
        private static readonly NumericPropertyMetadataAttribute NumericPropertyMetadata = new NumericPropertyMetadataAttribute { Format = "0.###", MinValue = 0 };

        /// <summary>
        /// Editor for the value the user types before inserting; it is never part of Items.
        /// </summary>
        private readonly NumericValuePropertyViewModel _ValueItemToAdd;
        /// <summary>
        /// Set while this view model writes Model.Value, so the refresh it triggers does not
        /// rebuild Items underneath the edit.
        /// </summary>
        private bool _IgnoreEcho;

        /// <summary>
        /// Content List of ViewModels.
        /// </summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ToleranceExceedanceClassificationSettingsPropertyViewModel" /> class.
        /// </summary>
        /// <param name="model">
        ///    <see cref="ObjectViewModelBase{T}.Model" />
        /// </param>
        /// <param name="metadata">
        ///    <see cref="PropertyViewModelBase.Metadata" />
        /// </param>
        public ToleranceExceedanceClassificationSettingsPropertyViewModel(IPropertyConnector<ToleranceExceedanceClassificationSettings> model, IPropertyMetadata metadata = null) : base(model, metadata)
        {
            this.RegisterDefaultCopyPasteActions();

            _ValueItemToAdd = new NumericValuePropertyViewModel(new UniversalPropertyConnector<double>(0), NumericPropertyMetadata);
            InsertCommand = new RelayCommand(Insert, CanInsert);
            RemoveCommand = new RelayCommand<INumericValueViewModel>(Remove);
            Refresh();
        }

        /// <summary>
        /// Gets the Insert Command.
        /// </summary>
        public ICommand InsertCommand { get; }

        /// <summary>
        /// Gets the Remove Command.
        /// </summary>
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Gets a value indicating whether Selection is supported.
        /// </summary>
        public bool SupportsSelection => true;

        /// <summary>
        /// Gets the Callback to Reorder items.
        /// </summary>
        public Action<int, int> ReorderingCallback => OnItemReordered;

        /// <summary>
        /// Gets or sets the selected Item.
        /// </summary>
        public object SelectedItem { get; set; }

        /// <summary>
        /// Moves selected item up/down.
        /// </summary>
        private void OnItemReordered(int from, int to)
        {
            // Reordering does not change the model order, because UpdateModel sorts. It does raise
            // CollectionChanged and so rewrites the model.
            Items.Move(from, to);
        }

        /// <summary>
        /// Callback if new Item can be added.
        /// </summary>
        private bool CanInsert()
        {
            // If there is no value we can not insert.
            return _ValueItemToAdd.Value != null;
        }

        /// <summary>
        /// Inserts new Item.
        /// </summary>
        private void Insert()
        {
            // RelayCommand can still invoke Execute without CanExecute being checked first.
            if (!CanInsert())
            {
                // We can not insert new item, return.
                return;
            }

            // Create new Item and add.
            var itemViewModel = new NumericValuePropertyViewModel(new UniversalPropertyConnector<double>(_ValueItemToAdd.Value.GetValueOrDefault()), NumericPropertyMetadata);
            // Every edit of an item's value rewrites the whole model.
            itemViewModel.PropertyChanged += (sender, args) =>
            {
                UpdateModel();
            };
            // Adding raises CollectionChanged, which writes the model, so no explicit UpdateModel
            // is needed here.
            Items.Add(itemViewModel);
        }

        /// <summary>
        /// Refresh requested.
        /// </summary>
        protected override void RefreshRequested()
        {
            // Avoid Update if Items are actively changed by ourself.
            if (_IgnoreEcho)
            {
                // The model already matches Items, because this view model just wrote it.
                return;
            }

            // Create ViewModels for all values.
            Items.CollectionChanged -= ValuesOnCollectionChanged;
            // The handler is detached first so that clearing and refilling do not write the
            // half-built list back to the model.
            Items.Clear();

            // If there is no Model no further work can be done.
            var model = Model.Value;
            // A null model leaves the list empty.
            if (model != null)
            {
                foreach (var value in model.RangeLimits)
                {
                    var itemViewModel = new NumericValuePropertyViewModel(new UniversalPropertyConnector<double>(value), NumericPropertyMetadata);
                    itemViewModel.PropertyChanged += (sender, args) =>
                    {
                        UpdateModel();
                    };
                    Items.Add(itemViewModel);
                }
            }

            // Reattached only after the list matches the model, so later user changes are written
            // back.
            Items.CollectionChanged += ValuesOnCollectionChanged;
        }

        /// <summary>
        /// Remove <see cref="INumericValueViewModel" />.
        /// </summary>
        /// <param name="item">item to be removed.</param>
        private void Remove(INumericValueViewModel item)
        {
            Items.Remove(item);
        }

        private void ValuesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateModel();
        }

        private void UpdateModel()
        {
            _IgnoreEcho = true;
            // Null item values become 0, and the limits are stored sorted ascending while Items
            // keeps its display order. For example, items 5, 1, 3 are stored as 1, 3, 5.
            Model.Value = new ToleranceExceedanceClassificationSettings(ItemsInternal.Select(item => item.Value.GetValueOrDefault()).OrderBy(v => v).ToList());
            _IgnoreEcho = false;
            // Preview is computed from Items and is not stored, so it has to be announced after
            // every model write.
            RaisePropertyChanged(nameof(Preview));
        }

        /// <summary>
        /// The cast throws if Items ever holds anything other than INumericValueViewModel.
        /// </summary>
        private System.Collections.Generic.IEnumerable<INumericValueViewModel> ItemsInternal => Items.Cast<INumericValueViewModel>();

        /// <summary>
        /// Gets a preview of the Value.
        /// </summary>
        public IPreviewModel Preview => new PreviewModel(string.Join("; ", ItemsInternal.Select(item => item.Value.GetValueOrDefault())));

        /// <summary>
        /// Gets the ItemToAdd.
        /// </summary>
        public object ItemToAdd => _ValueItemToAdd;
    }
}
