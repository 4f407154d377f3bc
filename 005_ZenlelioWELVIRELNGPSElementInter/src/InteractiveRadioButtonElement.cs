/*
 * Implements a report element that acts as a radio button tied to a writable system variable, plus
 * a label whose text is a formula. Checking it writes CheckedValue into the variable through
 * SetValue. Data updates and change notifications from the variable run UpdateValue, which
 * re-evaluates the text and then derives the checked state by comparing the variable's current
 * value with CheckedValue. The state is saved and restored through Serialize and Deserialize, with
 * BeginDeserialization resetting every field first. UpdateValue marks the cached text and value as
 * valid, and BeginDeserialization marks them stale again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements
{
    /// <summary>
    /// This element is used as a checkbox/radiobutton within the report.
    /// It has a boolean value, which can be used for measurements or reports.
    /// </summary>
    [Icon(typeof(InteractiveRadioButtonElement))]
    [Floaty(typeof(Label.LabelElementFloatyView), typeof(Label.LabelElementFloatyViewModel))]
    [I18NTooltip("Tooltip", typeof(InteractiveRadioButtonElement))]
    [I18NDescription("Description", typeof(InteractiveRadioButtonElement))]
    [PopupMenu(typeof(WritableSystemVarConnectedElementPopupMenu), false, Position = 90, Separator = false, TopMostPopup = true)]
    [InteractivePresentation(typeof(InteractiveRadioButtonElementViewModel))]
    public class InteractiveRadioButtonElement : InteractiveElement, ILabelElement, IWritableSystemVarConnectedElement
    {
        /// <summary>
        /// Raw text formula; it is evaluated in UpdateText to produce _CalculatedValue and _Value.
        /// </summary>
        private string _Text;

        /// <summary>The value (a mathematical expression or the direct value) entered by the user</summary>
        private string _Variable;
        /// <summary>
        /// False until the first UpdateValue, and again after BeginDeserialization; the Value
        /// getter uses it to evaluate lazily.
        /// </summary>
        private bool _ValueInitialized;

        /// <summary>
        /// DBNull means "not evaluated or invalid expression"; CalculatedValue maps it to null, so
        /// _Value becomes "".
        /// </summary>
        private object _CalculatedValue = DBNull.Value;

        /// <summary>The calculated value</summary>
        private string _Value = "";

        private FontStyle _Font = FontStyle.DefaultFontStyle;
        /// <summary>
        /// Fixed instance; the BackgroundStyle setter ignores assignments.
        /// </summary>
        private readonly Label.BackgroundStyle _BackgroundStyle = new DefaultBackgroundStyle();
        /// <summary>
        /// Value written to the variable when the button is checked, and compared against the
        /// variable's value to derive the checked state.
        /// </summary>
        private string _CheckedValue;
        private bool _IsChecked;

        public override bool TabStopEnabled { get; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public InteractiveRadioButtonElement() : base(new WELVIREL.Globals.UnitSize(25, 6, WELVIREL.Globals.PageUnit.Mm), AllowedTransformation.None)
        {
            // Goes through the Text setter, so _RefreshTextOnUpdate is already true before the
            // first data update.
            Text = DisplayName;
            SupportsHyperRefs = false;
        }

        public event EventHandler<WriteErrorEventArgs> WriteError;

        public override bool AllowDesignTimeInterAction { get; }

        [Browsable(false)]
        public override bool NeedBorder => false;

        public override Data.MeasurementDataType RequestedMeasurementDataOnUpdate => Data.MeasurementDataType.None;

        /// <summary>
        /// Checked state of checkbox
        /// </summary>
        [I18NName("Prop.IsChecked", typeof(InteractiveCheckBoxElement))]
        [I18NDescription("IsChecked", typeof(InteractiveCheckBoxElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                // Assigning the current state does nothing, so there is no write and no
                // notification.
                if (_IsChecked != value)
                {
                    _IsChecked = value;

                    // Only checking writes to the variable; unchecking leaves it unchanged,
                    // because another button sharing the variable is expected to write its own
                    // value.
                    if (_IsChecked)
                    {
                        SetValue(CheckedValue);
                    }

                    // Raised after the write, so listeners already see the variable's new value.
                    OnChanged("IsChecked");
                }
            }
        }

        public override string Description => _Text ?? "";

        [I18NName("Prop.CheckedValue", typeof(InteractiveRadioButtonElement))]
        [I18NDescription("CheckedValue", typeof(InteractiveRadioButtonElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(WritableSystemValueListPropertyViewModel))]
        public string CheckedValue
        {
            get => _CheckedValue;
            set => Set(ref _CheckedValue, value);
        }

        /// <summary>
        /// Set by UpdateText when the text formula fails to parse or evaluate, and cleared by the
        /// next successful evaluation.
        /// </summary>
        private bool _HasInvalidExpression;
        public bool HasInvalidExpression
        {
            get => _HasInvalidExpression;
            private set => Set(ref _HasInvalidExpression, value);
        }

        #region Update
        protected override void DoUpdateData()
        {
            base.DoUpdateData();

            // Only update if a writable systemvar is connected or the text has to be refreshed
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar ||
                _RefreshTextOnUpdate)
            {
                // Without a writable variable and with text that references no system variable,
                // the evaluated text cannot change, so the update is skipped.
                UpdateValue();
            }
        }

        private void UpdateCheckState()
        {
            // Check if we need to update the check state
            try
            {
                // Only a writable variable can drive the checked state; for other variables the
                // value is still read but then ignored.
                var underlyingSystemVar = SystemVarHelper.GetVariable(this) is IWritableSystemVar;

                var rawValue = GetSystemVarRawValue();
                // The raw value is compared as a string. For example, with CheckedValue "B", a
                // variable value of "B" checks the button and "A" unchecks it.
                var underlyingValue = (string)TypeTools.ConvertValue(rawValue, SystemVarDataType.String);

                // The value doesn't change if its not an underlying system var
                if (underlyingSystemVar)
                {
                    // Set Value
                    if (_IsChecked != Equals(underlyingValue, _CheckedValue))
                    {
                        // Flips the field directly instead of using the IsChecked setter, so the
                        // derived state is not written back to the variable.
                        _IsChecked = !_IsChecked;
                        OnChanged("IsChecked");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Evaluates the PrimaryVariable expression against the report's system information with
        /// the current culture; returns null when the element is not yet on a page in a report.
        /// </summary>
        private object GetSystemVarRawValue()
        {
            var report = Page?.Report;
            if (report == null)
            {
                return null;
            }

            return SystemExpressionEngine.ThreadInstance.ParseAndEval(report.SystemInformation, new PiWebSystemVarUserData(this), PrimaryVariable, new FormatInformations(CultureInfo.CurrentCulture));
        }

        private void UnderlyingSystemVarChanged(object sender, EventArgs e)
        {
            // Change notifications may come from another thread; Send runs the handler
            // synchronously on the report's context before UpdateValue touches element state.
            var context = Page?.Report.SynchronizationContext;
            if (context != null && !context.CheckAccess())
            {
                context.Send(() => UnderlyingSystemVarChanged(sender, e));
                return;
            }

            UpdateValue();
        }

        private void SetValue(string value)
        {
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar sysvar)
            {
                try
                {
                    // Detached during the write so the element's own write does not trigger
                    // UpdateValue on itself in the middle of setting IsChecked.
                    sysvar.Changed -= UnderlyingSystemVarChanged;
                    sysvar.SetRawValue(this, value);
                }
                catch (Exception ex)
                {
                    // Write failures do not propagate; they are reported only through WriteError
                    // with the exception message.
                    WriteError?.Invoke(this, new WriteErrorEventArgs(ex.Message));
                }
                finally
                {
                    // Runs even when the write throws, so the element keeps getting notified of
                    // later changes made by others.
                    sysvar.Changed += UnderlyingSystemVarChanged;
                }
            }
        }


        #endregion

        /// <summary>
        /// Registers the variable expression and the text formula so the element is updated when
        /// either one's inputs change.
        /// </summary>
        protected override void AddDependentVariables(ICollection<string> dependentVariables)
        {
            base.AddDependentVariables(dependentVariables);

            if (!string.IsNullOrEmpty(PrimaryVariable))
            {
                dependentVariables.Add(PrimaryVariable);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                dependentVariables.Add(Text);
            }
        }

        protected override void UpdateDependentVariables(Version version)
        {
            base.UpdateDependentVariables(version);

            // Rewrites the stored expressions to match the given version; the fields are set
            // directly, so no change notifications are raised.
            _Variable = SystemVarConverter.UpdateExpression(_Variable, version);
            _Text = SystemVarConverter.UpdateExpression(_Text, version);
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // Empty or null strings are omitted; Deserialize then leaves the nulls set by
            // BeginDeserialization.
            if (!string.IsNullOrEmpty(Text))
            {
                node.WriteStringElement("Text", Text);
            }

            if (!string.IsNullOrEmpty(PrimaryVariable))
            {
                node.WriteStringElement("Value", PrimaryVariable);
            }

            if (!string.IsNullOrEmpty(CheckedValue))
            {
                node.WriteStringElement("CheckedValue", CheckedValue);
            }

            // Written only when true; a missing element reads back as false because
            // BeginDeserialization resets the flag.
            if (IsChecked)
            {
                node.WriteBooleanElement("IsChecked", IsChecked);
            }

            node.PushNode("FontStyle");
            // The font is always written, even when it is the default style.
            Font.Serialize(node);
            node.PopNode();
        }

        public override bool Deserialize(IReadableNode node)
        {
            // Base elements take precedence; only names the base does not handle reach the switch.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "Text":
                    // Fields are assigned directly, bypassing the setters, so loading neither
                    // writes to the variable nor clears CheckedValue as the PrimaryVariable setter
                    // would.
                    _Text = node.ReadStringElement();
                    return true;

                case "Value":
                    _Variable = node.ReadStringElement();
                    return true;

                case "CheckedValue":
                    _CheckedValue = node.ReadStringElement();
                    return true;

                case "IsChecked":
                    _IsChecked = node.ReadBooleanElement();
                    return true;

                case "FontStyle":
                    _Font = FontStyle.Deserialize(node);
                    return true;
            }

            // Unknown node names are left for the caller to handle.
            return false;
        }

        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);

            // Clears all state before reading, so fields absent from the stored data keep their
            // defaults instead of earlier values.
            _Text = _Variable = _CheckedValue = null;
            _IsChecked = false;
            _CalculatedValue = DBNull.Value;
            _Value = "";
            // Forces the next Value read to re-evaluate against the loaded text.
            _ValueInitialized = false;
        }

        public override void AdjustProperties(DescriptorCollection<PiWeb.PropertyGrid.PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors["PrimaryVariable"].EditorProperties.Position = 1;
            propertyDescriptors["Text"].EditorProperties.Position = 2;
            propertyDescriptors["IsChecked"].EditorProperties.Position = 3;
            propertyDescriptors["CheckedValue"].EditorProperties.Position = 4;

            propertyDescriptors["Border"].EditorProperties.Position = 1;
            propertyDescriptors["Font"].EditorProperties.Position = 2;

            propertyDescriptors.Remove("BackgroundBrush");
            // With a writable variable, the checked state comes from the variable, so only
            // CheckedValue can be edited; without one, there is nothing to compare against, so
            // only IsChecked is shown.
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar)
            {
                propertyDescriptors.Remove("IsChecked");
            }
            else
            {
                propertyDescriptors.Remove("CheckedValue");
            }
        }

        #region ILabelElement implementation
        [Browsable(false)]
        public string Name
        {
            // Fixed empty name; the setter discards assignments.
            get => string.Empty;
            set { }
        }

        public Label.LabelSizeMode AutoSizeMode => LabelSizeMode.None;

        [I18NName("Prop.Text", typeof(LabelElement))]
        [I18NDescription("Text", typeof(LabelElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
        public string Text
        {
            get => _Text;

            set
            {
                if (_Text != value)
                {
                    _Text = value;
                    // Makes the next DoUpdateData evaluate the new formula even when no writable
                    // variable is connected.
                    _RefreshTextOnUpdate = true;
                    OnChanged("Text");
                }
            }
        }

        public string Value
        {
            get
            {
                // Lazy first evaluation; later reads return the cached string until UpdateValue
                // runs again.
                if (!_ValueInitialized) UpdateValue();
                return _Value;
            }
            // Assigning writes to the connected variable instead of the cached text; _Value
            // changes only after the next UpdateValue.
            set => SetValue(value);
        }

        public object CalculatedValue => _CalculatedValue == DBNull.Value ? null : _CalculatedValue;

        [Style(false)]
        [ConditionalStyle]
        [I18NName("Prop.Font", typeof(LabelElement))]
        [I18NDescription("Font", typeof(LabelElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public FontStyle Font
        {
            get => _Font;
            set
            {
                if (!Equals(_Font, value))
                {
                    _Font = value;
                    OnChanged("Font");
                }
            }
        }

        public Label.BackgroundStyle BackgroundStyle
        {
            get => _BackgroundStyle;
            set { }
        }

        public ContentAlignment TextAlignment
        {
            // Alignment is fixed; assignments are ignored.
            get => ContentAlignment.MiddleLeft;
            set { }
        }
        #endregion

        #region ILabelDataProvider implementation

        public bool IsValueCalculated { get; private set; }

        public LabelDataFormatter Formatter => null;

        /// <summary>
        /// True while the text formula must be re-evaluated on each data update: after a text
        /// change, when the formula references a system variable, or after an invalid expression.
        /// </summary>
        bool _RefreshTextOnUpdate = false;


        /// <summary>
        /// UpdateText runs first so the text shown and the checked state are refreshed in the same
        /// pass before ValueUpdated is raised.
        /// </summary>
        public void UpdateValue()
        {
            UpdateText();
            UpdateCheckState();

            IsValueCalculated = true;
            _ValueInitialized = true;

            ValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateText()
        {
            // Without a report, or with null text, the raw text is used as is; null text yields an
            // empty _Value.
            object newValue = _Text;

            // Nur mit Report auswerten
            var report = Page?.Report;
            if (report != null && _Text != null)
            {
                try
                {
                    newValue = SystemExpressionEngine.ThreadInstance.ParseAndEval(report.SystemInformation, new PiWebSystemVarUserData(this),
                        _Text, out var detectedSystemVar);
                    // A formula without system variables cannot change later, so it stops being
                    // re-evaluated on updates.
                    _RefreshTextOnUpdate = detectedSystemVar != null;
                    HasInvalidExpression = false;
                }
                catch (WELVIREL.Globals.SystemExpressions.Exceptions.LanguageException)
                {
                    HasInvalidExpression = true;
                    _RefreshTextOnUpdate = true;
                    // DBNull makes CalculatedValue null and _Value empty; only LanguageException
                    // is caught here, so any other exception reaches UpdateValue's caller.
                    newValue = DBNull.Value;
                }
            }

            _CalculatedValue = newValue;
            _Value = CalculatedValue?.ToString() ?? "";
        }

        public event EventHandler ValueUpdated;

        #endregion
        [I18NName("Prop.Variable", typeof(InteractiveRadioButtonElement))]
        [I18NDescription("Variable", typeof(InteractiveRadioButtonElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel), RefreshEditorOnChange = true)]
        [FormulaPropertyMetadata(ShowOnlyWritableVariables = true, AutoGrow = true)]
        public string PrimaryVariable
        {
            get => _Variable;

            set
            {
                if (_Variable != value)
                {
                    _Variable = value;
                    // Clears the field directly, without a change notification for CheckedValue,
                    // so a checked value picked for the previous variable is not kept for the new
                    // one.
                    _CheckedValue = null;

                    OnChanged("PrimaryVariable");
                }
            }
        }
    }
}
