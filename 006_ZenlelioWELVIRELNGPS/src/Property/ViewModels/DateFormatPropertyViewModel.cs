/*
 * Edits a date format string that may be shared by several objects, offering predefined format
 * codes plus a Custom entry that unlocks free text. The nested proposals list owns the custom-mode
 * flag, and the outer view model reads that flag on each refresh to decide whether the text box is
 * editable and filled from the model. Text that is typed or pasted is written to the model. A help
 * entry appears while a single value is not one of the predefined codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class DateFormatPropertyViewModel : PropertyViewModelBase<string>, ITextWithProposalsViewModel
    {
        #region private members

        /// <summary>
        /// Any model value not in this array counts as custom; each code's list label is the
        /// current date rendered with it.
        /// </summary>
        private static readonly string[] PredefinedDateFormats = {
            "G", "g", "d", "T", "t", "F", "f", "D", "y", "CW"
        };

        /// <summary>
        /// The first item is the Custom entry, followed by one item per predefined code in array
        /// order.
        /// </summary>
        private class DateFormatProposalsViewModel : EnumViewModelBase<string>
        {
            #region private members

            private readonly DateFormatPropertyViewModel _Parent;
            private readonly IEnumItemViewModel _CustomModeItem;
            /// <summary>
            /// True while the Custom entry is chosen; it decides which item is selected and whether
            /// the outer text box is editable.
            /// </summary>
            private bool _IsCustomMode;
            #endregion
            #region constructors
            public DateFormatProposalsViewModel(DateFormatPropertyViewModel parent) : base(parent.Model, null)
            {
                _Parent = parent;
                // Computed before the items are built, since the Custom item and the predefined
                // items both take their selection state from it.
                _IsCustomMode = IsInitiallyInCustomMode();

                string selectedValue;
                HasDifferentValues = !CompareHelper.HasOneDistinctValue(ModelT.Values, out selectedValue);

                List<IEnumItemViewModel> dateFormats = new List<IEnumItemViewModel>();
                // The Custom item's model is a sample pattern rather than the current value; it is
                // selected only when all values agree and custom mode is on.
                _CustomModeItem = new EnumItemViewModel("dddd, MMMM dd yyyy", ResourceHelper.Get<DateFormatPropertyViewModel>("Custom"), !HasDifferentValues && IsCustomMode);
                dateFormats.Add(_CustomModeItem);

                foreach (var predefinedDateFormat in PredefinedDateFormats)
                {
                    bool isSelected = !HasDifferentValues && !IsCustomMode && predefinedDateFormat.Equals(selectedValue);
                    dateFormats.Add(
                        new EnumItemViewModel(predefinedDateFormat, LocalizeFormat(predefinedDateFormat), isSelected)
                    );
                }

                Items = dateFormats;
            }
            #endregion
            #region public properties
            public bool IsCustomMode
            {
                get { return _IsCustomMode; }
                private set
                {
                    if (Set(ref _IsCustomMode, value) && _IsCustomMode)
                    {
                        //UI needs time until custom TextBox is reachable
                        Observable.Timer(TimeSpan.FromMilliseconds(100)).ObserveOnDispatcher().Subscribe((l) =>
                        {
                            // The timer fires off the UI thread, so ObserveOnDispatcher moves the
                            // send onto the dispatcher; it only runs when the mode switches into
                            // custom.
                            _Parent.Messenger.Send(new RequestFocusMessage(null));
                        });
                    }
                }
            }
            #endregion
            #region private methods
            /// <summary>
            /// Returns true when values mix predefined and custom formats, when all are custom, or
            /// when there are no values; for example {"d","yyyy"} gives true and {"d","T"} gives
            /// false.
            /// </summary>
            private bool IsInitiallyInCustomMode()
            {
                bool? initialCustomModeValue = null;
                foreach (string value in Model.Values)
                {
                    bool isCustomMode = !PredefinedDateFormats.Contains(value);
                    if (!initialCustomModeValue.HasValue)
                    {
                        initialCustomModeValue = isCustomMode;
                    }
                    else if (initialCustomModeValue.Value != isCustomMode)
                    {
                        return true;
                    }
                }

                return initialCustomModeValue ?? true;
            }
            #endregion
            #region protected methods
            protected override void OnSelectedItemChanged(IEnumItemViewModel selectedItem)
            {
                // Set before the base call so any refresh that follows already sees the new mode.
                IsCustomMode = selectedItem == _CustomModeItem;
                base.OnSelectedItemChanged(selectedItem);
            }

            /// <summary>
            /// Reselects without rebuilding items: none for mixed values, the Custom entry in
            /// custom mode, otherwise the item whose code equals the value, or none if no code
            /// matches.
            /// </summary>
            protected override void RefreshRequested()
            {
                object selectedValue;
                HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out selectedValue);
                if (HasDifferentValues)
                {
                    SelectedItem = null;
                }
                else if (IsCustomMode)
                {
                    SelectedItem = _CustomModeItem;
                }
                else
                {
                    SelectedItem = Items.FirstOrDefault((item) => item.Model.Equals(selectedValue));
                }
            }
            #endregion
        }
        #endregion
        #region private members

        private readonly DateFormatProposalsViewModel _Proposals;
        private string _Text;
        private bool _IsEditable;
        #endregion
        #region constructors
        public DateFormatPropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null) : base(model, metadata)
        {
            // Created before Refresh because RefreshRequested reads _Proposals.IsCustomMode.
            _Proposals = new DateFormatProposalsViewModel(this);

            Refresh();
        }
        #endregion
        #region public properties
        public string Text
        {
            get { return _Text; }
            set
            {
                if (Update(ref _Text, value))
                {
                    Model.Value = _Text;
                }
            }
        }

        public bool IsEditable
        {
            get { return _IsEditable; }
            private set { Set(ref _IsEditable, value); }
        }

        public IEnumViewModel Proposals
        {
            get { return _Proposals; }
        }
        #endregion
        #region private methods
        private static string LocalizeFormat(string format)
        {
            if (PredefinedDateFormats.Contains(format))
            {
                // Formats the current time with the code and the current culture, so labels follow
                // the clock and the UI culture.
                return new DateLabelDataFormatter() { DateFormat = format }.FormatValue(DateTime.Now, CultureInfo.CurrentCulture, null);
            }

            return null;
        }

        private void UpdateHelp()
        {
            // Help is shown only for a single custom value; mixed values or a predefined code
            // clear it.
            if (!HasDifferentValues && !PredefinedDateFormats.Contains(Model.Value))
            {
                EditorInfo = EditorInfo.Help(ResourceHelper.Get<DateFormatPropertyViewModel>("InfoTitle"),
                    ResourceHelper.Get<DateFormatPropertyViewModel>("InfoText"),
                    new RelayCommand(ExecuteHelpCommand));
            }
            else
            {
                EditorInfo = null;
            }
        }

        private static void ExecuteHelpCommand()
        {
            Process.Start(ResourceHelper.Get<DateFormatPropertyViewModel>("LinkAddress"));
        }
        #endregion
        #region protected methods
        protected override void RefreshRequested()
        {
            string value;
            HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out value);

            // The text box is editable only for one shared value in custom mode, and only then is
            // Text loaded from the model.
            if (HasDifferentValues)
            {
                IsEditable = false;
            }
            else if (_Proposals.IsCustomMode)
            {
                IsEditable = true;
                Text = value;
            }
            else
            {
                IsEditable = false;
            }

            // Runs after every refresh so the help entry follows the current value.
            UpdateHelp();
        }
        protected override void CommandsRequested(IList<CommandInfo> commands)
        {
            commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
        }
        #endregion
        #region private methods
        /// <summary>
        /// With performExecute false this only reports availability; true also copies the model
        /// value. Copying is blocked while values differ.
        /// </summary>
        private bool CanCopy(bool performExecute)
        {
            bool returnValue = !HasDifferentValues;
            if (returnValue && performExecute)
            {
                SerializableClipboardHelper.Store(Model.Value);
            }
            return returnValue;
        }

        /// <summary>
        /// Enabled whenever the clipboard holds text; pasting goes through Text, which writes to
        /// the model even when the text box is not editable.
        /// </summary>
        private bool CanPaste(bool performExecute)
        {
            bool returnValue = SerializableClipboardHelper.HasDataForFormats(SerializableClipboardHelper.Formats.Text);
            if (returnValue && performExecute)
            {
                Text = SerializableClipboardHelper.GetText();
            }
            return returnValue;
        }

        #endregion
    }
}
