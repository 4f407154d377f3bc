using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define if a element is layout able
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LayoutableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutableAttribute"/> class.
        /// </summary>
        public LayoutableAttribute()
        {
            // The parameterless form means layoutable, matching the property initializer below.
            Layoutable = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutableAttribute"/> class.
        /// </summary>
        /// <param name="layoutable">If set to <c>true</c>, the element is layoutable.</param>
        public LayoutableAttribute(bool layoutable)
        {
            // Passing false is the only way shown to mark an element as not layoutable.
            Layoutable = layoutable;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is layoutable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is layoutable; otherwise, <c>false</c>.
        /// </value>
        public bool Layoutable { get; } = true;

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality and hash code rest on Layoutable alone, so two attributes with the same
            // flag are interchangeable.
            LayoutableAttribute attrib = obj as LayoutableAttribute;
            return attrib != null && attrib.Layoutable == Layoutable;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return Layoutable.GetHashCode();
        }
    }
}
