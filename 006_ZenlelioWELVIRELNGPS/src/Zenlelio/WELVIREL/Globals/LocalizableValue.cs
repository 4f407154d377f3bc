/*
 * Stores one string per culture and resolves lookups by walking from the requested culture through
 * its parents to the invariant culture and finally to English, treating null or empty strings as
 * absent. Values are added with SetValue and read either with that fallback (Value, GetValue,
 * HasValue) or by exact culture only (GetSpecificValue, HasSpecificValue). For XML persistence,
 * BeginDeserialization clears the map, each Value node then fills one culture, and Serialize
 * writes the map back as Value nodes tagged by culture name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals
{
    /// <summary>
    /// This class encapsulates any kind of data that can be localized.
    /// </summary>
    public class LocalizableValue : IExtendedSerializable, System.ICloneable
    {
        #region Fields

        /// <summary>
        /// Built once from every culture the runtime knows, keyed by culture name; Deserialize uses
        /// it to turn a stored name back into a CultureInfo.
        /// </summary>
        private static readonly
            ReadOnlyDictionary<string, CultureInfo> KnownCultureInfos =
                new ReadOnlyDictionary<string, CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures).
                                                                ToDictionary(ci => ci.Name));

        /// <summary>
        /// Entries may hold null or empty strings; the value getters and HasValue treat those as
        /// missing, while Cultures and HasSpecificValue still count the key.
        /// </summary>
        private readonly Dictionary<CultureInfo, string> _CultureValueMap = new Dictionary<CultureInfo, string>();

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates an empty <see cref="LocalizableValue"/> object
        /// </summary>
        public LocalizableValue()
        {
            ;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a List of known Cultures
        /// </summary>
        public ICollection<CultureInfo> Cultures
        {
            get
            {
                // This is the dictionary's live key view, so later SetValue or RemoveValue calls
                // show through it.
                return (_CultureValueMap.Keys);
            }
        }

        /// <summary>
        /// Returns the value for the current UI culture.
        /// </summary>
        public string Value
        {
            get
            {
                return (GetValue(CultureInfo.CurrentUICulture));
            }
        }

        /// <summary>
        /// Determines whether the specified culture has value or not.
        /// </summary>
        public bool HasValue(CultureInfo culture)
        {
            bool hasValue;
            GetValue(culture, out hasValue);

            return hasValue;
        }

        /// <summary>
        /// Determines whether the specified culture has value or not. No consideration for culture fallback.
        /// </summary>
        public bool HasSpecificValue(CultureInfo culture)
        {
            // True for any stored key, even one whose value is null or empty, for which
            // GetSpecificValue returns null.
            return _CultureValueMap.ContainsKey(culture);
        }

        /// <summary>
        /// Gets the value for the specified culture.
        /// </summary>
        public string GetValue(CultureInfo culture)
        {
            bool hasValue;

            return (GetValue(culture, out hasValue));
        }

        /// <summary>
        /// Gets the value for the specified culture, no consideration for culture fallback.
        /// </summary>
        public string GetSpecificValue(CultureInfo culture)
        {
            if (_CultureValueMap.ContainsKey(culture) && !string.IsNullOrEmpty(_CultureValueMap[culture]))
            {
                return _CultureValueMap[culture];
            }

            return null;
        }

        /// <summary>
        /// Tries the culture, then its parent chain, with the invariant culture standing in for en,
        /// which ends the search. For example de-DE is tried, then de, then the invariant culture,
        /// which the next pass replaces with en before the loop stops. A null culture throws at the
        /// first Equals call.
        /// </summary>
        private string GetValue(CultureInfo culture, out bool found)
        {
            bool isEnglish;
            do
            {
                if (culture.Equals(CultureInfo.InvariantCulture))
                {
                    culture = CultureInfo.GetCultureInfo("en");
                }

                if (_CultureValueMap.ContainsKey(culture) && !string.IsNullOrEmpty(_CultureValueMap[culture]))
                {
                    found = true;
                    return _CultureValueMap[culture];
                }
                isEnglish = culture.Equals(CultureInfo.GetCultureInfo("en"));
                if (!isEnglish)
                {
                    // A culture whose parent is itself is replaced by the invariant culture, which
                    // the next pass turns into en; en-US instead reaches en directly as its
                    // parent.
                    culture = culture.Equals(culture.Parent) ? CultureInfo.InvariantCulture : culture.Parent;
                }
            } while (!isEnglish);

            found = false;
            return null;
        }

        public void SetValue(CultureInfo culture, string value)
        {
            // Overwrites any existing entry; storing null or an empty string keeps the key but
            // makes lookups fall through to the parent culture.
            _CultureValueMap[culture] = value;
        }

        public void RemoveValue(CultureInfo culture)
        {
            _CultureValueMap.Remove(culture);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            LocalizableValue newInstance = new LocalizableValue();

            foreach (CultureInfo culture in _CultureValueMap.Keys)
            {
                // The clone gets its own map, so later adds or removes on either instance do not
                // affect the other; the string and CultureInfo references are shared.
                newInstance._CultureValueMap.Add(culture, _CultureValueMap[culture]);
            }

            return newInstance;
        }

        #endregion

        #region ISerializable Members

        public void BeginDeserialization(System.Version version)
        {
            // Clearing here makes the deserialized Value nodes replace the current contents
            // instead of merging with them.
            _CultureValueMap.Clear();
        }

        public void EndDeserialization(System.Version version)
        {
        }

        public void Serialize(IWritableNode node)
        {
            foreach (CultureInfo culture in _CultureValueMap.Keys)
            {
                (node).PushNode("Value");
                node.WriteStringAttribute("Culture", culture.Name);
                node.WriteString(_CultureValueMap[culture]);
                node.PopNode();
            }
        }

        public bool Deserialize(IReadableNode node)
        {
            if (node.Name == "Value")
            {
                string cultureName = node.ReadStringAttribute("Culture");
                CultureInfo culture;

                if (KnownCultureInfos.TryGetValue(cultureName, out culture))
                {
                    _CultureValueMap[culture] = node.ReadStringElement();
                }

                // The node counts as handled even when its culture name was not in
                // KnownCultureInfos and the value was dropped; false is returned only for nodes of
                // other names.
                return (true);
            }

            return (false);
        }

        #endregion
    }
}
