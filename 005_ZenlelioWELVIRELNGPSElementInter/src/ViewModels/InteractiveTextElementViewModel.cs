/*
 * Presents an interactive text element for binding: it mirrors the element's style and value into
 * bindable properties, offers a value list for the select modes, and writes edited text back to
 * the element. NavigateTo subscribes to the element's events and to the gauge connector and then
 * runs a full refresh. NavigateFrom removes those subscriptions and deactivates the connector, so
 * the two calls must be paired. Text reaches the model through UpdateModelText: when editing ends,
 * when a gauge measurement arrives, or after a 500 ms pause in typing in Text or Date mode. The
 * _IsRefreshing flag marks text that came from the model, so the throttled write-back ignores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using SystemVarDataType = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarDataType;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
    public class InteractiveTextElementViewModel : InteractiveElementViewModelBase<InteractiveTextElement>
    {
        #region Fields

        /// <summary>
        /// Supplies gauge measurements. RefreshGaugeReader sets its channel, trigger, device and
        /// activity from the element's gauge parameters.
        /// </summary>
        private readonly GaugeReaderElementConnector _GaugeReaderElementConnector;

        private bool _IsEnabled;
        private Padding _Padding;
        private FontStyle _FontStyle;
        private BorderStyle _BorderStyle;
        private string _DateFormat;
        private TextElementMode _Mode;
        private string _Text;
        private bool _IsEditingActive;
        private bool _IsEditable;
        private ConditionTargetFormat _ConditionalFormat;
        private ElementBackgroundStyle _ElementBackgroundStyle;
        private System.Drawing.ContentAlignment _TextAlignment;
        /// <summary>
        /// Holds the current value-list entries. ItemsView wraps this plain list, which raises no
        /// change notifications, so every change must be followed by UpdateItemsView.
        /// </summary>
        private readonly List<object> _Items;
        private string _ErrorText;
        /// <summary>
        /// Blocks re-entry into RefreshGeneralProperties. It is also set while RefreshText assigns
        /// Text, which tells the throttled write-back that the change came from the model.
        /// </summary>
        private bool _IsRefreshing;
        private object _SelectedItem;
        private bool _AcceptsReturn;
        private bool _WrapText;
        private bool _AcceptsTab;
        /// <summary>
        /// Written straight through the field by GaugeReaderOnNewMeasurement, with no notification,
        /// and reset through the property after each completed RefreshTextAndItems.
        /// </summary>
        private bool _IsMeasurementInputTriggered;
        /// <summary>
        /// The throttled Text-to-model subscription. It is disposed and possibly recreated on every
        /// mode change.
        /// </summary>
        private IDisposable _TextChangedObservable;
        private LabelDataFormatter _LabelDataFormatter;
        private IDisposable _GaugeSubscription;

        #endregion
        #region Constructors

        public InteractiveTextElementViewModel(InteractiveTextElement element)
            : base(element)
        {
            _GaugeReaderElementConnector = new GaugeReaderElementConnector(element.GaugeParameters.GaugeService);
            _Items = new List<object>();
            // A plain List gives the view no change events, so the view only reflects new items
            // after an explicit Refresh.
            ItemsView = CollectionViewSource.GetDefaultView(_Items);
        }

        #endregion
        #region Properties

        public IMessenger Messenger => MessengerInstance;

        public System.ComponentModel.ICollectionView ItemsView { get; }

        public FontStyle FontStyle
        {
            get => _FontStyle;
            private set => Set(ref _FontStyle, value);
        }

        public BorderStyle BorderStyle
        {
            get => _BorderStyle;
            private set => Set(ref _BorderStyle, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            private set => Set(ref _IsEnabled, value);
        }

        public Padding Padding
        {
            get => _Padding;
            private set => Set(ref _Padding, value);
        }

        public System.Drawing.ContentAlignment TextAlignment
        {
            get => _TextAlignment;
            private set => Set(ref _TextAlignment, value);
        }

        public string DateFormat
        {
            get => _DateFormat;
            private set => Set(ref _DateFormat, value);
        }

        public TextElementMode Mode
        {
            get => _Mode;
            set
            {
                // Set returns false for an unchanged value, so HandleModeChanged, which clears
                // ErrorText and rebuilds the write-back subscription, runs only on a real mode
                // change.
                if (Set(ref _Mode, value))
                {
                    HandleModeChanged();
                }
            }
        }

        public string Text
        {
            get => _Text;
            set
            {
                // Only Select mode with a non-empty list matches the text against the items. For
                // example, with items "Red" and "Green", the text "re" makes "Red" current,
                // because it is the shorter item containing "re". The text "x" clears the
                // selection and shows the NoMatchInList error.
                if (Set(ref _Text, value) && Mode == TextElementMode.Select && _Items.Count > 0)
                {
                    // Text equal to the selected item's string needs no matching and keeps any
                    // existing error.
                    if (SelectedItem != null && SelectedItem.ToString() == Text)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(_Text))
                    {
                        // Position -1 puts the view before its first item, so no item is current.
                        ItemsView.MoveCurrentToPosition(-1);
                        ErrorText = null;
                        return;
                    }

                    var targetItem = FindMatchingItem(Text);

                    if (targetItem != null)
                    {
                        ItemsView.MoveCurrentTo(targetItem);
                        ErrorText = null;
                        return;
                    }

                    ItemsView.MoveCurrentToPosition(-1);
                    ErrorText = ResourceHelper.Format<InteractiveTextElement>("NoMatchInList", _Text);
                }
            }
        }

        public object SelectedItem
        {
            get => _SelectedItem;
            set => Set(ref _SelectedItem, value);
        }

        public bool IsEditingActive
        {
            get => _IsEditingActive;
            set
            {
                // Leaving editing pushes pending text to the model first. Then, when editing ends,
                // or when it starts with RequireFocus set, the error is cleared and the element
                // updates its value.
                if (Set(ref _IsEditingActive, value))
                {
                    if (!_IsEditingActive)
                    {
                        UpdateModelText();
                    }

                    if (!_IsEditingActive || Model.GaugeParameters.RequireFocus)
                    {
                        ErrorText = null;
                        Model.UpdateValue();
                    }

                    // The connector's activity depends on this flag when RequireFocus is set, so
                    // it is recomputed on every change.
                    RefreshGaugeReader();
                }
            }
        }

        public bool IsEditable
        {
            get => _IsEditable;
            set => Set(ref _IsEditable, value);
        }

        public ConditionTargetFormat ConditionalFormat
        {
            get => _ConditionalFormat;
            private set => Set(ref _ConditionalFormat, value);
        }

        public ElementBackgroundStyle ElementBackgroundStyle
        {
            get => _ElementBackgroundStyle;
            private set => Set(ref _ElementBackgroundStyle, value);
        }

        public string ErrorText
        {
            get => _ErrorText;
            private set => Set(ref _ErrorText, value);
        }

        public bool AcceptsReturn
        {
            get => _AcceptsReturn;
            private set => Set(ref _AcceptsReturn, value);
        }

        public bool WrapText
        {
            get => _WrapText;
            private set => Set(ref _WrapText, value);
        }

        public bool AcceptsTab
        {
            get => _AcceptsTab;
            private set => Set(ref _AcceptsTab, value);
        }

        public LabelDataFormatter LabelDataFormatter
        {
            get => _LabelDataFormatter;
            private set => Set(ref _LabelDataFormatter, value);
        }

        private bool IsMeasurementInputTriggered
        {
            get => _IsMeasurementInputTriggered;
            set => Set(ref _IsMeasurementInputTriggered, value);
        }

        #endregion
        #region Non-public methods

        /// <summary>
        /// Considers only items whose string contains the text, compared ordinally and ignoring
        /// case. An item of equal length can only equal the text, so it wins at once. Otherwise the
        /// shortest containing item wins, and the earlier item wins a tie. For example, "ab"
        /// against "xabc", "abcd", "AB" records "xabc" (4), skips "abcd" because it is not shorter,
        /// then returns "AB" as the exact match. The result is null when nothing contains the text.
        /// </summary>
        private object FindMatchingItem(string text)
        {
            var searchTextLength = text.Length;
            object exactMatch = null;
            var nearestMatchLength = int.MaxValue;
            object nearestMatch = null;

            foreach (var item in _Items)
            {
                var itemText = item.ToString();
                var currentItemTextLength = itemText.Length;

                var searchResult = System.Globalization.CultureInfo.CurrentUICulture.CompareInfo.IndexOf(item.ToString(),
                                                                                                         text,
                                                                                                         System.Globalization
                                                                                                                .CompareOptions
                                                                                                                .OrdinalIgnoreCase);
                // Skips items that do not contain the text, or that are no shorter than the best
                // match so far.
                if (nearestMatchLength <= currentItemTextLength || searchResult < 0)
                {
                    continue;
                }

                // search item contains search text and has same size
                // --> exact match
                if (currentItemTextLength == searchTextLength)
                {
                    exactMatch = item;
                    break;
                }

                // search item contains search text 
                // --> save if closest match
                if (itemText.Length < nearestMatchLength)
                {
                    nearestMatchLength = currentItemTextLength;
                    nearestMatch = item;
                }
            }

            return exactMatch ?? nearestMatch;
        }

        /// <summary>
        /// A null list counts as empty. The list is replaced and the view refreshed only when the
        /// contents differ, so an identical list keeps the current position.
        /// </summary>
        private void UpdateAvailableItems(IReadOnlyList<object> newItems)
        {
            if (newItems == null)
            {
                newItems = new object[0];
            }

            if (!CheckEquality(_Items, newItems))
            {
                _Items.Clear();
                _Items.AddRange(newItems);
                UpdateItemsView();
            }
        }

        /// <summary>
        /// Differing counts rule out equality without walking the items. SequenceEqual then
        /// compares item by item with default equality, so order matters.
        /// </summary>
        private static bool CheckEquality<T>(IReadOnlyCollection<T> items1, IReadOnlyCollection<T> items2)
        {
            if (items1.Count != items2.Count)
            {
                return false;
            }

            return items1.SequenceEqual(items2);
        }

        private void UpdateItemsView()
        {
            // Membership is checked before the refresh, so the current position is cleared only
            // when the selected item is no longer in the new list.
            var needCurrentReset = !_Items.Contains(SelectedItem);
            ItemsView.Refresh();

            if (needCurrentReset)
            {
                ItemsView.MoveCurrentToPosition(-1);
            }
        }

        private void UpdateModelText()
        {
            // In Select mode the selected item's string overrides Text. It is written through the
            // field with a manual notification, so the Text setter's matching logic does not run
            // again.
            if (Mode == TextElementMode.Select && SelectedItem != null &&
                !string.Equals(SelectedItem.ToString(), Text, StringComparison.Ordinal))
            {
                _Text = SelectedItem.ToString();
                RaisePropertyChanged(() => Text);
            }

            // Writes when the model differs. It also repeats the write of an empty text while an
            // error is shown, even though the model already holds an empty value.
            if (Model.Value != _Text || (_Text == "" && !string.IsNullOrEmpty(ErrorText)))
            {
                Model.Value = _Text;
            }
        }

        private void GaugeReaderOnNewMeasurement(MeasurementEventArgs e)
        {
            // Stored without notification so that RefreshTextAndItems can read it during the
            // refresh this measurement causes.
            _IsMeasurementInputTriggered = e.Triggered;
            // The value is formatted in the current culture. The Text setter still matches it
            // against the list in Select mode, and the model is then written at once, without the
            // throttle.
            Text = e.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            UpdateModelText();

            // Only a triggered measurement on a focus-bound element with AdvanceFocus set moves
            // focus on to the next element.
            if (e.Triggered && Model.GaugeParameters.RequireFocus && Model.GaugeParameters.AdvanceFocus)
            {
                Messenger.Send(new MoveFocusMessage(MoveFocusMessage.Direction.Next));
            }
        }

        private void ElementOnChanged(object sender, PropertyChangedEventArgs e)
        {
            // Sorts element property names into three refresh groups. Names that are not listed
            // cause no refresh.
            switch (e.PropertyName)
            {
                case "ElementBackgroundStyle":
                case "Border":
                case "Font":
                case "Formatter":
                case "TextAlignment":
                case "Padding":
                case "Enabled":
                case "HasInvalidExpression":
                case "AcceptsReturn":
                case "AcceptsTab":
                    RefreshGeneralProperties();
                    break;
                case "Text":
                    RefreshTextAndItems();
                    break;
                case "GaugeChannel":
                case "HandInputDeviceIndex":
                case "RequireFocus":
                case "UseTrigger":
                    RefreshGaugeReader();
                    break;
            }
        }

        /// <summary>
        /// A value update can affect style, text, list and gauge state, so all three refreshes run.
        /// </summary>
        private void ElementOnValueUpdated(object sender, EventArgs e)
        {
            RefreshGeneralProperties();
            RefreshTextAndItems();
            RefreshGaugeReader();
        }

        private void ElementOnWriteError(object sender, WriteErrorEventArgs e)
        {
            ErrorText = e.Error;
        }

        private void ElementOnWriteSuccess(object sender, EventArgs e)
        {
            ErrorText = null;
        }

        private void RefreshGeneralProperties()
        {
            if (_IsRefreshing)
            {
                return;
            }

            _IsRefreshing = true;
            ElementBackgroundStyle = Model.ElementBackgroundStyle;

            // Outside design mode the value always counts as calculated. In design mode it counts
            // only when CalculatedValue is neither null nor DBNull.
            var calculated = !Model.DesignMode || Model.CalculatedValue != null && !Equals(Model.CalculatedValue, DBNull.Value);

            var fontStyle = Model.Font;

            // Font precedence: an invalid expression turns the font red, an uncalculated value
            // turns it light gray, and otherwise a conditional format replaces the font when a
            // formatter exists and the format lists "Font". ConditionalFormat is updated only in
            // that last branch.
            if (Model.HasInvalidExpression)
            {
                fontStyle = new FontStyle(System.Windows.Media.Colors.Red, fontStyle);
            }
            else if (!calculated)
            {
                fontStyle = new FontStyle(System.Windows.Media.Colors.LightGray, fontStyle);
            }

            else
            {
                ConditionalFormat = Model.GetResultFormat();

                if (Model.Formatter != null && ConditionalFormat != null && ConditionalFormat.Properties.Contains("Font"))
                {
                    fontStyle = ConditionalFormat.ResultingFont;
                }
            }

            FontStyle = fontStyle;

            Padding = Model.Padding;
            BorderStyle = Model.Border;
            TextAlignment = Model.TextAlignment;

            var systemVar = SystemVarHelper.GetVariable(Model) as IWritableSystemVar;
            // A writable system variable behind the element can veto editing. Without one, Enabled
            // alone decides.
            IsEnabled = Model.Enabled && (systemVar?.CanWrite(Model) ?? true);
            IsEditable = true;

            AcceptsReturn = Model.AcceptsReturn;
            WrapText = Model.WrapText;
            AcceptsTab = Model.AcceptsTab;

            // Uses the date formatter's format when there is one, and otherwise falls back to "G",
            // the general date/time pattern.
            DateFormat = (Model.Formatter as DateLabelDataFormatter)?.DateFormat ?? "G";

            LabelDataFormatter = Model.Formatter;

            _IsRefreshing = false;
        }

        /// <summary>
        /// Extracts the arguments of the top-level system variable in the element's Text expression
        /// and asks the variable for its return type with them. It returns null when the element
        /// has no page or report, which sends RefreshAvailableItems down the non-date branch.
        /// </summary>
        private SystemVarDataType GetSystemVarReturnType(IWritableSystemVar systemVar)
        {
            var report = Model.Page?.Report;

            if (report != null)
            {
                SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments(Model.Text,
                                                                                                 report.SystemInformation,
                                                                                                 false,
                                                                                                 out _,
                                                                                                 out var arguments);

                return systemVar.GetReturnType(new CallingContext(new PiWebSystemVarUserData(Model)), arguments);
            }

            return null;
        }

        private void RefreshTextAndItems()
        {
            // While the user is editing, the refresh is skipped unless RequireFocus is set, a
            // device index above -1 is configured, and the change came from a triggered
            // measurement. For example, editing with RequireFocus, device 0 and a triggered
            // measurement still refreshes.
            if (IsEditingActive && (!Model.GaugeParameters.RequireFocus || Model.GaugeParameters.HandInputDeviceIndex <= -1 ||
                                    (Model.GaugeParameters.RequireFocus && !IsMeasurementInputTriggered)))
            {
                return;
            }

            RefreshText();
            RefreshAvailableItems();
            IsMeasurementInputTriggered = false;
        }

        private void RefreshText()
        {
            // In design mode with no calculated value, the variable description of the expression
            // replaces the model value.
            var text = Model.Value;

            if (Model.CalculatedValue == null && Model.DesignMode)
            {
                Globals.Globals.TryGetVariableDescription(Model, Model.Text, out text);
            }

            // Setting Text under the flag keeps the throttled subscription from writing this
            // model-originated text back.
            _IsRefreshing = true;
            Text = text;
            _IsRefreshing = false;
        }

        private void RefreshAvailableItems()
        {
            // The mode follows the bound variable. A DateTime variable gets no list and uses
            // CalendarWeek for the "CW" date format, otherwise Date. Other variables load their
            // value list: NoValueList and ExtensibleValueList give Text for an empty list and
            // EditSelect otherwise, ExclusiveValueList gives Select, and any other type throws.
            var systemVar = SystemVarHelper.GetVariable(Model) as IWritableSystemVar;
            if (systemVar != null)
            {
                // The text is saved before the list and the mode change and then assigned again,
                // so it is checked against the final mode and list.
                var text = Text;

                if (GetSystemVarReturnType(systemVar) == SystemVarDataType.DateTime)
                {
                    UpdateAvailableItems(null);
                    Mode = (LabelDataFormatter as DateLabelDataFormatter)?.DateFormat == "CW"
                               ? TextElementMode.CalendarWeek
                               : TextElementMode.Date;
                }
                else
                {
                    UpdateAvailableItems(systemVar.GetValueList(Model));

                    switch (systemVar.ValueListType)
                    {
                        case SystemVariables.ValueListType.NoValueList: case SystemVariables.ValueListType.ExtensibleValueList:
                            Mode = _Items.IsNullOrEmpty() ? TextElementMode.Text : TextElementMode.EditSelect;
                            break;
                        case SystemVariables.ValueListType.ExclusiveValueList:
                            Mode = TextElementMode.Select;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown value list type: {systemVar.ValueListType}");
                    }
                }

                // In Select mode the field is cleared first, so that an unchanged text is matched
                // against the new list too.
                if (Mode == TextElementMode.Select)
                {
                    _Text = null;
                }

                Text = text;
            }
            else
            {
                // Without a writable system variable the element is plain text with an empty list.
                Mode = TextElementMode.Text;
                var text = Text;

                UpdateAvailableItems(null);

                if (!string.Equals(Text, text, StringComparison.Ordinal))
                {
                    Text = text;
                }
            }
        }

        private void RefreshGaugeReader()
        {
            // The connector stays active while focus is not required, or while editing is active.
            _GaugeReaderElementConnector.GaugeChannel = Model.GaugeParameters.GaugeChannel;
            _GaugeReaderElementConnector.NeedsTrigger = Model.GaugeParameters.UseTrigger;
            _GaugeReaderElementConnector.DeviceIndex = Model.GaugeParameters.HandInputDeviceIndex;
            _GaugeReaderElementConnector.IsActive = !Model.GaugeParameters.RequireFocus || IsEditingActive;
        }

        /// <summary>
        /// Hooks the element's four events and the gauge stream, then sets up the write-back for
        /// the current mode before the full refresh. It always returns true.
        /// </summary>
        public override bool NavigateTo()
        {
            Model.Changed += ElementOnChanged;
            Model.ValueUpdated += ElementOnValueUpdated;
            Model.WriteError += ElementOnWriteError;
            Model.WriteSuccess += ElementOnWriteSuccess;

            // Subscribes to the connector's "NewMeasurement" event by name. ObserveOnDispatcher
            // delivers each measurement on the dispatcher of the thread that calls NavigateTo
            // before bindable state is touched.
            _GaugeSubscription = Observable.FromEventPattern<MeasurementEventArgs>(_GaugeReaderElementConnector, "NewMeasurement")
                                           .ObserveOnDispatcher()
                                           .Subscribe(e => GaugeReaderOnNewMeasurement(e.EventArgs));

            HandleModeChanged();
            RefreshGeneralProperties();
            RefreshTextAndItems();

            return true;
        }

        private void HandleModeChanged()
        {
            ErrorText = null;
            _TextChangedObservable?.Dispose();

            if (Mode == TextElementMode.Text || Mode == TextElementMode.Date)
            {
                // Throttle restarts the 500 ms wait on every change and forwards only the last
                // one. For example, typing "1", "12", "123" within 500 ms causes a single
                // UpdateModelText. Select and EditSelect get no such subscription, so their text
                // reaches the model only when editing ends or a measurement arrives.
                _TextChangedObservable = ObservePropertyChanged(nameof(Text))
                                        .Where(ev => !_IsRefreshing)
                                        .Throttle(TimeSpan.FromMilliseconds(500))
                                        .ObserveOnDispatcher()
                                        .Subscribe(_ => UpdateModelText());
            }
        }

        public override bool NavigateFrom(bool closing)
        {
            // Removes exactly what NavigateTo added, and switches off the connector regardless of
            // RequireFocus. It always returns true.
            Model.Changed -= ElementOnChanged;
            Model.ValueUpdated -= ElementOnValueUpdated;
            Model.WriteError -= ElementOnWriteError;
            Model.WriteSuccess -= ElementOnWriteSuccess;

            _GaugeSubscription?.Dispose();
            _TextChangedObservable?.Dispose();

            _GaugeReaderElementConnector.IsActive = false;
            return true;
        }

        #endregion
    }
}
