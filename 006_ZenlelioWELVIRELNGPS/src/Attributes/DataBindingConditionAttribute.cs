using System;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute class is used to define the data condition class
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DataBindingConditionAttribute : Attribute
    {
        /// <summary>
        /// Marks a class with the multi characteristic type it starts with. allowMultiTypeChange
        /// defaults to true, so the type stays changeable unless false is passed.
        /// </summary>
        public DataBindingConditionAttribute(MultiCharacteristicType defaultMultiType, bool allowMultiTypeChange = true)
        {
            DefaultMultiCharacteristicType = defaultMultiType;
            AllowMultiTypeChange = allowMultiTypeChange;
        }

        /// <summary>
        /// Gets the default multi characteristic type.
        /// </summary>
        /// <value>
        /// The default multi characteristic type.
        /// </value>
        public MultiCharacteristicType DefaultMultiCharacteristicType { get; }

        /// <summary>
        /// Gets a boolean value indicating if the multi type can be changed.
        /// </summary>
        /// <value>
        /// A boolean value indicating if the multi type can be changed.
        /// </value>
        public bool AllowMultiTypeChange { get; }

        /// <summary>
        /// Gets a boolean value indicating if the element supports the filtering via measurement values.
        /// </summary>
        /// <value>
        /// A boolean value indicating if the element supports the filtering via measurement values.
        /// </value>
        public bool SupportsMeasurementValueFilter { get; set; }

        /// <summary>
        /// Gets the attribute for the spesified type.
        /// </summary>
        /// <param name="type">The type for which the type should be retrieved.</param>
        /// <returns>The attribute of the type.</returns>
        public static DataBindingConditionAttribute Get(Type type)
        {
            // Returns null when the class carries no such attribute. The lookup includes inherited
            // attributes and is cached per type.
            return AttributeCache<DataBindingConditionAttribute>.Get(type);
        }
    }
}
