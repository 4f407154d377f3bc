using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to assign a element with a Type, to load a embedded Icon file in the Report.Framework
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IconAttribute : Attribute
    {
        /// <summary>
        /// Shared fallback, returned for a null type and whenever no embedded icon is found along
        /// the base type chain.
        /// </summary>
        private static readonly ISizedIcons DefaultIcon = new SizedIcons(Properties.Resources.DefaultIcon);
        /// <summary>
        /// Keyed by the type's full name. Fallback results are cached too, so each type's lookup
        /// and resource read happen once.
        /// </summary>
        private static readonly Dictionary<string, ISizedIcons> IconList = new Dictionary<string, ISizedIcons>();
        /// <summary>
        /// Resolved on the first access to Icon and reused afterwards.
        /// </summary>
        private ISizedIcons _Icon;

        /// <summary>
        /// Initializes a new instance of the <see cref="IconAttribute"/> class.
        /// </summary>
        /// <param name="type">The type of the element.</param>
        public IconAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The type of the element
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets the foreach element assigned Icon
        /// </summary>
        public ISizedIcons Icon => _Icon ?? (_Icon = GetIconFor(Type));

        /// <summary>
        /// Gets the Icon for a class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The Icon for <paramref name="type" /></returns>
        public static ISizedIcons GetIconFor(Type type)
        {
            ISizedIcons result = null;
            if (type != null)
            {
                // The lock is reentrant on the same thread, so the recursive call for the base
                // type below can enter it again.
                lock (IconList)
                {
                    if (!IconList.TryGetValue(type.FullName, out result))
                    {
                        if (Attribute.IsDefined(type, typeof(IconAttribute), true))
                        {
                            IconAttribute attribute = (IconAttribute)Attribute.GetCustomAttribute(type, typeof(IconAttribute));
                            // Skips an attribute that names its own type, which would otherwise
                            // re-enter this lookup without end.
                            if (attribute.Type != type)
                            {
                                result = attribute.Icon;
                            }
                        }
                        if (result == null)
                        {
                            // The resource name is the full type name plus ".ico". For example,
                            // type A.B.Chart looks for the resource A.B.Chart.ico in its own
                            // assembly.
                            string path = type.FullName + ".ico";
                            Stream stream = Assembly.GetAssembly(type).GetManifestResourceStream(path);
                            if (stream != null)
                            {
                                result = new SizedIcons(path, stream);
                            }
                            else
                            {
                                if (type != typeof(object))
                                {
                                    // Walks up the base types. An interface has no base type, and
                                    // the null call then yields the default icon.
                                    result = GetIconFor(type.BaseType);
                                }
                                if (result == null)
                                {
                                    result = DefaultIcon;
                                }
                            }
                        }
                        IconList[type.FullName] = result;
                    }
                }
            }
            return result ?? DefaultIcon;
        }

        /// <summary>
        /// Gets the default icon.
        /// </summary>
        /// <returns> default icon.</returns>
        public static ISizedIcons GetDefaultIcon()
        {
            return DefaultIcon;
        }
    }
}
