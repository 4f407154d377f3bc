using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define if an container element children can be removed
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NoChildrenRemovableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoChildrenRemovableAttribute"/> class.
        /// </summary>
        public NoChildrenRemovableAttribute()
        {
        }
    }
}
