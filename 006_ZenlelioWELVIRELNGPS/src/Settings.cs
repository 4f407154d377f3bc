/*
 * Keeps string settings in a key-value dictionary, lets subclasses read and write typed values
 * through the indexer, and stores them in an XML file of "setting" nodes. A snapshot of the
 * dictionary, taken after each load, save and SetDefaults, is the baseline that SettingsChanged
 * compares against. Defaults come from overriding SetDefaultsCore, which runs on construction, on
 * Clear and on SetDefaults. Loading writes file values over what is already present rather than
 * replacing it, and Clone round-trips the values through an in-memory XML stream into a fresh
 * instance of the same runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using log4net;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
    /// <summary>
    ///     Settings base class.
    /// </summary>
    public class Settings : IEnumerable<string>
    {
        #region Fields

        /// <summary>
        /// Shared by every subclass, so all their messages go to the one logger named "Settings".
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger("Settings");

        #endregion

        /// <summary>
        ///     Gets a value indicating whether the settings has changed or not.
        /// </summary>
        public bool SettingsChanged
        {
            get
            {
                // A different count means keys were added or removed since the baseline; for
                // example, baseline {a} and current {a, b} returns true here without comparing any
                // values.
                if (_Dictionary.Count != _OriginalValues.Count)
                {
                    return true;
                }

                foreach (var key in _OriginalValues.Keys)
                {
                    // With equal counts, a missing key or a different string for any baseline key
                    // counts as a change; string inequality compares contents, so baseline a=1 and
                    // current a=2 returns true.
                    if (!_Dictionary.ContainsKey(key) || _Dictionary[key] != _OriginalValues[key])
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #region Construction

        protected Settings()
        {
            // Calls the virtual SetDefaultsCore from the base constructor, so an override runs
            // before the derived constructor's body has run.
            SetDefaultsCore();
        }

        #endregion

        #region Indexer implementation

        /// <summary>
        ///     Setting with indexer access.
        /// </summary>
        public virtual string this[string setting]
        {
            get
            {
                // Missing keys read as an empty string, never null, so callers cannot tell an
                // absent setting from one stored as empty text.
                return _Dictionary.ContainsKey(setting) ? _Dictionary[setting] : string.Empty;
            }
            set
            {
                if (value != null)
                {
                    _Dictionary[setting] = value;
                }
                else
                {
                    // Assigning null deletes the key: after this["a"] = null, "a" no longer
                    // enumerates and reading it gives the empty string.
                    _Dictionary.Remove(setting);
                }
            }
        }

        #endregion

        #region Public interface implementation

        public Settings Clone()
        {
            // Needs the runtime type to have a public parameterless constructor; the new instance
            // runs its own SetDefaultsCore, and the copied values are then written over those
            // defaults.
            var result = (Settings)Activator.CreateInstance(GetType());

            using (var ms = new MemoryStream()) // we copy the settings using XML
            {
                using (var serializer = Serializer.CreateXmlStreamSerializer(ms))
                {
                    serializer.PushNode("Settings");
                    Serialize(serializer);
                    serializer.PopNode();
                }

                // The serializer is disposed before rewinding so that its output is in the stream
                // before the deserializer reads it from the start.
                ms.Position = 0;
                var deserializer = Deserializer.CreateXmlStreamDeserializer(ms);
                result.Deserialize(deserializer);
            }

            return result;
        }

        /// <summary>
        ///     Clears the settings and resets them to defaults.
        /// </summary>
        public void Clear()
        {
            _Dictionary.Clear();
            // Restores defaults after emptying the dictionary but leaves the baseline alone, so
            // SettingsChanged then compares against the last load, save or SetDefaults.
            SetDefaultsCore();
        }

        #endregion

        #region IEnumerable<..> implementation

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return _Dictionary.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Dictionary.Keys.GetEnumerator();
        }

        #endregion

        #region Methods

        protected void LoadCore(string filename)
        {
            Log.Info($"Trying to load settings from '{filename}'...");

            try
            {
                // A missing file is not an error: the current values, usually the defaults, stay
                // as they are.
                if (File.Exists(filename))
                {
                    using (var reader = File.OpenRead(filename))
                    {
                        var node = Deserializer.CreateXmlStreamDeserializer(reader);

                        // Deserialize only sets or removes the keys found in the file, so keys
                        // absent from the file keep their present values.
                        Deserialize(node);
                    }
                }
                else
                {
                    Log.Info($"No settings found at '{filename}'");
                }
            }
#pragma warning disable S2486
            catch (Exception ex)
#pragma warning restore S2486
            {
                // Read and parse errors are logged and swallowed, so values set before the failure
                // stay in the dictionary.
                Log.Error($"Unable to load settings from '{filename}'", ex);
            }

            // Runs on success, on a missing file and on failure alike, making whatever the
            // dictionary now holds the new baseline.
            RememberOldValues();
        }

        protected void SaveCore(string filename)
        {
            try
            {
                // FileMode.Create replaces any existing file, so the file ends up holding only the
                // current keys.
                using (var writer = new FileStream(filename, FileMode.Create))
                {
                    using (var msw = Serializer.CreateXmlStreamSerializer(writer))
                    {
                        msw.PushNode("Settings");
                        Serialize(msw);
                        msw.PopNode();
                    }
                }
            }
#pragma warning disable S2486
            catch (Exception ex)
#pragma warning restore S2486
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error($"Unable to save settings to '{filename}'", ex);
                }
            }

            // Runs even when writing failed, so SettingsChanged reports false afterwards either
            // way.
            RememberOldValues();
        }

        private void RememberOldValues()
        {
            // Copies keys and string values into a fresh snapshot; strings are immutable, so later
            // indexer writes cannot alter it.
            _OriginalValues.Clear();
            foreach (var kvp in _Dictionary)
            {
                _OriginalValues.Add(kvp.Key, kvp.Value);
            }
        }

        protected int GetIntSetting(string key, int fallback = -1)
        {
            // Checks the dictionary directly but reads through the indexer; stored text that is
            // not an invariant-culture integer makes int.Parse throw, while a missing key returns
            // fallback, which is -1 by default.
            if (_Dictionary.ContainsKey(key))
            {
                return int.Parse(this[key], CultureInfo.InvariantCulture);
            }

            return fallback;
        }

        protected bool GetBoolSetting(string key)
        {
            // Exact, case-sensitive match against "True", the text SetBoolSetting writes; a
            // missing key reads as empty and gives false, and so does "true".
            return this[key] == bool.TrueString;
        }

        protected UnitValue GetSettingAsUnitValue(string key)
        {
            return UnitValue.Parse(this[key], CultureInfo.InvariantCulture);
        }

        protected UnitPoint GetSettingAsUnitPoint(string key)
        {
            return UnitPoint.Parse(this[key], CultureInfo.InvariantCulture);
        }

        protected UnitSize GetSettingAsUnitSize(string key)
        {
            return UnitSize.Parse(this[key], CultureInfo.InvariantCulture);
        }

        protected void SetIntSetting(string key, int value)
        {
            this[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        protected void SetBoolSetting(string key, bool value)
        {
            this[key] = value ? bool.TrueString : bool.FalseString;
        }

        protected void SetSettingAsUnitValue(string key, UnitValue value)
        {
            this[key] = value.ToString(CultureInfo.InvariantCulture, true);
        }

        protected void SetSettingAsUnitPoint(string key, UnitPoint point)
        {
            this[key] = point.ToString(CultureInfo.InvariantCulture);
        }

        protected void SetSettingAsUnitSize(string key, UnitSize size)
        {
            this[key] = size.ToString(CultureInfo.InvariantCulture);
        }

        public void SetDefaults()
        {
            // Defaults are written over existing values without clearing them first, and the
            // result then becomes the new baseline.
            SetDefaultsCore();
            RememberOldValues();
        }

        public void ImportDefaults(string directory)
        {
            LoadCore(directory);
        }

        public void ExportDefaults(string directory)
        {
            SaveCore(directory);
        }

        protected virtual void SetDefaultsCore()
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes one "setting" node per dictionary key, with key and value attributes, in
        /// dictionary enumeration order; Deserialize reads the same shape.
        /// </summary>
        public void Serialize(IWritableNode node)
        {
            foreach (var key in _Dictionary.Keys)
            {
                node.PushNode("setting");
                {
                    node.WriteStringAttribute("key", key);
                    node.WriteStringAttribute("value", this[key]);
                }
                node.PopNode();
            }
        }

        public void Deserialize(IReadableNode node)
        {
            foreach (var subNode in node.ReadNodes("setting"))
            {
                var key = subNode.ReadStringAttribute("key");
                var value = subNode.ReadStringAttribute("value");

                // Goes through the indexer, so a later node with the same key overwrites an
                // earlier one.
                this[key] = value;
            }
        }

        #endregion

        #region Private members

        private readonly Dictionary<string, string> _Dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Baseline snapshot for SettingsChanged, refreshed only by RememberOldValues.
        /// </summary>
        private readonly Dictionary<string, string> _OriginalValues = new Dictionary<string, string>();

        #endregion
    }
}
