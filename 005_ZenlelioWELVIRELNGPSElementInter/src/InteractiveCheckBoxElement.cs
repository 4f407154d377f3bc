using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements
{
    /// <summary>
    /// A check box is a non formattable element (like label element) that can be used in interactive reports. This kind of report uses most element types
    /// but is not comparable.
    /// </summary>
    [Icon(typeof(InteractiveCheckBoxElement))]
    [Floaty(typeof(LabelElementFloatyView), typeof(LabelElementFloatyViewModel))]
    [I18NTooltip("Tooltip", typeof(InteractiveCheckBoxElement))]
    [I18NDescription("Description", typeof(InteractiveCheckBoxElement))]
    [PopupMenu(typeof(WritableSystemVarConnectedElementPopupMenu), false, Position = 90, Separator = false, TopMostPopup = true)]
    [InteractivePresentation(typeof(ViewModels.InteractiveCheckBoxElementViewModel))]
    public class InteractiveCheckBoxElement : InteractiveElement, ILabelElement, IWritableSystemVarConnectedElement, ISystemVarConnectedElement
    {
        #region members

        #region private

        /// <summary>
        /// DBNull marks "not yet calculated" so that a real null result from the expression can be
        /// told apart; CalculatedValue maps it back to null for callers.
        /// </summary>
        private object _CalculatedValue = DBNull.Value;
        private string _Text;
        private string _Value = "";
        /// <summary>
        /// Stays false until UpdateValue has run once, so the first read of Value evaluates the
        /// text lazily; BeginDeserialization resets it so loaded text is evaluated again.
        /// </summary>
        private bool _ValueInitialized;
        private string _PrimaryVariable;
        private string _CheckedValue;
        private string _UncheckedValue;
        private bool _IsChecked;
        private FontStyle _Font = FontStyle.DefaultFontStyle;
        private readonly BackgroundStyle _BackgroundStyle = new DefaultBackgroundStyle();

        private bool _HasInvalidExpression;
        /// <summary>
        /// Set when Text changes, when the text expression uses a variable, or when it failed to
        /// parse; DoUpdateData then re-evaluates even if the primary variable is not writable.
        /// </summary>
        private bool _RefreshTextOnUpdate;

        #endregion

        #endregion

        #region constructor

        /// <summary>
        /// Creates a <see cref="InteractiveCheckBoxElement"/> instance.
        /// </summary>
        public InteractiveCheckBoxElement()
            : base(new UnitSize(25, 6, PageUnit.Mm), AllowedTransformation.Size)
        {
            // Text starts as the display name, so a new check box shows a caption before any
            // expression is entered.
            SupportsHyperRefs = false;
            Text = DisplayName;
        }

        #endregion

        #region IInteractiveElement implementation

        /// <summary>
        /// Event for write access errors
        /// </summary>
        public event EventHandler<WriteErrorEventArgs> WriteError;

        /// <summary>
        /// <see cref="IInteractiveElement.AllowDesignTimeInterAction"/>
        /// </summary>
        public override bool AllowDesignTimeInterAction { get; }

        #endregion

        #region BoardElement overrides

        /// <inheritdoc/>
        public override bool TabStopEnabled { get; } = true;
        #endregion

        #region Element overrides

        /// <summary>
        /// Whether the element needs a border or not
        /// </summary>
        [Browsable(false)]
        public override bool NeedBorder => false;

        /// <summary>
        /// Returns the content as string.
        /// </summary>
        public override string Description => _Text ?? "";

        /// <summary>
        /// Gets or sets the value, which will be set if the check box is checked.
        /// </summary>
        [I18NName("Prop.CheckedValue", typeof(InteractiveCheckBoxElement))]
        [I18NDescription("CheckedValue", typeof(InteractiveCheckBoxElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(WritableSystemValueListPropertyViewModel))]
        public string CheckedValue
        {
            get
            {
                return _CheckedValue;
            }
            set
            {
                if (_CheckedValue != value)
                {
                    _CheckedValue = value;
                    OnChanged("CheckedValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value, which will be set if the check box is unchecked.
        /// </summary>
        [I18NName("Prop.UncheckedValue", typeof(InteractiveCheckBoxElement))]
        [I18NDescription("UncheckedValue", typeof(InteractiveCheckBoxElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(WritableSystemValueListPropertyViewModel))]
        public string UncheckedValue
        {
            get
            {
                return _UncheckedValue;
            }
            set
            {
                if (_UncheckedValue != value)
                {
                    _UncheckedValue = value;
                    OnChanged("UncheckedValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the check box is checked or not. Only if "Variable" is not writable.
        /// </summary>
        [I18NName("Prop.IsChecked", typeof(InteractiveCheckBoxElement))]
        [I18NDescription("IsChecked", typeof(InteractiveCheckBoxElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    // Writes the matching configured value through to the variable; SetValue does
                    // nothing when the variable is not writable, so in that case only the local
                    // flag changes.
                    SetValue(_IsChecked ? CheckedValue : UncheckedValue);
                    OnChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Specifies whether or not the current expression is valid or not.
        /// </summary>
        public bool HasInvalidExpression
        {
            get { return _HasInvalidExpression; }
            private set { Set(ref _HasInvalidExpression, value, "HasInvalidExpression"); }
        }

        /// <summary>
        /// Does the values update.
        /// </summary>
        protected override void DoUpdateData()
        {
            if (Page == null)
            {
                return;
            }

            base.DoUpdateData();

            // A writable variable can change from outside the element, so the check state is
            // refreshed on every update; otherwise only a text that depends on variables or is
            // still invalid needs re-evaluation.
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar || _RefreshTextOnUpdate)
            {
                UpdateValue();
            }
        }

        /// <summary>
        /// Updates the check state using the current calculated value.
        /// </summary>
        private void UpdateCheckState()
        {
            try
            {
                bool isWritable = SystemVarHelper.GetVariable(this) is IWritableSystemVar;
                object currentValue = GetSystemVarRawValue();

                // The variable value is compared as a string with CheckedValue, so for example a
                // numeric 1 matches a CheckedValue of "1"; any other value, including
                // UncheckedValue, counts as unchecked.
                string currentRawValue = (string)TypeTools.ConvertValue(currentValue, SystemVarDataType.String, null);
                // Only a writable variable drives the check state; for a read-only one IsChecked
                // stays the stored design value.
                if (isWritable && Equals(currentRawValue, _CheckedValue) != _IsChecked)
                {
                    // The field is set directly instead of through IsChecked, because the setter
                    // would write the value back to the variable it was just read from.
                    _IsChecked = !_IsChecked;
                    OnChanged("IsChecked");
                }
            }
            catch (Exception)
            {
                // Keep old state if value couldn't be read.
            }
        }

        /// <summary>
        /// Gets the raw current value of the variable.
        /// </summary>
        private object GetSystemVarRawValue()
        {
            // Without a report there is nothing to evaluate against; null then converts to a
            // string that matches CheckedValue only if that is null too.
            if (Page?.Report == null)
            {
                return null;
            }

            return SystemExpressionEngine.ThreadInstance.ParseAndEval(Page.Report.SystemInformation, new PiWebSystemVarUserData(this), PrimaryVariable, new FormatInformations(CultureInfo.CurrentCulture, null));
        }

        /// <summary>
        /// Parses the input value with the variables suffix and sets the variable to the new value.
        /// </summary>
        /// <param name="value"></param>
        private void SetValue(string value)
        {
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar v)
            {
                try
                {
                    v.SetRawValue(this, value);
                }
                catch (Exception ex)
                {
                    // Write failures are passed on as an event with the message, so the caller
                    // decides how to show them; the stored state is not rolled back.
                    WriteError?.Invoke(this, new WriteErrorEventArgs(ex.Message));
                }
            }
        }

        /// <summary>
        /// Gets all variables that the element uses in expressions.
        /// </summary>
        /// <param name="dependentVariables"><see cref="Element.AddDependentVariables"/></param>
        protected override void AddDependentVariables(ICollection<string> dependentVariables)
        {
            base.AddDependentVariables(dependentVariables);

            if (!string.IsNullOrEmpty(PrimaryVariable))
            {
                dependentVariables.Add(PrimaryVariable);
            }

            // The caption is itself an expression, so its text is registered as a dependency too,
            // letting variables used in it trigger updates.
            if (!string.IsNullOrEmpty(Text))
            {
                dependentVariables.Add(Text);
            }
        }

        /// <summary>
        /// Updates all variables to match a newer version.
        /// </summary>
        /// <param name="version">The new version.</param>
        protected override void UpdateDependentVariables(Version version)
        {
            base.UpdateDependentVariables(version);

            // Both expressions are migrated on the fields directly so the conversion raises no
            // change notifications.
            _PrimaryVariable = SystemVarConverter.UpdateExpression(_PrimaryVariable, version);

            _Text = SystemVarConverter.UpdateExpression(_Text, version);
        }

        /// <summary>
        /// Serializes the object with the specified writer. <see cref="Element.Serialize(IWritableNode)"/>
        /// </summary>
        /// <param name="node">Specifies the node where properties are serialized to.</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            if (!string.IsNullOrEmpty(Text))
            {
                node.WriteStringElement(nameof(Text), Text);
            }

            if (!string.IsNullOrEmpty(PrimaryVariable))
            {
                // Stored under the element name "Value" rather than PrimaryVariable; Deserialize
                // reads the same name, so both must be changed together.
                node.WriteStringElement("Value", PrimaryVariable);
            }

            if (!string.IsNullOrEmpty(CheckedValue))
            {
                node.WriteStringElement(nameof(CheckedValue), CheckedValue);
            }

            if (!string.IsNullOrEmpty(UncheckedValue))
            {
                node.WriteStringElement(nameof(UncheckedValue), UncheckedValue);
            }

            // Only true is written; a missing element reads back as false because
            // BeginDeserialization resets the flag.
            if (IsChecked)
            {
                node.WriteBooleanElement(nameof(IsChecked), IsChecked);
            }

            node.PushNode("FontStyle");
            // A null font would break serialization, so it is replaced by the default first; this
            // setter raises a change notification during saving.
            if (Font == null)
            {
                Font = FontStyle.DefaultFontStyle;
            }

            Font.Serialize(node);
            node.PopNode();
        }

        /// <summary>
        /// Specifies if a subnode of the element is supported for deserialization.
        /// </summary>
        /// <param name="node">Specifies the node where properties are deserialized from.</param>
        /// <returns>true if node is supported and has been deserialized; false if node is not supported</returns>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case nameof(Text):
                    // Fields are set directly so loading raises no change notifications and,
                    // unlike the IsChecked and PrimaryVariable setters, writes no variable and
                    // clears no values.
                    _Text = node.ReadStringElement();
                    return true;

                case "Value":
                    _PrimaryVariable = node.ReadStringElement();
                    return true;

                case nameof(CheckedValue):
                    _CheckedValue = node.ReadStringElement();
                    return true;

                case nameof(UncheckedValue):
                    _UncheckedValue = node.ReadStringElement();
                    return true;

                case nameof(IsChecked):
                    _IsChecked = node.ReadBooleanElement();
                    return true;

                case "FontStyle":
                    _Font = FontStyle.Deserialize(node);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Called when the deserialization of the element's properties started. <see cref="Element.BeginDeserialization"/>
        /// </summary>
        /// <param name="version">Layout version of deserialized properties</param>
        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            // Every optional element must start from its default, because Serialize omits empty
            // and default values and a missing node must read back as that default.
            _Text = _PrimaryVariable = _CheckedValue = _UncheckedValue = null;
            _IsChecked = false;

            _CalculatedValue = DBNull.Value;
            // Cached results of the previous content are dropped so the next read of Value
            // evaluates the newly loaded text.
            _Value = "";

            _ValueInitialized = false;
        }

        /// <summary>
        /// Adjusts the element properties to be displayed properly. <see cref="Element.AdjustProperties"/>
        /// </summary>
        /// <param name="propertyDescriptors">Properties to adjust</param>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // Border and Font reuse positions 1 and 2, which only makes sense if positions are
            // counted within each category.
            propertyDescriptors[nameof(PrimaryVariable)].EditorProperties.Position = 1;
            propertyDescriptors[nameof(Text)].EditorProperties.Position = 2;
            propertyDescriptors[nameof(IsChecked)].EditorProperties.Position = 3;
            propertyDescriptors[nameof(CheckedValue)].EditorProperties.Position = 4;
            propertyDescriptors[nameof(UncheckedValue)].EditorProperties.Position = 5;
            propertyDescriptors[nameof(Border)].EditorProperties.Position = 1;
            propertyDescriptors[nameof(Font)].EditorProperties.Position = 2;
            propertyDescriptors.Remove("BackgroundBrush");

            // With a writable variable the check state follows the variable, so only the values to
            // write are editable; otherwise only the fixed IsChecked flag is.
            if (SystemVarHelper.GetVariable(this) is IWritableSystemVar)
            {
                propertyDescriptors.Remove(nameof(IsChecked));
            }
            else
            {
                propertyDescriptors.Remove(nameof(CheckedValue));
                propertyDescriptors.Remove(nameof(UncheckedValue));
            }

            propertyDescriptors.Remove(nameof(TextAlignment));
        }

        #endregion

        #region ILabelElement implementation

        /// <inheritdoc />
        [Browsable(false)]
        public string Name {
            // The element has no name of its own; assignments from the label interface are
            // ignored.
            get => string.Empty;
            set { }
        }

        /// <inheritdoc />
        public LabelSizeMode AutoSizeMode => LabelSizeMode.None;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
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
                    this._Text = value;
                    // Forces a re-evaluation on the next update even when the variable is not
                    // writable, so the new caption is shown.
                    _RefreshTextOnUpdate = true;
                    OnChanged("Text");
                }
            }
        }

        /// <summary>
        /// Gets the calculated text or sets the variable to the specified value.
        /// </summary>
        public string Value
        {
            get
            {
                // The first read evaluates the text and check state on demand; afterwards the
                // cached text is returned until the next UpdateValue.
                if (!_ValueInitialized)
                {
                    UpdateValue();
                }

                return _Value;
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets the result of the calculation.
        /// Use the last update or the report to calculate it.
        /// </summary>
        public object CalculatedValue
        {
            get => _CalculatedValue != DBNull.Value ? _CalculatedValue : null;
        }

        /// <summary>
        /// The font.
        /// </summary>
        [Zenlelio.WELVIREL.PiWeb.PropertyGrid.Style(false)]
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
                    this._Font = value;
                    OnChanged("Font");
                }
            }
        }

        /// <inheritdoc />
        public BackgroundStyle BackgroundStyle
        {
            get => _BackgroundStyle;
            set
            {
                // Keep always transparent background for display purposes.
            }
        }

        /// <inheritdoc />
        public ContentAlignment TextAlignment
        {
            get => ContentAlignment.MiddleLeft;
            set
            {
                // Keep always left alignment for display purposes.
            }
        }

        /// <inheritdoc />
        public bool IsValueCalculated { get; private set; }

        /// <inheritdoc />
        public LabelDataFormatter Formatter => null;

        /// <summary>
        /// Updates the label's value.
        /// </summary>
        public void UpdateValue()
        {
            UpdateText();
            // Text is updated before the check state; listeners to ValueUpdated see both already
            // refreshed.
            UpdateCheckState();

            IsValueCalculated = true;
            _ValueInitialized = true;
            ValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the text of the label.
        /// </summary>
        private void UpdateText()
        {
            // Without a report, or with no text, the raw text is kept as the result, so an
            // unevaluated formula may be shown as is.
            object result = _Text;

            if (Page?.Report != null && _Text != null)
            {
                try
                {
                    result = SystemExpressionEngine.ThreadInstance.ParseAndEval(Page.Report.SystemInformation, new PiWebSystemVarUserData(this), _Text, out SystemVar systemVar);
                    // Re-evaluation on later updates is only needed if the expression referenced a
                    // variable; a constant caption is computed once.
                    _RefreshTextOnUpdate = systemVar != null;
                    HasInvalidExpression = false;
                }
                catch (LanguageException)
                {
                    _RefreshTextOnUpdate = true;
                    HasInvalidExpression = true;
                    // An invalid expression yields an empty caption and is retried on every
                    // update, since it may become valid once variables exist.
                    result = DBNull.Value;
                }
            }

            _CalculatedValue = result;
            _Value = CalculatedValue?.ToString() ?? "";
        }

        /// <inheritdoc />
        public event EventHandler ValueUpdated;

        #endregion

        #region synthetic properties

        /// <summary>
        /// Gets or sets the primary variable element name.
        /// </summary>
        [I18NName("Prop.Variable", typeof(InteractiveCheckBoxElement))]
        [I18NDescription("Variable", typeof(InteractiveCheckBoxElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel), RefreshEditorOnChange = true)]
        [FormulaPropertyMetadata(ShowOnlyWritableVariables = true, AutoGrow = true)]
        public string PrimaryVariable
        {
            get
            {
                return _PrimaryVariable;
            }

            set
            {
                if (_PrimaryVariable != value)
                {
                    _PrimaryVariable = value;
                    // Checked and unchecked values belong to the old variable, so they are cleared
                    // when the variable changes.
                    _CheckedValue = _UncheckedValue = null;
                    OnChanged("PrimaryVariable");
                }
            }
        }

        #endregion
    }
}
