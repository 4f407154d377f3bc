using System;
using System.Linq;


namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Informs about the types allowed as children or parent of this property.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AllowedChildrenAttribute : Attribute
    {
        private readonly Type[] _AllowedTypes;
        private readonly Type[] _PermittedTypes;
        /// <summary>
        /// A null list means "no restriction" on that side; IsAllowed treats a null _AllowedTypes
        /// as a fallback to the exclusion check.
        /// </summary>
        private static readonly Type[] All = null;
        private static readonly Type[] None = new Type[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedChildrenAttribute"/> class.
        /// </summary>
        /// <param name="allowedTypes">The allowed types.</param>
        public AllowedChildrenAttribute(AllowedTypes allowedTypes)
        {
            // All: every type is allowed and nothing is excluded. Any other value: nothing is
            // allowed, because the exclusion check is then skipped.
            if (allowedTypes == AllowedTypes.All)
            {
                _AllowedTypes = All;
                _PermittedTypes = None;
            }
            else
            {
                _AllowedTypes = None;
                _PermittedTypes = All;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedChildrenAttribute" /> class.
        /// </summary>
        /// <param name="allowedTypes">The allowed types.</param>
        public AllowedChildrenAttribute(params Type[] allowedTypes)
            : this(true, allowedTypes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedChildrenAttribute"/> class.
        /// </summary>
        /// <param name="allow">if set to <c>true</c> [allow].</param>
        /// <param name="types">The types.</param>
        public AllowedChildrenAttribute(bool allow, params Type[] types)
        {
            if (allow)
            {
                _AllowedTypes = types;
                // With a list, _PermittedTypes is null and is never read because _AllowedTypes is
                // not null. With a null list, nothing is excluded, so every type is allowed.
                _PermittedTypes = types == null ? None : All;
            }
            else
            {
                _PermittedTypes = types;
                // With allow false, the given types act as exclusions; with a null list, nothing
                // is allowed.
                _AllowedTypes = types == null ? None : All;
            }
        }

        /// <summary>
        /// Determines whether [is allowed] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if [is allowed] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAllowed(Type type)
        {
            // A type matches an entry if it is that type, derives from it, or implements it as an
            // interface. A null type is never allowed.
            return type != null
                && (_AllowedTypes?.Any(t => type == t || type.IsSubclassOf(t) || t.IsInterface && type.GetInterfaces().Contains(t))
                    ?? _PermittedTypes.All(t => type != t && !type.IsSubclassOf(t) && (!t.IsInterface || !type.GetInterfaces().Contains(t))));
        }
    }
}
