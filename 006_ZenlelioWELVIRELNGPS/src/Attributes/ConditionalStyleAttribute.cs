using System;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute that marks a attribute condition property to have a conditional parameter in the property grid
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConditionalStyleAttribute : StyleAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalStyleAttribute"/> class.
        /// </summary>
        public ConditionalStyleAttribute() : base(false)
        {
        }
    }
}
