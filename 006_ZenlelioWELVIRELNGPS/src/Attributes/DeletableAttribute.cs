using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define if an container element can be deleted
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeletableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletableAttribute"/> class.
        /// </summary>
        /// <param name="isDeletable">If set to <c>true</c>, the container element can be deleted.</param>
        public DeletableAttribute(bool isDeletable)
        {
            IsDeletable = isDeletable;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is deletable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is deletable; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeletable { get; }

        /// <summary>
        /// Defines whether the element is deletable or not
        /// </summary>
        public static readonly DeletableAttribute Yes = new DeletableAttribute(true);

        /// <summary>
        /// Defines whether the element is non deletable or not
        /// </summary>
        public static readonly DeletableAttribute No = new DeletableAttribute(false);

        /// <summary>
        /// Gets the attribute of the type.
        /// </summary>
        /// <param name="type">The type for which the attribute should be get.</param>
        /// <returns>An DeletableAttribute for the class.</returns>
        public static DeletableAttribute Get(Type type)
        {
            // Null when the type has no attribute, so check for null before reading IsDeletable.
            return AttributeCache<DeletableAttribute>.Get(type);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Match(object obj)
        {
            // Compares against the attribute on the object's type, not the object itself. A null
            // object or an unmarked type never matches, so No.Match on an unmarked element is
            // false as well.
            bool result = false;
            if (obj != null)
            {
                DeletableAttribute attrib = Get(obj.GetType());
                result = attrib != null && attrib.IsDeletable == IsDeletable;
            }
            return result;
        }

        /// <summary>
        /// Compares two DeletableAttributes
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>A value indicating if the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            // Equality uses IsDeletable alone, so Yes and No equal any attribute with the same
            // flag. GetHashCode below must stay in step with this.
            DeletableAttribute attrib = obj as DeletableAttribute;
            return attrib != null && attrib.IsDeletable == IsDeletable;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return IsDeletable.GetHashCode();
        }
    }
}
