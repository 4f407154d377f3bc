using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Contains a collection of default <see cref="Element.Element"/> and auto location patterns.
    /// </summary>
    public sealed class ElementDefaults
    {
        /// <summary>
        /// Per type, exactly one of the pair is set: a WorkTemplate not yet loaded, or an element
        /// template already built.
        /// </summary>
        private readonly Dictionary<Type, (WorkTemplate WorkTemplate, Element.Element Template)> _UserdefinedDefaults = new Dictionary<Type, (WorkTemplate, Element.Element)>();

        /// <summary>
        /// Global defaults act as the fallback when a type has no user-defined default.
        /// </summary>
        private readonly Dictionary<Type, (WorkTemplate WorkTemplate, Element.Element Template)> _GlobalDefaults = new Dictionary<Type, (WorkTemplate, Element.Element)>();

        /// <summary>
        /// Gets the element keys of all defaults defined in this dictionary.
        /// </summary>
        public Type[] Keys
        {
            get
            {
                var resultSet = new HashSet<Type>();
                resultSet.UnionWith(_GlobalDefaults.Keys);
                resultSet.UnionWith(_UserdefinedDefaults.Keys);
                // A type present in both maps appears only once.
                return resultSet.ToArray();
            }
        }

        /// <summary>
        /// Gets the element keys of all globale defaults defined in this dictionary.
        /// </summary>
        public Type[] GlobalKeys
        {
            get
            {
                var result = new List<Type>(_GlobalDefaults.Keys);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Gets the element keys of all userdefined defaults defined in this dictionary.
        /// </summary>
        public Type[] UserdefinedKeys
        {
            get
            {
                var result = new List<Type>(_UserdefinedDefaults.Keys);
                return result.ToArray();
            }
        }


        /// <summary>
        /// Sets the <paramref name="type"/> back to the initial value.
        /// </summary>
        /// <param name="type">Element type to set default value for.</param>
        /// <param name="defaultValue">Default value to set.</param>
        public void SetGlobalDefaults(Type type, WorkTemplate defaultValue)
        {
            if (defaultValue == null)
            {
                _GlobalDefaults.Remove(type);
            }
            else
            {
                // Only the work template is stored; the element is built lazily by GetDefault on
                // first use.
                _GlobalDefaults[type] = (defaultValue, null);
            }
        }

        /// <summary>
        /// Sets the <paramref name="type"/> to a new userdefined worktemplate value.
        /// </summary>
        /// <param name="type">Element type to set default value for.</param>
        /// <param name="defaultValue">Default value to set.</param>
        public void SetUserdefinedDefaults(Type type, WorkTemplate defaultValue)
        {
            if (defaultValue == null)
            {
                _UserdefinedDefaults.Remove(type);
            }
            else
            {
                _UserdefinedDefaults[type] = (defaultValue, null);
            }
        }

        /// <summary>
        /// Sets the <paramref name="type"/> to a new userdefined element value.
        /// </summary>
        /// <param name="elementResolver">Element resolver to get element instances from.</param>
        /// <param name="type">Element type to set default value for.</param>
        /// <param name="defaultValue">Default value to set.</param>
        public void SetUserdefinedDefaults(IElementResolver elementResolver, Type type, Element.Element defaultValue)
        {
            if (defaultValue == null)
            {
                _UserdefinedDefaults.Remove(type);
            }
            else
            {
                // The given element is copied into a fresh instance, so later changes to the
                // caller's element do not alter the default.
                var defaultElement = elementResolver.Create(type);
                InMemorySnapshot.AssignValues(defaultValue, defaultElement, elementResolver);

                // With the work template left null, SaveUserDefinedDefaults builds one from this
                // element when saving.
                _UserdefinedDefaults[type] = (null, defaultElement);
            }
        }

        /// <summary>
        /// Determines whether the specified keytype has a global default value stored in this cache.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True if there is a default value stored in the cache for the specified type, otherwise false.</returns>
        public bool HasGlobalDefault(Type type)
        {
            return _GlobalDefaults.ContainsKey(type);
        }

        /// <summary>
        /// Determines whether the specified keytype has a userdefined default value stored in this cache.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True if there is a default value stored in the cache for the specified type, otherwise false.</returns>
        public bool HasUserdefinedDefault(Type type)
        {
            return _UserdefinedDefaults.ContainsKey(type);
        }

        /// <summary>
        /// Determines whether the specified keytype has a default value stored in this cache.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True if there is a default value stored in the cache for the specified type, otherwise false.</returns>
        public bool HasDefault(Type type)
        {
            return HasUserdefinedDefault(type) || HasGlobalDefault(type);
        }

        /// <summary>
        /// Gets the userdefined default for the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="elementResolver">Element resolver to get element instances from.</param>
        /// <param name="type">Element type to get default value for.</param>
        public Element.Element GetUserdefinedDefault(IElementResolver elementResolver, Type type)
        {
            if (HasUserdefinedDefault(type))
            {
                // A user-defined default takes precedence over the global one.
                return GetDefault(_UserdefinedDefaults, elementResolver, type);
            }

            if (HasGlobalDefault(type))
            {
                return GetDefault(_GlobalDefaults, elementResolver, type);
            }

            // With no default of either kind, a freshly created element of the type is returned.
            return elementResolver.Create(type);
        }

        private static Element.Element GetDefault(IDictionary<Type, ValueTuple<WorkTemplate, Element.Element>> defaultsMap, IElementResolver elementResolver, Type type)
        {
            var element = elementResolver.Create(type);

            // The map is passed in so the lazily loaded template can be cached back into the same
            // map.
            var (workTemplate, template) = defaultsMap[type];
            if (template == null)
            {
                // Only the first element of the work template is used as the template.
                template = ((Element.Element[])workTemplate.GetInstance(elementResolver))[0];
                // Caches the loaded element and drops the work template, so the template file is
                // read only once per type.
                defaultsMap[type] = (null, template);
            }

            // The template is never handed out; its values are copied into a new element each
            // call.
            InMemorySnapshot.AssignValues(template, element, elementResolver);
            return element;
        }

        /// <summary>
        /// Resets all elements to their initial value.
        /// </summary>
        public void ClearUserdefined()
        {
            _UserdefinedDefaults.Clear();
        }

        /// <summary>
        /// Resets the <paramref name="type"/> to the initial value.
        /// </summary>
        /// <param name="type">Element type to get default value for.</param>
        public void ClearUserdefined(Type type)
        {
            _UserdefinedDefaults.Remove(type);
        }

        /// <summary>
        /// Copies all default values to the destination <paramref name="element"/>.
        /// </summary>
        /// <param name="elementResolver">Element resolver to get element instances from.</param>
        /// <param name="element">The destination element.</param>
        public void AssignDefaultValuesTo(IElementResolver elementResolver, Element.Element element)
        {
            if (element == null)
            {
                return;
            }

            Type type = element.GetType();
            // Types without any default are left untouched.
            if (!HasDefault(type))
            {
                return;
            }

            // Fills the element through GetUserdefinedDefault, so a user-defined default wins over
            // a global one.
            InMemorySnapshot.AssignValues(GetUserdefinedDefault(elementResolver, type), element, elementResolver);
        }

        internal void SaveUserDefinedDefaults()
        {
            // UserdefinedKeys returns a copy, so writing to the map inside the loop does not break
            // enumeration.
            foreach(var type in UserdefinedKeys)
            {
                var (wtpl, ele) = _UserdefinedDefaults[type];
                if (wtpl == null)
                {
                    var attribute = AttributeCache<I18NDescriptionAttribute>.Get(type);
                    // The type's I18N description is used when present, otherwise the type name.
                    string description = attribute != null ? "Default Values for " + attribute.Description : $"Default Values for {type}";
                    wtpl = WorkTemplate.FromElements(new Element.Element[] { ele }, type.ToString(), description);
                    // The map entry keeps holding the element, so the work template is rebuilt on
                    // each save.
                    _UserdefinedDefaults[type] = (null, ele);
                }

                // One file per type in the user settings folder, named after the full type name
                // with a .wtx extension.
                wtpl.Save(Directories.PiWebUserSettingsDir + @"Elements\" + type + ".wtx", true);
            }
        }
    }
}
