using System.Globalization;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    using System;

    using PiWeb.Common.Attributes;

    /// <summary>
    /// Represents a base length in which the length is shown.
    /// </summary>
    [EditorProperty(PresenterType = typeof(ScaleLengthPropertyViewModel))]
    [UnitValuePropertyMetadata(MinValue = 0d, Step = 0.5)]
    public class ScaleLength : ISerializable
    {
        #region private fields...
        /// <summary>
        /// The default length.
        /// </summary>
        private static readonly UnitValue DefaultLength = new UnitValue(10.0, PageUnit.Mm);
        #endregion

        #region private fields...
        private Boolean _Auto = true;
        /// <summary>
        /// A new instance starts in automatic mode with the 10 mm default kept as the fixed length.
        /// </summary>
        private UnitValue _Length = DefaultLength;
        #endregion

        #region public ScaleLength constructor...
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleLength"/> class.
        /// </summary>
        public ScaleLength()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleLength"/> class.
        /// </summary>
        /// <param name="auto">
        /// Applies the automatic scale or the manuel scale.
        /// </param>
        public ScaleLength(bool auto)
        {
            // The length stays at the 10 mm default.
            this._Auto = auto;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleLength"/> class.
        /// </summary>
        /// <param name="length">The length value.</param>
        public ScaleLength(UnitValue length)
        {
            // Negative lengths fall back to the 10 mm default; a length of zero is kept here, even
            // though the Length setter refuses it.
            if (length.AsMm.IsLessThan(0d))
            {
                length = DefaultLength;
            }

            // Passing an explicit length always selects the fixed scale.
            this._Auto = false;
            this._Length = length;
        }
        #endregion

        #region public event EventHandler Changed...
        /// <summary>
        /// Occurs when the properties have been changed.
        /// </summary>
        public event EventHandler Changed;
        #endregion

        #region public Boolean Auto...
        /// <summary>
        /// Gets or sets a value indicating whether the length is automatically applied.
        /// </summary>
        [I18NName("Prop.Auto", typeof(ScaleLength))]
        public Boolean Auto
        {
            get => this._Auto;
            private set
            {
                // Changed is raised only when the value actually differs.
                if (this._Auto != value)
                {
                    this._Auto = value;

                    this.Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region public UnitValue Length...
        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        [I18NName("Prop.Length", typeof(ScaleLength))]
        public UnitValue Length
        {
            get => this._Length;
            private set
            {
                // Zero or negative lengths are silently ignored, and Changed is not raised for
                // them.
                if (!value.AsMm.IsGreaterThan(0d))
                {
                    return;
                }

                if (value == this._Length)
                {
                    return;
                }

                this._Length = value;

                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region public override String ToString...
        /// <inheritdoc />
        public override String ToString()
        {
            // In automatic mode the localized "Auto" text is shown instead of the stored length.
            return !this.Auto
                ? this.Length.ToString(UnitValue.DecimalPrecision, true, CultureInfo.CurrentUICulture)
                : ResourceHelper.Get(typeof(AutoValue), "Auto");
        }
        #endregion

        #region public override Boolean Equals...
        /// <inheritdoc />
        public override Boolean Equals(Object obj)
        {
            // Both the mode and the stored length have to match, so two automatic scales with
            // different stored lengths are not equal.
            return obj is ScaleLength length && this._Auto == length._Auto && this._Length == length._Length;
        }
        #endregion

        #region public override Int32 GetHashCode...
        /// <inheritdoc />
        public override Int32 GetHashCode()
        {
            // Built from the same two fields that Equals compares, which keeps equal instances on
            // equal hash codes.
            return this._Auto.GetHashCode() ^ this._Length.GetHashCode();
        }
        #endregion

        #region public void Serialize...
        /// <summary>
        /// Saves the scale length to a xml node.
        /// </summary>
        /// <param name="node">Node to save to.</param>
        public void Serialize(IWritableNode node)
        {
            // The length is written even in automatic mode, so a fixed length survives switching
            // to automatic and back.
            node.WriteBooleanElement(nameof(this.Auto), this.Auto);
            node.WriteSerializableElement(nameof(this.Length), this.Length);
        }
        #endregion

        #region public Boolean Deserialize...
        /// <summary>
        /// Loads the scale length from an xml node.
        /// </summary>
        /// <param name="node">Node to load from.</param>
        /// <returns>True if loaded, otherwise false.</returns>
        public Boolean Deserialize(IReadableNode node)
        {
            // Called once per child node; unknown names return false so the caller can handle
            // them.
            switch (node.Name)
            {
                case nameof(this.Auto):
                    // Fields are set directly here, so no Changed event is raised and the length
                    // validation is skipped.
                    this._Auto = node.ReadBooleanElement();
                    return true;
                case nameof(this.Length):
                    this._Length = node.ReadSerializableElement<UnitValue>();
                    return true;
            }

            return false;
        }
        #endregion
    }
}
