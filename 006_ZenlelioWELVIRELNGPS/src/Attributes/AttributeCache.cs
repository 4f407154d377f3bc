using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// This class is used to get the instance of an attribute for specified type. For performance reasons this is cached 
    /// so each attribute only gets resolved once per type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class AttributeCache<T>
        where T : Attribute
    {
        /// <summary>
        /// Types without the attribute are cached as null, so a miss is also resolved only once per
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, T> SingleStateCache = new Dictionary<Type, T>();
        private static readonly Dictionary<Type, T[]> MultipleStateCache = new Dictionary<Type, T[]>();

        /// <summary>
        /// Gets the attribute from the cache.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The attribute found within the cache.</returns>
        public static T Get(Type type)
        {
            T result;

            // Each closed generic type has its own pair of caches shared by all callers, so every
            // read and write happens under the lock of the dictionary in use.
            lock (SingleStateCache)
            {
                if (!SingleStateCache.TryGetValue(type, out result))
                {
                    object[] attributes = type.GetCustomAttributes(typeof(T), true);
                    if (attributes.Length > 0)
                    {
                        // If several matches are found, only the first one returned by reflection
                        // is kept.
                        SingleStateCache[type] = result = (T)attributes[0];
                    }
                    else
                    {
                        SingleStateCache[type] = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets multiple attribute from the cache.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>All the attribute found within the cache.</returns>
        public static T[] GetMultiple(Type type)
        {
            T[] result;

            lock (MultipleStateCache)
            {
                if (!MultipleStateCache.TryGetValue(type, out result))
                {
                    object[] attributes = type.GetCustomAttributes(typeof(T), true);
                    // GetCustomAttributes with an attribute type returns an array of that type, so
                    // the cast holds. An empty array is cached when nothing is found.
                    MultipleStateCache[type] = result = (T[])attributes;
                }
            }
            return result;
        }
    }
}
