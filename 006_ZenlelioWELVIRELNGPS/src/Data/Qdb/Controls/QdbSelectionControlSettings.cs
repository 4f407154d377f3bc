/*
 * Holds the settings of a QDB selection control: feature flags, the simple selection attribute
 * keys, an initial specific selection criteria key, a search criteria mode and a sort mode per
 * key. The constructor seeds every value from QdbConfiguration.Configuration except
 * EnableShowDeviations, and turns AMS on. Setters raise PropertyChanged only when the value really
 * changes. Serialize writes the values as named child elements; Deserialize is called with one
 * element at a time and assigns it through the matching property setter. GetSampleValuesSortMode
 * and SetSampleValuesSortMode read and edit the per-key sort map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
  public class QdbSelectionControlSettings : ISampleValueSortInfo, INotifyPropertyChanged, ISerializable
  {
    #region members

    /// <summary>
    /// Never null after construction, because both the constructor and the setter replace null with
    /// an empty array.
    /// </summary>
    private ushort[] _SimpleSelectionAttributes;

    private bool _EnableLastMeasurementSearchCriteria;
    private bool _EnableDateSearchCriteria;
    private bool _EnableMeasurementAttributeCriteria;
    private bool _EnableAms;
    private bool _EnableMeasurementSelectionCriteria;
    private bool _EnableGrouping;
    private bool _EnableAdvancedFilter;
    private bool _EnableSingleMeasurements;
    private bool _DisableSpecialEvaluations;
    /// <summary>
    /// The constructor does not set this flag, so it starts false until it is set or deserialized.
    /// </summary>
    private bool _EnableShowDeviations;

    /// <summary>
    /// Maps a key to its sort mode; a key with no entry reads as Unsorted through
    /// GetSampleValuesSortMode.
    /// </summary>
    private readonly Dictionary<ushort, SampleValuesSortMode> _SortEntries = new Dictionary<ushort, SampleValuesSortMode>();
    private ushort _InitialSpecificSelectionCriteriaKey;
    private SearchCriteriaMode _SearchCriteriaMode;

    #endregion

    #region constructors

    /// <summary>
    /// Passes false, so the licensing check through PiWebFeatureSwitch.IsValidCmm takes part in the
    /// DisableSpecialEvaluations decision.
    /// </summary>
    public QdbSelectionControlSettings() : this(false)
    {
    }

    public QdbSelectionControlSettings(bool ignoreLicensing)
    {
      // A null configuration value becomes an empty array, so SequenceEqual in the setter and the
      // loop in Serialize always have an array to work on.
      _SimpleSelectionAttributes = QdbConfiguration.Configuration.SimpleSelectionAttributes ?? new ushort[0];
      _EnableGrouping = QdbConfiguration.Configuration.EnableGrouping;
      _EnableAdvancedFilter = QdbConfiguration.Configuration.EnableAdvancedFilter;
      // Disabled only when the configuration does not enable special evaluations and either
      // licensing is ignored or IsValidCmm is false. For example, a configuration value of false
      // with ignoreLicensing true gives true, while a configuration value of true gives false
      // whatever the licensing state.
      _DisableSpecialEvaluations = !QdbConfiguration.Configuration.EnableSpecialEvaluations && (ignoreLicensing || !PiWebFeatureSwitch.IsValidCmm());
      _InitialSpecificSelectionCriteriaKey = QdbConfiguration.Configuration.InitialSpecificSelectionCriteriaKey;
      _EnableLastMeasurementSearchCriteria = QdbConfiguration.Configuration.EnableLastMeasurementSearchCriteria;
      _EnableMeasurementAttributeCriteria = QdbConfiguration.Configuration.EnableMeasurementAttributeCriteria;
      _EnableDateSearchCriteria = QdbConfiguration.Configuration.EnableDateSearchCriteria;
      _EnableMeasurementSelectionCriteria = QdbConfiguration.Configuration.EnableMeasurementSelectionCriteria;
      _EnableSingleMeasurements = QdbConfiguration.Configuration.EnableSingleMeasurements;
      _SearchCriteriaMode = QdbConfiguration.Configuration.SearchCriteriaMode;

      // AMS is always enabled initially
      _EnableAms = true;

      // If configured entries share a key, the later one wins because the indexer overwrites.
      if (QdbConfiguration.Configuration.SortEntries != null)
        foreach (var entry in QdbConfiguration.Configuration.SortEntries)
          _SortEntries[entry.Key] = entry.SortMode;
    }

    #endregion

    #region properties

    public bool EnableAssemblyAnalysis
    {
      // Computed on every read from the licensing state rather than stored, so it is neither
      // serialized nor announced through PropertyChanged.
      get { return !PiWebFeatureSwitch.IsValidCmm(); }
    }

    public bool EnableCmmExport
    {
      // Also read live from the configuration on every access; true only in the Valvivia mode.
      get { return QdbConfiguration.Configuration.PiWebMode == PiWebMode.Valvivia; }
    }

    public ushort[] SimpleSelectionAttributes
    {
      get { return _SimpleSelectionAttributes; }
      // Compares element by element, so assigning a new array with the same contents raises no
      // event. Null is stored as an empty array.
      set { var newValue = value ?? new ushort[0]; if (!_SimpleSelectionAttributes.SequenceEqual(newValue)) { _SimpleSelectionAttributes = newValue; RaisePropertyChanged(); } }
    }

    /// <summary>
    /// Enables or disables the Advanced Measurement Selection (AMS).
    /// </summary>
    public bool EnableAdvancedMeasurementSelection
    {
      get { return _EnableAms; }
      set { if (_EnableAms != value) { _EnableAms = value; RaisePropertyChanged(); } }
    }

    public bool EnableLastMeasurementSearchCriteria
    {
      get { return _EnableLastMeasurementSearchCriteria; }
      set { if (_EnableLastMeasurementSearchCriteria != value) { _EnableLastMeasurementSearchCriteria = value; RaisePropertyChanged(); } }
    }

    public bool EnableDateSearchCriteria
    {
      get { return _EnableDateSearchCriteria; }
      set { if (_EnableDateSearchCriteria != value) { _EnableDateSearchCriteria = value; RaisePropertyChanged(); } }
    }

    public bool EnableMeasurementAttributeCriteria
    {
      get { return _EnableMeasurementAttributeCriteria; }
      set { if (_EnableMeasurementAttributeCriteria != value) { _EnableMeasurementAttributeCriteria = value; RaisePropertyChanged(); } }
    }

    /// <summary>
    /// Set or return the state of the measurement selection criteria.
    /// </summary>
    public bool EnableMeasurementSelectionCriteria
    {
      get { return _EnableMeasurementSelectionCriteria; }
      set { if (_EnableMeasurementSelectionCriteria != value) { _EnableMeasurementSelectionCriteria = value; RaisePropertyChanged(); } }
    }

    /// <summary>
    /// Set or return the state of the grouping helper.
    /// </summary>
    public bool EnableGrouping
    {
      get { return _EnableGrouping; }
      set { if (_EnableGrouping != value) { _EnableGrouping = value; RaisePropertyChanged(); } }
    }

    /// <summary>
    /// Set or return the state of the QDB/measurement filter.
    /// </summary>
    public bool EnableAdvancedFilter
    {
      get { return _EnableAdvancedFilter; }
      set { if (_EnableAdvancedFilter != value) { _EnableAdvancedFilter = value; RaisePropertyChanged(); } }
    }

    public bool EnableSingleMeasurements
    {
      get { return _EnableSingleMeasurements; }
      set { if (_EnableSingleMeasurements != value) { _EnableSingleMeasurements = value; RaisePropertyChanged(); } }
    }

    public bool DisableSpecialEvaluations
    {
      get { return _DisableSpecialEvaluations; }
      set { if (_DisableSpecialEvaluations != value) { _DisableSpecialEvaluations = value; RaisePropertyChanged(); } }
    }

    public bool EnableShowDeviations
    {
      get { return _EnableShowDeviations; }
      set { if (_EnableShowDeviations != value) { _EnableShowDeviations = value; RaisePropertyChanged(); } }
    }

    public SampleValueSortEntry[] SortEntries
    {
      // Builds a new array of new entries on each read, so editing the returned entries does not
      // change the stored map.
      get { return _SortEntries.Select(e => new SampleValueSortEntry { Key = e.Key, SortMode = e.Value }).ToArray(); }
      // Replaces the whole map, and null leaves it empty. With duplicate keys the last entry wins.
      // Unlike the other setters, this one raises no PropertyChanged.
      set { _SortEntries.Clear(); foreach (var entry in value ?? new SampleValueSortEntry[0]) _SortEntries[entry.Key] = entry.SortMode; }
    }

    public ushort InitialSpecificSelectionCriteriaKey
    {
      get { return _InitialSpecificSelectionCriteriaKey; }
      set { if (value != _InitialSpecificSelectionCriteriaKey) { _InitialSpecificSelectionCriteriaKey = value; RaisePropertyChanged(); } }
    }

    public SearchCriteriaMode SearchCriteriaMode
    {
      get { return _SearchCriteriaMode; }
      set { if (value != _SearchCriteriaMode) { _SearchCriteriaMode = value; RaisePropertyChanged(); } }
    }

    #endregion

    /// <summary>
    /// Copies the current entries into a temporary dictionary through the SortEntries getter, edits
    /// that copy, then writes all of it back through the SortEntries setter. For example, with key
    /// 3 stored as some sorted mode, calling this with (3, Unsorted) removes key 3, and
    /// GetSampleValuesSortMode(3) then returns Unsorted through its missing-key path.
    /// </summary>
    public void SetSampleValuesSortMode(ushort key, SampleValuesSortMode sortMode)
    {
      var sortEntries = new Dictionary<ushort, SampleValueSortEntry>();

      // Load all sortEntries into memory
      if (SortEntries != null)
        foreach (var entry in SortEntries)
          sortEntries[entry.Key] = entry;

      // Unsorted is removed rather than stored, because a missing key already reads as Unsorted.
      if (sortMode == SampleValuesSortMode.Unsorted)
        sortEntries.Remove(key);
      else
        sortEntries[key] = new SampleValueSortEntry { Key = key, SortMode = sortMode };

      // Save all sortEntries back to the array
      SortEntries = new List<SampleValueSortEntry>(sortEntries.Values).ToArray();
    }

    #region INotifyPropertyChanged interface

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
    /// </summary>
    private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region implementation of ISampleValueSortInfo

    /// <summary>
    /// Falls back to Unsorted for any key without an entry.
    /// </summary>
    public SampleValuesSortMode GetSampleValuesSortMode(ushort key)
    {
      if (!_SortEntries.TryGetValue(key, out SampleValuesSortMode sortMode))
        return SampleValuesSortMode.Unsorted;

      return sortMode;
    }

    #endregion

    #region serialization

    /// <summary>
    /// Element names come from nameof, so renaming a property changes the name written here and the
    /// case it must match in Deserialize. Attribute keys go under one SimpleSelectionAttributes
    /// element as repeated Attribute elements. Sort entries go under SampleValueSortEntries as
    /// SortEntry elements that each hold a Key and a SortMode.
    /// </summary>
    public void Serialize(IWritableNode node)
    {
      node.PushNode(nameof(SimpleSelectionAttributes));
      foreach (var entry in SimpleSelectionAttributes)
        node.WriteIntegerElement("Attribute", entry);
      node.PopNode();

      node.PushNode("SampleValueSortEntries");
      foreach (var entry in SortEntries)
      {
        node.PushNode("SortEntry");
        node.WriteIntegerElement(nameof(entry.Key), entry.Key);
        node.WriteEnumElement(nameof(entry.SortMode), entry.SortMode);
        node.PopNode();
      }
      node.PopNode();

      node.WriteIntegerElement(nameof(InitialSpecificSelectionCriteriaKey), InitialSpecificSelectionCriteriaKey);

      node.WriteEnumElement(nameof(SearchCriteriaMode), SearchCriteriaMode);

      node.WriteBooleanElement(nameof(EnableAdvancedMeasurementSelection), EnableAdvancedMeasurementSelection);
      node.WriteBooleanElement(nameof(EnableLastMeasurementSearchCriteria), EnableLastMeasurementSearchCriteria);
      node.WriteBooleanElement(nameof(EnableDateSearchCriteria), EnableDateSearchCriteria);
      node.WriteBooleanElement(nameof(EnableMeasurementAttributeCriteria), EnableMeasurementAttributeCriteria);
      node.WriteBooleanElement(nameof(EnableMeasurementSelectionCriteria), EnableMeasurementSelectionCriteria);
      node.WriteBooleanElement(nameof(EnableGrouping), EnableGrouping);
      node.WriteBooleanElement(nameof(EnableAdvancedFilter), EnableAdvancedFilter);
      node.WriteBooleanElement(nameof(EnableSingleMeasurements), EnableSingleMeasurements);
      node.WriteBooleanElement(nameof(DisableSpecialEvaluations), DisableSpecialEvaluations);
      node.WriteBooleanElement(nameof(EnableShowDeviations), EnableShowDeviations);
    }

    /// <summary>
    /// Returns true when the element name is recognised and false otherwise. Values go through the
    /// public setters, so listeners get PropertyChanged for each value that differs from the
    /// current one.
    /// </summary>
    public bool Deserialize(IReadableNode node)
    {
      switch (node.Name)
      {
        // The element named after the class itself is handed to node.Deserialize together with
        // this instance.
        case nameof(QdbSelectionControlSettings):
          node.Deserialize(this);
          return true;

        case nameof(SimpleSelectionAttributes):
          // Each integer is narrowed to ushort; in an unchecked context values above 65535 wrap
          // around, so 65537 becomes 1.
          SimpleSelectionAttributes = node.ReadIntegerElementList().Select(i => (ushort)i).ToArray();
          return true;

        case "SampleValueSortEntries":
          // Each child node becomes one entry through ParseSortEntry, and the SortEntries setter
          // then replaces the whole map.
          SortEntries = node.ReadNodes().Select(ParseSortEntry).ToArray();
          return true;

        case nameof(InitialSpecificSelectionCriteriaKey):
          InitialSpecificSelectionCriteriaKey = (ushort)node.ReadIntegerElement();
          return true;

        case nameof(SearchCriteriaMode):
          SearchCriteriaMode = node.ReadEnumElement<SearchCriteriaMode>();
          return true;

        case nameof(EnableAdvancedMeasurementSelection):
          EnableAdvancedMeasurementSelection = node.ReadBooleanElement();
          return true;

        case nameof(EnableLastMeasurementSearchCriteria):
          EnableLastMeasurementSearchCriteria = node.ReadBooleanElement();
          return true;

        case nameof(EnableDateSearchCriteria):
          EnableDateSearchCriteria = node.ReadBooleanElement();
          return true;

        case nameof(EnableMeasurementAttributeCriteria):
          EnableMeasurementAttributeCriteria = node.ReadBooleanElement();
          return true;

        case nameof(EnableMeasurementSelectionCriteria):
          EnableMeasurementSelectionCriteria = node.ReadBooleanElement();
          return true;

        case nameof(EnableGrouping):
          EnableGrouping = node.ReadBooleanElement();
          return true;

        case nameof(EnableAdvancedFilter):
          EnableAdvancedFilter = node.ReadBooleanElement();
          return true;

        case nameof(EnableSingleMeasurements):
          EnableSingleMeasurements = node.ReadBooleanElement();
          return true;

        case nameof(DisableSpecialEvaluations):
          DisableSpecialEvaluations = node.ReadBooleanElement();
          return true;

        case nameof(EnableShowDeviations):
          EnableShowDeviations = node.ReadBooleanElement();
          return true;

        default:
          return false;
      }
    }

    /// <summary>
    /// Reads the Key and SortMode children of one SortEntry element and ignores children with any
    /// other name. A child that is absent leaves that member of the entry as constructed, and a
    /// repeated child overwrites the earlier value.
    /// </summary>
    private static SampleValueSortEntry ParseSortEntry(IReadableNode rootNode)
    {
      var entry = new SampleValueSortEntry();

      foreach (var node in rootNode.ReadNodes())
      {
        switch (node.Name)
        {
          case nameof(entry.Key):
            entry.Key = (ushort)node.ReadIntegerElement();
            break;

          case nameof(entry.SortMode):
            entry.SortMode = node.ReadEnumElement<SampleValuesSortMode>();
            break;
        }
      }

      return entry;
    }

    #endregion
  }
}
