using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels
{
    /// <summary>
    /// The plot point filter propertygrid view model
    /// </summary>
    public class PlotPointFilterPropertyViewModel : PropertyViewModelBase<int>, ICollectionViewModel, IPreviewable
    {
        private IPreviewModel _Preview;

        /// <summary>
        /// The constructor for the <see cref="PlotPointFilterPropertyViewModel"/> class.
        /// </summary>
        /// <param name="model">The model</param>
        /// <param name="metadata">Optional metrdata information</param>
        public PlotPointFilterPropertyViewModel(IPropertyConnector<int> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            // Create the the points filter selection
            this.Items = new ObservableCollection<object>(ValueList.Select(this.MakeItem));
            this.Refresh();
        }

        /// <summary>
        /// Gets a value indicating whether tha collection supports selection or not.
        /// </summary>
        /// <value>Always false because the collectionn holds special filter items.</value>
        public bool SupportsSelection => false;

        /// <summary>
        /// Gets the insert command.
        /// </summary>
        public ICommand InsertCommand => null;

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        public ICommand RemoveCommand => null;

        /// <summary>
        /// Gets the Callback for item reordering.
        /// </summary>
        public Action<int, int> ReorderingCallback => null;

        /// <summary>
        /// items of the collection.
        /// </summary>
        public ObservableCollection<object> Items { get; }

        /// <summary>
        /// Gets the next item to add as new item.
        /// </summary>
        public object ItemToAdd => null;

        public IPreviewModel Preview
        {
            get => _Preview;
            private set => Set(ref _Preview, value);
        }

        public object SelectedItem { get; set; }

        #region Datahandling

        /// <summary>
        /// Tri-state flag check across all edited objects: true if every value has the flag, false
        /// if none has it, null if mixed.
        /// </summary>
        private bool? IsFlagSet(PointState flag)
        {
            bool? state = null;
            // Each wrapped value contributes one flag reading; the result is that common reading,
            // or null once two values disagree or when there are no values at all.
            foreach (var selected in this.Model.Values.Select(value => (value & (int) flag) != 0))
            {
                if (state == null)
                {
                    state = selected;
                }
                else if (state.Value != selected)
                {
                    return null;
                }
            }

            return state;
        }

        /// <summary>
        /// Order here fixes the order of the items in the list; each name must be a PointState
        /// field, because MakeItem looks the constant up by name.
        /// </summary>
        static readonly string[] ValueList =
        {
            nameof(PointState.Outlier),
            nameof(PointState.Overlap),
            nameof(PointState.TiltedForce),
            nameof(PointState.TiltedAcceleration),
            nameof(PointState.EvaluationRange),
            nameof(PointState.Duplicate),
            nameof(PointState.IgnoreGroove1),
            nameof(PointState.IgnoreGroove2),
            nameof(PointState.PotentialOutlier),
            nameof(PointState.AirScanning),
            nameof(PointState.Gap)
        };

        /// <summary>
        /// Creates an item that can be selected.
        /// </summary>
        /// <param name="key">key of the item</param>
        /// <returns>the item to display in the list.</returns>
        private SelectableContainerViewModel MakeItem(string key)
        {
            var text = ResourceHelper.Get<PlotPointFilterPropertyViewModel>(key);
            // Reads the enum constant by its name through reflection, so a key that is not a
            // PointState field makes GetField return null and throws here.
            var state = (PointState) typeof (PointState).GetField(key).GetRawConstantValue();
            var selection = IsFlagSet(state);
            // Count is summed over every wrapped formplot, so the label shows the total across the
            // whole selection.
            var points = GetPointCountPerStatus(state);
            // The item's check mark is the inverse of the flag: a set bit in the model value means
            // the point state is shown, so checked means hidden. Mixed values stay null.
            var item = new PlotPointFilterItemViewModel(state, text, selection == null ? (bool?) null : !selection, points);
            item.PropertyChanged += ItemOnPropertyChanged;
            return item;
        }

        private void ItemOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Refresh writes IsSelected on every item; without this guard each write would push a
            // value back into the model while it is being read.
            if (IsRefreshing)
            {
                return;
            }

            if (e.PropertyName != nameof(SelectableContainerViewModel.IsSelected))
            {
                return;
            }

            var item = (PlotPointFilterItemViewModel) sender;
            // Checked clears the bit and unchecked or null sets it, applied to every object, so
            // each object keeps its other flags. Example: value 0b0110, checking bit 0b0010 gives
            // 0b0100.
            this.Model.Values = this.Model.Values.Select(value => item.IsSelected == true ? value & ~(int) item.Model : value | (int) item.Model);
        }

        #endregion Datahandling

        #region Filter handling

        /// <summary>
        /// Checks if for filter is the right description.
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <returns><c>True</c> if it fits otherwise <c>False</c>.</returns>
        protected override bool FilteringRequested(string filter)
        {
            return CheckForFilter(filter, this.Items) || CheckForFilter(filter, Preview);
        }

        #endregion Filter handling

        #region Refresh

        /// <summary>
        /// Refreshes the view model.
        /// </summary>
        protected override void RefreshRequested()
        {
            // value is only meaningful when HasDifferentValues is false; the preview branches
            // below rely on that.
            this.HasDifferentValues = !this.Model.Values.HasOneDistinctValue(out var value);
            foreach (var item in this.Items.Cast<PlotPointFilterItemViewModel>())
            {
                var selection = IsFlagSet(item.Model);
                item.IsSelected = selection == null ? (bool?) null : !selection;
            }

            if (this.HasDifferentValues)
            {
                this.Preview = new DifferentValuesPreviewModel();
            }
            else if (value == 0)
            {
                this.Preview = new PreviewModel(ResourceHelper.Get<PlotPointFilterPropertyViewModel>("AllFilter"));
            }
            else if (value == 255)
            {
                this.Preview = new PreviewModel(ResourceHelper.Get<PlotPointFilterPropertyViewModel>("None"));
            }
            else
            {
                // Lists the names of checked items, that is the hidden states, separated by "; ".
                this.Preview = new PreviewModel(string.Join("; ", this.Items.Cast<PlotPointFilterItemViewModel>().Where(item => item.IsSelected == true).Select(item => item.Name))) { Filter = this.Filter };
            }
        }

        #endregion

        #region Copy & Paste

        /// <summary>
        /// Sets the commands that are visible in the context menu.
        /// </summary>
        /// <param name="commands">Commands collection to add added commands.</param>
        protected override void CommandsRequested(IList<CommandInfo> commands)
        {
            commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
        }

        /// <summary>
        /// Checks if a copy can be executed.
        /// </summary>
        /// <param name="performExecute">If <c>true</c> the execution is done in the same check.</param>
        /// <returns>Returns <c>true</c> or <c>false</c> if a execution is possible or not.</returns>
        private bool CanCopy(bool performExecute)
        {
            // Copy is only offered when all edited objects share one value, since only a single
            // int is written to the clipboard.
            var canCopy = !this.HasDifferentValues;
            if (canCopy && performExecute)
            {
                SerializableClipboardHelper.Store<PlotPointFilterPropertyViewModel>(this.Model.Value.ToString());
            }

            return canCopy;
        }

        /// <summary>
        /// Checks if a paste can be executed.
        /// </summary>
        /// <param name="performExecute">If <c>true</c> the execution is done in the same check.</param>
        /// <returns>Returns <c>true</c> or <c>false</c> if a execution is possible or not.</returns>
        private bool CanPaste(bool performExecute)
        {
            var clipboardContainsFormatedValue1 = SerializableClipboardHelper.HasDataFor<PlotPointFilterPropertyViewModel>();
            // Paste stays enabled whenever clipboard data of this type exists, even if the text
            // turns out not to parse; an unparsable value leaves the model unchanged.
            if (clipboardContainsFormatedValue1 && performExecute)
            {
                var formatedValue1 = SerializableClipboardHelper.GetData<PlotPointFilterPropertyViewModel>();
                if (formatedValue1 != null && int.TryParse(formatedValue1, out var value))
                {
                    this.Model.Value = value;
                }
            }

            return clipboardContainsFormatedValue1;
        }

        #endregion

        #region Additional Data

        private int GetPointCountPerStatus(PointState status)
        {
            int pointCount = 0;
            var formplots = this.Model.GetWrappedObjects().OfType<FormplotBase>();
            // Stays true only if every formplot supports multi plots; a single one that does not
            // switches all of them to counting their current data only.
            bool selectMultiple = true;
            var multilist = new List<MultiFormplotData>();
            foreach (var formplot in formplots)
            {
                selectMultiple = selectMultiple && formplot.SupportsMultiPlots;

                if (formplot.Data != null)
                {
                    multilist.Add(formplot.Data);
                }
            }

            if (selectMultiple)
            {
                // Multi-plot mode counts points across every plot held in each data set.
                pointCount += multilist.SelectMany(item => item.Data.SelectMany(data => data.Formplot.Data.Segments))
                                       .Sum(segment => segment.Points.Count(v => v.CheckFilter(status)));
            }
            else
            {
                // Otherwise only the currently shown plot of each data set is counted.
                pointCount += multilist.SelectMany(item => item.CurrentData.Formplot.Data.Segments)
                                       .Sum(segment => segment.Points.Count(v => v.CheckFilter(status)));
            }

            return pointCount;
        }

        #endregion

        /// <summary>
        /// Item of the collection.
        /// </summary>
        private class PlotPointFilterItemViewModel : SelectableContainerViewModel
        {
            /// <summary>
            /// The item takes its selection from the constructor; the PropertyChanged handler is
            /// attached afterwards by MakeItem, so this initial assignment does not write back to
            /// the model.
            /// </summary>
            public PlotPointFilterItemViewModel(PointState model, string name, bool? selected, int points) : base(null, false, null, true)
            {
                this.Model = model;
                this.Name = name;
                // Label such as "Outlier : 12 Points", formatted with the UI culture.
                this.Content = new PreviewModel(string.Format(CultureInfo.CurrentUICulture, @"{0} : {1} {2}", name, points, ResourceHelper.Get<PlotPointFilterPropertyViewModel>(@"Points")));
                this.IsSelected = selected;
            }

            public PointState Model { get; }

            public string Name { get; }
        }
    }
}
