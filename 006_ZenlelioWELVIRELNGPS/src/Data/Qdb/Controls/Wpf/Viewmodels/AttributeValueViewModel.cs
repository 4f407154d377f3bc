using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

    /// <inheritdoc />
    /// <typeparam name="T">The type of the value.</typeparam>
    public class ValueTypeAttributeValueViewModel<T> : AttributeValueViewModel where T : struct
    {
        /// <inheritdoc />
        public ValueTypeAttributeValueViewModel(ushort key, object value)
            : base(key, value, typeof(T))
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public T? TypedValue
        {
            get
            {
                // A stored value of another type, for example DBNull, makes this cast throw.
                return (T?)Value;
            }

            set
            {
                Value = value;
            }
        }

        /// <inheritdoc />
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            RaisePropertyChanged(nameof(TypedValue));
        }

        /// <inheritdoc />
        public override int CompareTo(AttributeValueViewModel other)
        {
            // This is a reference comparison of boxed values, so two equal boxed values do not
            // return 0 here.
            if (Value == other.Value)
            {
                return 0;
            }

            if (Value == null || Value == DBNull.Value)
            {
                return -1;
            }

            if (other.Value == null || other.Value == DBNull.Value)
            {
                return 1;
            }

            // The other value must box a T, otherwise the cast throws InvalidCastException.
            var otherValue = (T)other.Value;
            if (Value is IComparable localValue)
            {
                return localValue.CompareTo(otherValue);
            }

            if (otherValue is IComparable otherComparable)
            {
                return otherComparable.CompareTo(Value);
            }

            if (Value.Equals(otherValue))
            {
                return 0;
            }

            return string.Compare(Value.ToString(), otherValue.ToString(), StringComparison.CurrentCulture);
        }
    }

    /// <inheritdoc />
    /// <typeparam name="T">The type of the value.</typeparam>
    public class ReferenceTypeAttributeValueViewModel<T> : AttributeValueViewModel where T : class
    {
        /// <inheritdoc />
        public ReferenceTypeAttributeValueViewModel(ushort key, object value)
            : base(key, value, typeof(T))
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public T TypedValue
        {
            get
            {
                // A value of another type reads as null instead of throwing.
                return Value as T;
            }

            set
            {
                Value = value;
            }
        }

        /// <inheritdoc />
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            RaisePropertyChanged(nameof(TypedValue));
        }
    }

    /// <inheritdoc cref="IComparable" />
    /// <inheritdoc cref="ISyncState" />
    /// <summary>
    /// A class for handling attribute values.
    /// </summary>
    public abstract class AttributeValueViewModel : ObservableViewModelBase<AttributeValueViewModel>, IComparable<AttributeValueViewModel>, ISyncState
    {
        private object _Value;
        private DataChange _SyncState;

        #region Events

        /// <summary>
        /// A event that signals, that the value of an <see cref="AttributeValueViewModel"/> has changed.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        /// <summary>
        /// Gets the initial value.
        /// </summary>
        protected object InitialValue { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public ushort Key { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get
            {
                return _Value;
            }

            set
            {
                // Read-only values ignore every assignment, including Revert, so a read-only value
                // keeps whatever it holds.
                if (IsReadOnly || !Set(ref _Value, value))
                {
                    return;
                }

                // The sync state is updated before notifying, so listeners see the new state.
                CheckForModifications();
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        /// <value>The data type.</value>
        public Type DataType { get; }

        /// <summary>
        /// Defines if the Attribute is ReadOnly.
        /// </summary>
        public bool IsReadOnly { get; set; }

        #endregion
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValueViewModel" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="dataType">Type of the data.</param>
        protected AttributeValueViewModel(ushort key, object value, Type dataType) : base()
        {
            Key = key;
            DataType = dataType;
            // The backing field is set directly, so construction neither marks the value as
            // modified nor raises ValueChanged.
            _Value = value;
            InitialValue = value;
        }

        #endregion

        #region Event calls

        /// <summary>
        /// Checks if the current value is different to the initial value.
        /// </summary>
        protected virtual void CheckForModifications()
        {
            SyncState = object.Equals(_Value, InitialValue) ? DataChange.Unmodified : DataChange.Modified;
        }

        /// <summary>
        /// Called after a value was changed.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            RaiseNext();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Conversion stuff

        /// <summary>
        /// Attributes the value from an TargetEntity.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="catalogs">The catalogs.</param>
        public void Initialize(Attribute attribute, Configuration configuration, CatalogCollection catalogs)
        {
            var type = GetAttributeType(attribute.Key, configuration);
            var value = ConvertValue(attribute, type, attribute.Key, configuration, catalogs);
            // This goes through the setter and is compared with the initial value, so a loaded
            // value that differs counts as a modification.
            Value = value;
        }

        /// <summary>
        /// Makes the changes to the <see cref="AttributeValueViewModel"/> permanent.
        /// </summary>
        public void Commit()
        {
            // The current value becomes the baseline, so later comparisons are made against it.
            InitialValue = _Value;
            SyncState = DataChange.Unmodified;
            // ValueChanged is raised even though the value itself has not changed, so the owning
            // provider recomputes its state.
            OnValueChanged();
        }

        /// <summary>
        /// Dismisses all changes to the <see cref="AttributeValueViewModel"/>.
        /// </summary>
        public void Revert()
        {
            // If the value already equals the initial value, Set does nothing and no change is
            // raised; the state is still forced to Unmodified.
            Value = InitialValue;
            SyncState = DataChange.Unmodified;
        }

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="att">The att.</param>
        /// <param name="type">The type.</param>
        /// <param name="key">The attribute key.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="catalogs">The catalogs.</param>
        /// <returns>A correct value.</returns>
        public static object ConvertValue(Attribute att, Type type, ushort key, Configuration configuration, CatalogCollection catalogs)
        {
            try
            {
                if (att == null)
                {
                    return null;
                }

                object value = null;

                // A typed raw value has priority over the string form; the string is parsed only
                // when there is no raw value.
                if (att.RawValue != null)
                {
                    if (att.RawValue.GetType() == type)
                    {
                        value = att.RawValue;
                    }
                    else if (type == typeof(CatalogEntry))
                    {
                        // Catalog values are stored as short keys that are resolved to entries; a
                        // key outside the short range throws and ends as null.
                        value = catalogs.GetCatalogueEntry(key, configuration, Convert.ToInt16(att.RawValue));
                    }
                    else
                    {
                        value = Convert.ChangeType(att.RawValue, type, CultureInfo.InvariantCulture);
                    }
                }
                else if (!string.IsNullOrEmpty(att.Value))
                {
                    if (type == typeof(CatalogEntry))
                    {
                        value = catalogs.GetCatalogueEntry(key, configuration, short.Parse(att.Value, CultureInfo.InvariantCulture));
                    }
                    else if (type == typeof(double))
                    {
                        value = double.Parse(att.Value, CultureInfo.InvariantCulture);
                    }
                    else if (type == typeof(int))
                    {
                        value = int.Parse(att.Value, CultureInfo.InvariantCulture);
                    }
                    else if (type == typeof(short))
                    {
                        // The text is parsed as a double first, so a text such as "3.0" becomes 3;
                        // the result is rounded, and an out-of-range value throws.
                        value = Convert.ToInt16(Convert.ToDouble(att.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    }
                    else if (type == typeof(DateTime))
                    {
                        // RoundtripKind keeps the offset or kind given in the text, so the later
                        // conversion to local time is correct.
                        value = XmlConvert.ToDateTime(att.Value, XmlDateTimeSerializationMode.RoundtripKind);
                    }
                    else
                    {
                        value = Convert.ChangeType(att.Value, type, CultureInfo.InvariantCulture);
                    }
                }

                // If no value was found, the cast of null to DateTime throws and the catch returns
                // null.
                if (type == typeof(DateTime))
                {
                    // Stored times are shown in local time. A value that is already local stays
                    // unchanged.
                    value = ((DateTime)value).ToLocalTime();
                }

                return value;
            }
            catch (Exception)
            {
                // Any conversion failure reads as a missing value instead of breaking the load.
                return null;
            }
        }

        /// <summary>
        /// Gets the attribute type.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <param name="configuration">The configuration.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetAttributeType(ushort key, Configuration configuration)
        {
            var definition = configuration.GetDefinition(key);
            if (definition == null)
            {
                return null;
            }

            // Catalog definitions are checked first, so only the remaining definitions are treated
            // as an AttributeDefinition.
            if (definition is CatalogAttributeDefinition)
            {
                return typeof(CatalogEntry);
            }

            var attributeDefinition = (AttributeDefinition)definition;
            switch (attributeDefinition.Type)
            {
                case AttributeType.AlphaNumeric:
                    return typeof(string);

                case AttributeType.Integer:
                    return typeof(int);

                case AttributeType.Float:
                    return typeof(double);

                case AttributeType.DateTime:
                    return typeof(DateTime);

                default:
                    // Unknown attribute types have no view model; Create returns null for them.
                    return null;
            }
        }

        /// <summary>
        /// Creates and returns a new AttributeValueViewModel.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="catalogs">The catalogs.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">Type</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AttributeValueViewModel Create(Configuration configuration, CatalogCollection catalogs, ushort key, object value, Type type = null)
        {
            var controlType = type ?? GetAttributeType(key, configuration);
            if (controlType == null)
            {
                return null;
            }

            if (controlType == typeof(CatalogEntry))
            {
                var catalog = catalogs.GetCatalogue(key, configuration);

                if (catalog == null)
                {
                    return null;
                }

                // A catalog that cannot be found gives null instead of a view model without
                // entries.
                return new CatalogAttributeValueViewModel(key, value, catalog, configuration);
            }

            if (controlType == typeof(string))
            {
                return new ReferenceTypeAttributeValueViewModel<string>(key, value);
            }

            if (controlType == typeof(int))
            {
                return new ValueTypeAttributeValueViewModel<int>(key, value);
            }

            if (controlType == typeof(double))
            {
                return new ValueTypeAttributeValueViewModel<double>(key, value);
            }

            if (controlType == typeof(DateTime))
            {
                return new ValueTypeAttributeValueViewModel<DateTime>(key, value);
            }

            return null;
        }

        /// <summary>
        /// Creates the specified catalogs.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="catalogs">The catalogs.</param>
        /// <param name="key">The key.</param>
        /// <param name="att">The att.</param>
        /// <param name="type">The type.</param>
        /// <exception cref="System.InvalidOperationException">The type for this key is not supported</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AttributeValueViewModel Create(Configuration configuration, CatalogCollection catalogs, ushort key, Attribute att, Type type = null)
        {
            var controlType = type ?? GetAttributeType(key, configuration);
            if (controlType == null)
            {
                // Unlike the overload for objects, an unknown type throws here instead of
                // returning null.
                throw new InvalidOperationException($"Unable to create AttributeValueViewModel. Data type for key {key} is unknown.");
            }

            var val = ConvertValue(att, controlType, key, configuration, catalogs);

            return Create(configuration, catalogs, key, val, controlType);
        }

        /// <summary>
        /// Checks if two values are equal.
        /// </summary>
        /// <param name="originalValue">The original value.</param>
        /// <param name="value">The new value.</param>
        /// <param name="type">The type.</param>
        /// <param name="newValue">The new value as a string.</param>
        /// <returns>True if both values are equal.</returns>
        public static bool Equals(string originalValue, object value, Type type, out string newValue)
        {
            var equals = false;

            if (type == typeof(DateTime))
            {
                newValue = null;
                // For DateTime, "equals" means "differs" here. A cleared value counts as changed
                // only if there was text before, and then the new text is empty.
                if (value is System.DBNull || value == null)
                {
                    if (!string.IsNullOrEmpty(originalValue))
                    {
                        equals = true;
                        newValue = string.Empty;
                    }
                }
                else
                {
                    object originalObj = null;
                    if (!string.IsNullOrEmpty(originalValue))
                    {
                        // The stored text is parsed without a kind, so a value with a different
                        // kind may compare as unequal and be written again.
                        originalObj = Convert.ChangeType(originalValue, typeof(DateTime), CultureInfo.InvariantCulture);
                    }

                    if (originalObj == null || !originalObj.Equals(value))
                    {
                        equals = true;
                        // The value is written with Local kind, so the offset is part of the text;
                        // local time fits ConvertValue.
                        newValue = XmlConvert.ToString(new DateTime(((DateTime)value).Ticks, DateTimeKind.Local), XmlDateTimeSerializationMode.RoundtripKind);
                    }
                }
            }
            else
            {
                // Catalog entries are stored by their key, all other values as invariant text. For
                // example 2.5 becomes "2.5" whatever the culture.
                newValue = (value as CatalogEntry)?.Key.ToString(CultureInfo.InvariantCulture) ?? Convert.ToString(value, CultureInfo.InvariantCulture);

                // Null and empty are made the same, so a change from null to "" is not counted as
                // a change.
                if (string.IsNullOrEmpty(originalValue) && string.IsNullOrEmpty(newValue))
                {
                    newValue = originalValue;
                }

                if (!Equals(originalValue, newValue))
                {
                    equals = true;
                }
            }

            // The local name is inverted: true means the values differ. That returns false with
            // the new text, and equal values return true with a null text.
            if (equals)
            {
                return false;
            }

            newValue = null;
            return true;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Compares the current instance with another object of the same type and
        /// returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than
        /// zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as
        /// <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.
        /// </returns>
        public virtual int CompareTo(AttributeValueViewModel other)
        {
            // Boxed values are compared by reference, so two equal numbers only reach 0 through
            // IComparable below.
            if (Value == other.Value)
            {
                return 0;
            }

            if (Value == null || Value == DBNull.Value)
            {
                return -1;
            }

            if (other.Value == null || other.Value == DBNull.Value)
            {
                return 1;
            }

            if (Value is IComparable localValue)
            {
                return localValue.CompareTo(other.Value);
            }

            if (other.Value is IComparable otherComparable)
            {
                return otherComparable.CompareTo(Value);
            }

            if (Value.Equals(other.Value))
            {
                return 0;
            }

            return string.Compare(Value.ToString(), other.Value.ToString(), StringComparison.CurrentCulture);
        }
        #endregion

        #region object overrides

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Value?.ToString() ?? "";
        }
        #endregion
        #region ISyncState
        /// <summary>
        /// Gets or sets the <see cref="T:Zenlelio.WELVIREL.PiWeb.Common.Util.DataChange" /> state of this instance.
        /// </summary>
        /// <value>
        /// The state of the synchronize.
        /// </value>
        public DataChange SyncState
        {
            get
            {
                return _SyncState;
            }

            set
            {
                // This only stores the value and notifies the property; it does not raise
                // ValueChanged or tell the owning provider.
                Set(ref _SyncState, value);
            }
        }
        #endregion
    }
}
