using System.Linq;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels
{
    /// <summary>
    /// The scale length property grid view model.
    /// </summary>
    public class ScaleLengthPropertyViewModel : PropertyViewModelBase<ScaleLength>, ISelectableContainerViewModel
    {
        private readonly INumericValueViewModel _NumericValueInput;
        private object _Content;
        private string _Description;
        private bool? _IsSelected;
        private bool _IsContentSelectable;

        /// <summary>
        /// The constructor for the <see cref="ScaleLengthPropertyViewModel"/>.
        /// </summary>
        /// <param name="model">The model</param>
        /// <param name="metadata">Optional metrdata information</param>
        public ScaleLengthPropertyViewModel(IPropertyConnector<ScaleLength> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            this.RegisterDefaultCopyPasteActions<ScaleLength>();
            // The numeric editor reads and writes the length in display units and converts it back
            // to a UnitValue in UnitValue.DisplayUnit, so the editor never sees raw units.
            this._NumericValueInput = new NumericValuePropertyViewModel(
                new UniversalPropertyConnector<double>(_ => this.Model.Values.Select(value => value.Length.AsDisplayUnit()),
                                                       (_, value) => this.Model.Value = new ScaleLength(MakeUnitValue(value))),
                metadata as NumericPropertyMetadataAttribute);

            this.Refresh();
        }

        /// <summary>
        /// Content to use for view model.
        /// </summary>
        public object Content
        {
            get => _Content;
            set => Set(ref _Content, value);
        }

        /// <summary>
        /// Description of this view model.
        /// </summary>
        public string Description
        {
            get => _Description;
            set => Set(ref _Description, value);
        }

        /// <summary>
        /// The IsSelected value.
        /// </summary>
        public bool? IsSelected
        {
            get => _IsSelected;
            set
            {
                // Only a real change to true or false by the user writes the model; the values
                // assigned in Refresh change nothing.
                if (Update(ref _IsSelected, value, nameof(IsSelected)) && value.HasValue && !IsRefreshing)
                {
                    // True switches to automatic scaling. False uses the length from the numeric
                    // editor, falling back to the model's current length when the editor has no
                    // single value.
                    this.Model.Value = value.Value
                                           ? new ScaleLength(true)
                                           : new ScaleLength(MakeUnitValue(this._NumericValueInput.Value ?? this.Model.Value.Length.AsDisplayUnit()));
                }
            }
        }

        /// <summary>
        /// Gets/sets whether content is selectable.
        /// </summary>
        public bool IsContentSelectable
        {
            get => _IsContentSelectable;
            private set => Set(ref _IsContentSelectable, value);
        }

        #region Filter handling

        /// <summary>
        /// Checks if for filter is the right description.
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <returns><c>True</c> if it fits otherwise <c>False</c>.</returns>
        protected override bool FilteringRequested(string filter)
        {
            return CheckForFilter(filter, this.Content);
        }

        #endregion Filter handling

        #region Refresh

        /// <summary>
        /// Refreshes the view model.
        /// </summary>
        protected override void RefreshRequested()
        {
            // Only the Auto flag is compared, so objects that share a fixed mode but have
            // different lengths do not count as different values.
            this.HasDifferentValues = !this.Model.Values.Select(value => value.Auto).HasOneDistinctValue(out var value);

            if (this.HasDifferentValues)
            {
                this.IsSelected = null;
                this.IsContentSelectable = true;
                this.Content = new DifferentValuesPreviewModel();
                this.Description = ResourceHelper.Get<ScaleLengthPropertyViewModel>("FixedTooltip");
            }
            else if (value)
            {
                this.IsSelected = true;
                this.IsContentSelectable = true;
                this.Content = new PreviewModel(ResourceHelper.Get<ScaleLengthPropertyViewModel>("SelectedText") ?? "");
                this.Description = ResourceHelper.Get<ScaleLengthPropertyViewModel>("FixedTooltip");
            }
            else
            {
                this.IsSelected = false;
                // In fixed mode the numeric editor itself becomes the content, so the length is
                // edited in place.
                this.IsContentSelectable = false;
                this.Content = this._NumericValueInput;
                this.Description = ResourceHelper.Get<ScaleLengthPropertyViewModel>("AutoTooltip");
            }
        }

        #endregion Refresh

        #region Helper

        private static UnitValue MakeUnitValue(double value) => new UnitValue(value, UnitValue.DisplayUnit);

        #endregion
    }
}
