using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute for a element to resolve a tooltip handler element
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TooltipHandlerAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TooltipHandlerAttribute"/> class.
        /// </summary>
        /// <param name="tooltipHandlerType">The type of the tooltip handler element object that handles tooltips for this element.</param>
        public TooltipHandlerAttribute(Type tooltipHandlerType)
        {
            // Stored as given. Any type, including null, is accepted here.
            TooltipHandlerType = tooltipHandlerType;
        }

        /// <summary>
        /// Gets the type of the tooltip handler element object that handles tooltips for the element
        /// </summary>
        /// <value>
        /// The type of the tooltip handler element object that handles tooltips for the element.
        /// </value>
        public Type TooltipHandlerType { get; }

        /// <summary>
        /// Gets the attribute of a type
        /// </summary>
        /// <param name="type">The type to receive the attribute for.</param>
        /// <returns>The TooltipHandlerAttribute for the type</returns>
        public static TooltipHandlerAttribute Get(Type type)
        {
            // Cached per type and includes attributes inherited from base classes. Returns null
            // when the element declares no tooltip handler.
            return AttributeCache<TooltipHandlerAttribute>.Get(type);
        }
    }
}
