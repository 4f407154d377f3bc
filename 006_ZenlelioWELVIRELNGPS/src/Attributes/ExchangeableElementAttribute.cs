using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define if a element template can be exchanged
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExchangeableElementAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeableElementAttribute"/> class.
        /// </summary>
        /// <param name="isExchangeable">If set to <c>true</c>, the template can be exchanged.</param>
        public ExchangeableElementAttribute(bool isExchangeable)
        {
            IsExchangeable = isExchangeable;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is exchangeable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is exchangeable; otherwise, <c>false</c>.
        /// </value>
        public bool IsExchangeable { get; }

        /// <summary>
        /// Gets the attribute for a type
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The ExchangeableElementAttribute for the type</returns>
        public static ExchangeableElementAttribute Get(Type type)
        {
            // Cached lookup that includes inherited attributes. Returns null for unmarked types.
            return AttributeCache<ExchangeableElementAttribute>.Get(type);
        }

        /// <summary>
        /// Determines whether [is exchangeable template] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if [is exchangeable template] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExchangeableTemplate(Type type)
        {
            // A type without the attribute counts as not exchangeable, so exchanging must be
            // enabled explicitly.
            ExchangeableElementAttribute attrib = Get(type);
            return attrib != null && attrib.IsExchangeable;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality rests on IsExchangeable alone. Keep GetHashCode using the same field.
            ExchangeableElementAttribute attrib = obj as ExchangeableElementAttribute;
            return attrib != null && attrib.IsExchangeable == IsExchangeable;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return IsExchangeable.GetHashCode();
        }
    }
}
