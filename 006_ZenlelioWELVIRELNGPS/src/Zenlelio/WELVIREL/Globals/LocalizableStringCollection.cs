using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals
{
    /// <summary>
    /// Class representing a localizable string collection
    /// </summary>
    public class LocalizableStringCollection : IEnumerable<LocalizableValue>, IExtendedSerializable, ICloneable
    {
        /// <summary>
        /// The ordinal comparer makes names case-sensitive and independent of culture rules, so
        /// "Title" and "title" are separate entries.
        /// </summary>
        private readonly Dictionary<string, LocalizableValue> _Dictionary = new Dictionary<string, LocalizableValue>(StringComparer.Ordinal);

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizableStringCollection"/> class.
        /// </summary>
        public LocalizableStringCollection()
        {
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        private LocalizableValue this[string name]
        {
            get
            {
                if (!_Dictionary.ContainsKey(name))
                {
                    return null;
                }
                return _Dictionary[name];
            }
        }

        /// <summary>
        /// Gets the amount of localized values.
        /// </summary>
        /// <value>
        /// The amount of localized values.
        /// </value>
        public int Count => _Dictionary.Count;

        /// <summary>
        /// Gets the items in the localisation collection.
        /// </summary>
        /// <value>
        /// The items in the localisation collection.
        /// </value>
        public IEnumerable<KeyValuePair<string, LocalizableValue>> Items => _Dictionary;

        /// <summary>
        /// Gets the translated cultures.
        /// </summary>
        /// <returns>The translated cultures.</returns>
        public HashSet<CultureInfo> GetTranslatedCultures()
        {
            // A set, so a culture that appears in several entries is returned once.
            HashSet<CultureInfo> resultSet = new HashSet<CultureInfo>();
            foreach (LocalizableValue value in _Dictionary.Values)
            {
                resultSet.UnionWith(value.Cultures);
            }
            return resultSet;
        }

        /// <summary>
        /// Begins the deserialization.
        /// </summary>
        /// <param name="version">The version.</param>
        public void BeginDeserialization(Version version)
        {
            // Clears first, so deserializing into a used instance replaces its entries instead of
            // merging them.
            _Dictionary.Clear();
        }

        /// <summary>
        /// Ends the deserialization.
        /// </summary>
        /// <param name="version">The version.</param>
        public void EndDeserialization(Version version)
        {
        }

        /// <summary>
        /// Serializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Serialize(IWritableNode node)
        {
            foreach (string key in _Dictionary.Keys)
            {
                // Node and attribute names must match those read in Deserialize, or saved entries
                // are lost on load.
                node.PushNode("LocalizableValue");
                node.WriteStringAttribute("Name", key);
                _Dictionary[key].Serialize(node);
                node.PopNode();
            }
        }

        /// <summary>
        /// Deserializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>boolean value indicating if successful</returns>
        public bool Deserialize(IReadableNode node)
        {
            // Returning false leaves nodes with other names to the caller. A repeated name
            // overwrites the earlier entry, so the last one wins.
            if (node.Name == "LocalizableValue")
            {
                string name = node.ReadStringAttribute("Name");
                LocalizableValue value = new LocalizableValue();
                node.Deserialize(value);
                _Dictionary[name] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The localized value.</returns>
        public string GetValue(string name)
        {
            // Lookup order is the current UI culture, then each parent, with the invariant culture
            // replaced by "en". For example, de-AT tries de-AT, then de, then en. Returns null if
            // "en" has no value or the name is unknown.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string localizedValue = GetValue(name, culture);
            // The loop ends once "en" has been tried, because every parent chain reaches the
            // invariant culture, which is swapped for "en".
            while (localizedValue == null && !culture.Equals(CultureInfo.GetCultureInfo("en")))
            {
                culture = culture.Parent;
                if (culture.Equals(CultureInfo.InvariantCulture))
                {
                    culture = CultureInfo.GetCultureInfo("en");
                }
                localizedValue = GetValue(name, culture);
            }
            return localizedValue;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>specified localized value</returns>
        private string GetValue(string name, CultureInfo culture)
        {
            string value = null;
            if (_Dictionary.ContainsKey(name))
            {
                value = _Dictionary[name].GetValue(culture);
            }
            return value;
        }

        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void Add(string name, LocalizableValue value)
        {
            // Throws on a duplicate name, unlike Deserialize, which overwrites.
            _Dictionary.Add(name, value);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _Dictionary.Clear();
        }

        /// <summary>
        /// Determines whether the specified culture is translated.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>True if the culture is translate.</returns>
        public bool IsCultureTranslated(CultureInfo culture)
        {
            // True for an empty collection. Otherwise every entry needs a non-empty specific value
            // for the culture.
            return _Dictionary.Values.All(value => !string.IsNullOrEmpty(value.GetSpecificValue(culture)));
        }

        /// <summary>Erstellt eine neue Instanz mit demselben Wert wie eine vorhandene Instanz.</summary>
        /// <returns>Die geklonte instanz.</returns>
        public object Clone()
        {
            LocalizableStringCollection clone = new LocalizableStringCollection();
            foreach (KeyValuePair<string, LocalizableValue> pair in _Dictionary)
            {
                // Each value goes through its own Clone instead of being added as the same
                // reference.
                clone.Add(pair.Key, (LocalizableValue)pair.Value.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public IEnumerator<LocalizableValue> GetEnumerator()
        {
            // Enumerates only the values. Use Items to get the names as well.
            return _Dictionary.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Dictionary.Values.GetEnumerator();
        }
    }
}
