using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute bound to a property to set the specified sorting order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        /// <summary>
        /// Without an argument the order is 0. The setter can still change it.
        /// </summary>
        public PropertyOrderAttribute(int sortOrder = 0)
        {
            SortOrder = sortOrder;
        }

        /// <summary>
        /// The sorting order of the property.
        /// </summary>
        public int SortOrder { get; set; }
    }
}
