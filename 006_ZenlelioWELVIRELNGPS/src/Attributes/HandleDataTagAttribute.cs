using System;
using Zenlelio.WELVIREL.NGPS.Data;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute for a element with explicit or enforced handling data tag must be ProductPart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HandleDataTagAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HandleDataTagAttribute"/> class.
        /// </summary>
        /// <param name="handleDataTag">The handling data tag mode.</param>
        public HandleDataTagAttribute(HandleDataTagMode handleDataTag)
        {
            HandleDataTagMode = handleDataTag;
        }

        /// <summary>
        /// Gets the handling data tag mode.
        /// </summary>
        /// <value>
        /// The handling data tag mode.
        /// </value>
        public HandleDataTagMode HandleDataTagMode { get; }

        /// <summary>
        /// Receives the HandleDataTagAttribute.
        /// </summary>
        /// <param name="type">The type for which the data tag dependency should be get.</param>
        /// <returns>The HandleDataTagAttribute.</returns>
        public static HandleDataTagAttribute Get(Type type)
        {
            // Cached lookup that includes inherited attributes. Null when the type is not marked.
            return AttributeCache<HandleDataTagAttribute>.Get(type);
        }

        /// <summary>
        /// Gets the HandleDataTagMode attribute.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns> HandleDataTagMode. </returns>
        public static HandleDataTagMode GetHandleDataTagMode(Type type)
        {
            // Unmarked types fall back to PreferChangeDataBinding, so only elements that need a
            // different mode have to carry the attribute.
            HandleDataTagMode result = HandleDataTagMode.PreferChangeDataBinding;
            HandleDataTagAttribute attribute = Get(type);
            if (attribute != null)
            {
                result = attribute.HandleDataTagMode;
            }
            return result;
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
            // Equality and hash code both rest on the mode alone. Change them together.
            HandleDataTagAttribute attrib = obj as HandleDataTagAttribute;
            return attrib != null && attrib.HandleDataTagMode == HandleDataTagMode;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return HandleDataTagMode.GetHashCode();
        }
    }
}
