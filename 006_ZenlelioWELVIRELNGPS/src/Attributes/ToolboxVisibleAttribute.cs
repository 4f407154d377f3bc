using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define if an element can be shown on the toolbox flyout
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolboxVisibleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxVisibleAttribute"/> class.
        /// </summary>
        /// <param name="visible">If set to <c>true</c>, the element is shown in the toolbox.</param>
        public ToolboxVisibleAttribute(bool visible)
        {
            // Yes and No below are shared instances. Equals treats any attribute with the same
            // flag as equal to them.
            Visible = visible;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ToolboxVisibleAttribute"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; }

        /// <summary>
        /// The attribute for toolbox visible.
        /// </summary>
        public static readonly ToolboxVisibleAttribute Yes = new ToolboxVisibleAttribute(true);

        /// <summary>
        /// The attribute for toolbox non visible
        /// </summary>
        public static readonly ToolboxVisibleAttribute No = new ToolboxVisibleAttribute(false);

        /// <summary>
        /// Gets the attribute of the type.
        /// </summary>
        /// <param name="type">The type to receive the attribute for.</param>
        /// <returns>The ToolboxVisibleAttribute for the type.</returns>
        public static ToolboxVisibleAttribute Get(Type type)
        {
            // Cached lookup that includes inherited attributes, so a derived element keeps its
            // base's setting unless it declares its own. Null when none.
            return AttributeCache<ToolboxVisibleAttribute>.Get(type);
        }

        /// <summary>
        /// Determines whether the given <paramref name="type"/> is visible.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the given <paramref name="type"/> is visible; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVisible(Type type)
        {
            // Unmarked types are not shown, so every toolbox element must opt in with the
            // attribute.
            ToolboxVisibleAttribute attrib = Get(type);
            return attrib != null && attrib.Visible;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality and hash code depend on Visible alone. Keep them in step.
            ToolboxVisibleAttribute attrib = obj as ToolboxVisibleAttribute;
            return attrib != null && attrib.Visible == Visible;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return Visible.GetHashCode();
        }
    }
}
