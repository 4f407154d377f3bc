/*
 * Holds the installation-wide and per-user query settings as one shared static instance, and moves
 * that instance between XML files and memory. On first use, the static Configuration is built from
 * an all-users file, if one exists. A user file is then read when there is no all-users file or
 * when that file allows per-user settings, and the user file replaces the all-users one entirely.
 * A missing or unreadable file falls back to constructor defaults. SaveConfiguration always writes
 * the user file through Serialize, and loading passes each child element to Deserialize, which
 * maps current and legacy element names onto properties. Reloading or restoring swaps the static
 * instance, so code holding an older reference keeps the old values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.Mirror;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.Crash;
using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;
using MarginValidationMode = Zenlelio.WELVIREL.PiWeb.Metrology.Configuration.ToleranceUsageMode;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	[XmlRoot("QdbConfiguration")]
	public sealed class QdbConfiguration : ISerializable
	{
		#region Static

		private static readonly ILog Log = LogManager.GetLogger("QdbConfiguration");

		/// <summary>
		/// Built by LoadConfiguration when the type is first initialised. The private setter means
		/// only ReLoadConfiguration and RestoreDefaultConfiguration replace it.
		/// </summary>
		public static QdbConfiguration Configuration { get; private set; } = LoadConfiguration();

		/// <summary>
		/// Looks in the all-users settings directory first and then in the base directory; the
		/// first existing file wins and the other is not read. Returns null only when neither file
		/// exists, because LoadFrom returns an instance even when reading fails.
		/// </summary>
		private static QdbConfiguration LoadConfigurationFromDefaults()
		{
			var globalConfigPath = Directories.PiWebAllUserSettingsDir + "\\QdbConfiguration.xml";
			if (File.Exists(globalConfigPath))
			{
				return LoadFrom(globalConfigPath);
			}

			globalConfigPath = Directories.PiWebBaseDirectory + "\\QdbConfiguration.xml";
			if (File.Exists(globalConfigPath))
			{
				return LoadFrom(globalConfigPath);
			}

			return null;
		}

		/// <summary>
		/// The user file is not merged with the global one: LoadFrom starts again from constructor
		/// defaults, so a setting missing from the user file loses the global value. Example: the
		/// global file sets EnableGrouping false and EnablePerUserQdbConfiguration true, and the
		/// user file lacks EnableGrouping; the result has EnableGrouping true.
		/// </summary>
		private static QdbConfiguration LoadConfiguration()
		{
			var userConfig = LoadConfigurationFromDefaults();
			var userConfigPath = Directories.PiWebUserSettingsDir + "QdbConfiguration.xml";

			// A global file that fails to load still yields a default instance, whose
			// EnablePerUserQdbConfiguration is true, so the user file is consulted in that case
			// too.
			if (userConfig == null || userConfig.EnablePerUserQdbConfiguration)
			{
				if (File.Exists(userConfigPath))
				{
					userConfig = LoadFrom(userConfigPath);
				}
			}

			// check if the default config specifies some additional crash mail addresses
			if (userConfig != null)
			{
				// Runs only when some file was found, so with no file at all the handler is not
				// called. A user file that fails to read passes an empty array.
				CrashReportMailHandler.SetAdditionalEmailAddresses(userConfig.AdditionalCrashReportAddresses.ToArray());
			}

			// Never returns null; with no file present, callers get constructor defaults.
			return userConfig ?? new QdbConfiguration();
		}

		/// <summary>
		/// Re-reads the files and replaces the static instance; objects that captured the previous
		/// Configuration are not updated.
		/// </summary>
		public static void ReLoadConfiguration()
		{
			Configuration = LoadConfiguration();
		}

		public static void RestoreDefaultConfiguration()
		{
			// since we have multiple users per PC, and the settings are per user,
			// any existing user settings (from a previously logged in user) must be removed.
			try
			{
				if (File.Exists(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml"))
				{
					File.Delete(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml");
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error restoring original QdbConfiguration - the settings file at \"" + Directories.PiWebUserSettingsDir + "QdbConfiguration.xml" + "\" could not be deleted!", ex);
			}

			// The reload runs even when the deletion failed and was only logged, in which case the
			// old user file is read back again.
			Configuration = LoadConfiguration();
		}

		/// <summary>
		/// Always writes to the user settings file, whatever EnablePerUserQdbConfiguration says, so
		/// a global file that disables per-user settings keeps LoadConfiguration from reading this
		/// saved file back. Exceptions from file access propagate to the caller.
		/// </summary>
		public static void SaveConfiguration()
		{
			Configuration.Save(Directories.PiWebUserSettingsDir + "QdbConfiguration.xml");
		}

		/// <summary>
		/// Starts from constructor defaults and lets the deserializer overwrite the elements the
		/// file contains. Any exception is logged and swallowed, so the result can mix values read
		/// before the failure with defaults; the method never returns null.
		/// </summary>
		private static QdbConfiguration LoadFrom(string path)
		{
			var qdbConfig = new QdbConfiguration();
			try
			{
				if (File.Exists(path))
				{
					using (var configFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Deserializer.CreateXmlStreamDeserializer(configFile).Deserialize(qdbConfig);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception while loading a QdbConfiguration from path: " + path, ex);
			}
			return qdbConfig;
		}

		private void Save(string path)
		{
			// FileMode.Create truncates an existing file, and FileShare.None blocks other readers
			// until both the serializer and the stream are disposed.
			using (var configFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			using (var serializer = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Serializer.CreateXmlStreamSerializer(configFile))
			{
				Serialize(serializer);
			}
		}

		/// <summary>
		/// Compares two sort-entry sequences as sets, ignoring order, duplicates and entries whose
		/// mode is Unsorted; a null sequence counts as empty. Example: [(Key 5, mode m), (Key 7,
		/// Unsorted)] equals [(Key 5, m)], [(5, m), (8, m)] equals [(8, m), (5, m)], and an empty
		/// list equals null. Membership relies on SampleValueSortEntry's own equality and hash
		/// code.
		/// </summary>
		public static bool SampleSortEntriesEquals(IEnumerable<SampleValueSortEntry> first, IEnumerable<SampleValueSortEntry> second)
		{
			var hashSetFirst = new HashSet<SampleValueSortEntry>();
			var hashSetSecond = new HashSet<SampleValueSortEntry>();

			if (first != null)
			{
				foreach (var sampleValueSortEntry in first)
				{
					if (sampleValueSortEntry.SortMode != SampleValuesSortMode.Unsorted)
					{
						hashSetFirst.Add(sampleValueSortEntry);
					}
				}
			}

			if (second != null)
			{
				foreach (var sampleValueSortEntry in second)
				{
					if (sampleValueSortEntry.SortMode != SampleValuesSortMode.Unsorted)
					{
						hashSetSecond.Add(sampleValueSortEntry);
					}
				}
			}

			return hashSetFirst.SetEquals(hashSetSecond);
		}

		#endregion Static

		/// <summary>
		/// Private, so instances come only from LoadFrom and LoadConfiguration. Properties not set
		/// here, such as DefaultTimeout and EnableAdvancedFilter, start at 0 or false, and
		/// ToleranceLimitsConfiguration stays null. The three nullable tolerance properties get
		/// values here and are only ever reassigned non-null values, so Serialize writes them for
		/// every instance.
		/// </summary>
		private QdbConfiguration()
		{
			// new defaults
			SimpleSelectionAttributes = new ushort[] { 6, 53, 16 };
			InitialLastMeasurementSearchCriteria = 10;
			InitialSpecificSelectionCriteriaKey = 53;
			EnableLastMeasurementSearchCriteria = true;
			EnableDateSearchCriteria = true;
			EnableMeasurementAttributeCriteria = true;
			EnableMeasurementSelectionCriteria = true;
			EnableSingleMeasurements = true;
			EnableSpecialEvaluations = false;
			EnableMeasurementStatistics = false;
			EnablePerUserQdbConfiguration = true;
			EnableGrouping = true;
			AllowLastNMeasurementAttributeCriteriaConfiguration = true;
			AllowMonitorMeasurementEdit = false;
			PrimaryMeasurementKey = null;
			AllowPrimaryMeasurementKeyUsageOnServer = true;
			MirrorDatabindungMode = MirrorDatabindungMode.Evlelix;
			MeasurementTableAttributes = new ushort[0];
			LayoutAttribute = null;
			MaximumTargetPathForDataSearch = 200;
			HideFilteredParts = true;
			SaveUpdateAttributesToPart = false;
			PiWebMode = PiWebMode.Default;
			UsingRawDataRestInterface = true;
			MaxUriLength = 8192;
			CheckForUpdates = true;
			AutoCalculatePreviewOfVariableDialog = true;
			AutoWarningLimitMode = Zenlelio.WELVIREL.NGPS.Data.Qdb.AutoWarningLimitMode.ByNominalValue;
			// default of the enum is the member whose underlying value is zero.
			ToleranceUsageMode = default(MarginValidationMode);
			AutoWarningLimitToleranceUsage = 75;
		}

		/// <summary>
		/// Stays null until Deserialize meets a ToleranceUsageMode, AutoWarningLimitMode or
		/// AutoWarningLimitToleranceUsage element. It mirrors only values read from a file, never
		/// the constructor defaults.
		/// </summary>
		public ToleranceLimitsConfiguration ToleranceLimitsConfiguration { get; private set; }

		private ushort[] _SimpleSelectionAttributes = new ushort[0];
		/// <summary>
		/// The setter turns null into an empty array so Serialize and callers can read Length
		/// without a null check. The other array properties below follow the same pattern, except
		/// SortEntries.
		/// </summary>
		public ushort[] SimpleSelectionAttributes
		{
			get
			{
				return _SimpleSelectionAttributes;
			}
			set
			{
				if (value == null)
				{
					value = new ushort[0];
				}
				_SimpleSelectionAttributes = value;
			}
		}

		/// <summary>
		/// Not null-guarded: stays null until a SampleValueSortEntries element is read, which is
		/// why Serialize tests it for null.
		/// </summary>
		public SampleValueSortEntry[] SortEntries { get; set; }

		public bool EnablePerUserQdbConfiguration { get; set; }

		public int InitialLastMeasurementSearchCriteria { get; set; }
		public bool EnableLastMeasurementSearchCriteria { get; set; }
		public bool EnableDateSearchCriteria { get; set; }
		public bool EnableMeasurementAttributeCriteria { get; set; }
		public bool EnableMeasurementSelectionCriteria { get; set; }
		public bool EnableAdvancedFilter { get; set; }
		public bool EnableSingleMeasurements { get; set; }
		public bool EnableGrouping { get; set; }
		public bool EnableSpecialEvaluations { get; set; }
		public bool EnableMeasurementStatistics { get; set; }
		public bool AllowMonitorMeasurementEdit { get; set; }
		public bool AllowLastNMeasurementAttributeCriteriaConfiguration { get; set; }
		public ushort InitialSpecificSelectionCriteriaKey { get; set; }
		public ushort? PrimaryMeasurementKey { get; set; }
		public bool AllowPrimaryMeasurementKeyUsageOnServer { get; set; }

		public MeasurementSearchCriteria.SearchCriteriaMode SearchCriteriaMode { get; set; }

		#region Database Sharing

		public bool ShowMeasurementsOfAllParts { get; set; }

		/// <summary>
		/// Null means no file mentioned it. Serialize writes the element only when it has a value,
		/// so an absent setting stays absent after a save.
		/// </summary>
		internal bool? ShowAllMeasurementsWhenSearchingGlobal { get; private set; }

		public MirrorDatabindungMode MirrorDatabindungMode { get; set; }

		public int MaximumTargetPathForDataSearch { get; set; }

		#endregion Database Sharing

		private ushort[] _MeasurementTableAttributes = new ushort[0];

		public ushort[] MeasurementTableAttributes
		{
			get
			{
				return _MeasurementTableAttributes;
			}
			set
			{
				_MeasurementTableAttributes = value ?? new ushort[0];
			}
		}

		public bool HideFilteredParts { get; set; }
		public ushort? LayoutAttribute { get; set; }
		public bool SaveUpdateAttributesToPart { get; set; }

		private ushort[] _ElementSelectionAttributes = new ushort[0];

		public ushort[] ElementSelectionAttributes
		{
			get
			{
				return _ElementSelectionAttributes;
			}
			set
			{
				_ElementSelectionAttributes = value ?? new ushort[0];
			}
		}

		/// <summary>
		/// A case-insensitive set that Deserialize only ever adds to by union, so repeated elements
		/// accumulate and entries differing only in case collapse into one.
		/// </summary>
		public HashSet<string> EagerlyFetchedParts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private DefaultInspectionPlanFilterEntry[] _DefaultInspectionPlanFilter = new DefaultInspectionPlanFilterEntry[0];

		public DefaultInspectionPlanFilterEntry[] DefaultInspectionPlanFilter
		{
			get
			{
				return _DefaultInspectionPlanFilter;
			}
			set
			{
				_DefaultInspectionPlanFilter = value ?? new DefaultInspectionPlanFilterEntry[0];
			}
		}

		public PiWebMode PiWebMode { get; set; }

		private DataBindingWarningAttribute[] _DataBindingWarningAttributes = new DataBindingWarningAttribute[0];

		public DataBindingWarningAttribute[] DataBindingWarningAttributes
		{
			get
			{
				return _DataBindingWarningAttributes;
			}
			set
			{
				_DataBindingWarningAttributes = value ?? new DataBindingWarningAttribute[0];
			}
		}

		private MeshModelVersionMaskRegex[] _MeshModelVersionMaskRegexList = new MeshModelVersionMaskRegex[0];

		public MeshModelVersionMaskRegex[] MeshModelVersionMaskRegexList
		{
			get
			{
				return _MeshModelVersionMaskRegexList;
			}
			set
			{
				_MeshModelVersionMaskRegexList = value ?? new MeshModelVersionMaskRegex[0];
			}
		}

		/// <summary>
		/// These timeouts are set only from a file and are otherwise 0, which is also what text
		/// that isn't a valid integer gives.
		/// </summary>
		public int DefaultTimeout { get; private set; }
		public int DefaultTestTimeout { get; private set; }
		public int DefaultPkiTestTimeout { get; private set; }
		/// <summary>
		/// Read by Deserialize but not written by Serialize, so a saved user file carries no value
		/// for it, and reloading that file gives the constructor default of true.
		/// </summary>
		public bool UsingRawDataRestInterface { get; private set; }
		public int MaxUriLength { get; private set; }
		public bool CheckForUpdates { get; private set; }

		/// <summary>
		/// Handed to the crash report handler on each load, with the same case-insensitive union
		/// behaviour as EagerlyFetchedParts.
		/// </summary>
		public HashSet<string> AdditionalCrashReportAddresses { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public bool AutoCalculatePreviewOfVariableDialog { get; private set; }

		/// <summary>
		/// Private: only Serialize and Deserialize use these three properties; other code sees
		/// their effect through ToleranceLimitsConfiguration.
		/// </summary>
		private AutoWarningLimitMode? AutoWarningLimitMode { get; set; }
		private double? AutoWarningLimitToleranceUsage { get; set; }
		private MarginValidationMode? ToleranceUsageMode { get; set; }

		public bool StandardFrameAutoNamingEnabled { get; set; }

		#region Serialization

		/// <summary>
		/// Writes one element per setting under a versioned root. Optional and collection values
		/// are skipped when null or empty, so on reload they keep constructor defaults. For
		/// SimpleSelectionAttributes that default is not empty: an emptied list is not written and
		/// reloads as the constructor's three keys.
		/// </summary>
		public void Serialize(Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IWritableNode node)
		{
			// Invariant culture keeps the key text in DataBindingWarningAttributes free of
			// locale-specific number formatting.
			var iFormatProvider = System.Globalization.CultureInfo.InvariantCulture;

			// The root opened here is closed by the final PopNode. Each PushNode below needs its
			// matching PopNode, or later elements end up nested in the wrong parent.
			node.WriteStartElementWithVersion("QdbConfiguration", Report.SaveVersion);
			node.WriteBooleanElement("EnablePerUserQdbConfiguration", EnablePerUserQdbConfiguration);
			node.WriteEnumElement("SearchCriteriaMode", SearchCriteriaMode);
			node.WriteIntegerElement("MaximumTargetPathForDataSearch", MaximumTargetPathForDataSearch);
			node.WriteBooleanElement("EnableLastMeasurementSearchCriteria", EnableLastMeasurementSearchCriteria);
			node.WriteBooleanElement("EnableDateSearchCriteria", EnableDateSearchCriteria);
			node.WriteBooleanElement("EnableMeasurementAttributeCriteria", EnableMeasurementAttributeCriteria);
			node.WriteBooleanElement("EnableMeasurementSelectionCriteria", EnableMeasurementSelectionCriteria);
			node.WriteBooleanElement("EnableAdvancedFilter", EnableAdvancedFilter);

			node.WriteBooleanElement("EnableSingleMeasurements", EnableSingleMeasurements);
			node.WriteBooleanElement("EnableGrouping", EnableGrouping);
			node.WriteBooleanElement("EnableSpecialEvaluations", EnableSpecialEvaluations);
			node.WriteBooleanElement("EnableMeasurementStatistics", EnableMeasurementStatistics);

			node.WriteEnumElement("PiWebMode", PiWebMode);
			node.WriteBooleanElement("HideFilteredParts", HideFilteredParts);
			node.WriteBooleanElement("AllowMonitorMeasurementEdit", AllowMonitorMeasurementEdit);
			node.WriteBooleanElement("AllowLastNMeasurementAttributeCriteriaConfiguration", AllowLastNMeasurementAttributeCriteriaConfiguration);
			node.WriteIntegerElement("InitialSpecificSelectionCriteriaKey", InitialSpecificSelectionCriteriaKey);
			node.WriteIntegerElement("InitialLastMeasurementSearchCriteria", InitialLastMeasurementSearchCriteria);

			if (ShowAllMeasurementsWhenSearchingGlobal != null)
			{
				node.WriteBooleanElement("ShowAllMeasurementsWhenSearchingGlobal", ShowAllMeasurementsWhenSearchingGlobal.Value);
			}

			node.WriteBooleanElement("ShowMeasurementsOfAllParts", ShowMeasurementsOfAllParts);
			node.WriteEnumElement("MirrorDatabindungMode", MirrorDatabindungMode);

			// Each entry writes its own element through its Serialize method; Deserialize rebuilds
			// them one by one through the entry's Deserialize.
			if (MeshModelVersionMaskRegexList != null && MeshModelVersionMaskRegexList.Length > 0)
			{
				node.PushNode("MeshModelVersionMaskRegexList");
				foreach (var cadVersionMaskRegex in MeshModelVersionMaskRegexList)
				{
					cadVersionMaskRegex.Serialize(node);
				}
				node.PopNode();
			}

			node.WriteBooleanElement("SaveUpdateAttributesToPart", SaveUpdateAttributesToPart);

			if (LayoutAttribute != null)
			{
				node.WriteIntegerElement("LayoutAttribute", LayoutAttribute.Value);
			}

			if (PrimaryMeasurementKey != null)
			{
				node.WriteIntegerElement("PrimaryMeasurementKey", PrimaryMeasurementKey.Value);
			}

			node.WriteBooleanElement("AllowPrimaryMeasurementKeyUsageOnServer", AllowPrimaryMeasurementKeyUsageOnServer);

			// Written as a list of Attribute elements, which Deserialize reads back with
			// ReadIntegerElementList.
			if (SimpleSelectionAttributes.Length > 0)
			{
				node.PushNode("SimpleSelectionAttributes");
				foreach (var attribute in SimpleSelectionAttributes)
				{
					node.WriteIntegerElement("Attribute", attribute);
				}
				node.PopNode();
			}

			if (MeasurementTableAttributes.Length > 0)
			{
				node.PushNode("MeasurementTableAttributes");
				foreach (var attribute in MeasurementTableAttributes)
				{
					node.WriteIntegerElement("Attribute", attribute);
				}
				node.PopNode();
			}

			if (ElementSelectionAttributes.Length > 0)
			{
				node.PushNode("ElementSelectionAttributes");
				foreach (var attribute in ElementSelectionAttributes)
				{
					node.WriteIntegerElement("Attribute", attribute);
				}
				node.PopNode();
			}

			if (SortEntries != null && SortEntries.Length > 0)
			{
				node.PushNode("SampleValueSortEntries");
				foreach (var entry in SortEntries)
				{
					node.PushNode("SortEntry");
					node.WriteIntegerElement("Key", entry.Key);
					node.WriteEnumElement("SortMode", entry.SortMode);
					node.PopNode();
				}
				node.PopNode();
			}

			// Stored as one string joined with '|', which Deserialize splits again, dropping blank
			// pieces.
			if (EagerlyFetchedParts.Count > 0)
			{
				node.WriteStringElement("EagerlyFetchedParts", string.Join("|", EagerlyFetchedParts.ToArray()));
			}

			if (AdditionalCrashReportAddresses.Count > 0)
			{
				node.WriteStringElement("AdditionalCrashReportAddresses", string.Join("|", AdditionalCrashReportAddresses));
			}

			if (DefaultInspectionPlanFilter.Length > 0)
			{
				node.PushNode("DefaultInspectionPlanFilter");
				foreach (var defaultInspectionPlanFilter in DefaultInspectionPlanFilter)
				{
					node.PushNode("Filter");
					// Each filter becomes one Filter element whose data sits in attributes,
					// matching the attribute reads in Deserialize.
					node.WriteIntegerAttribute("Key", defaultInspectionPlanFilter.Key);
					node.WriteEnumAttribute("Operation", defaultInspectionPlanFilter.Operation);
					node.WriteStringAttribute("Value", defaultInspectionPlanFilter.Value);
					node.PopNode();
				}
				node.PopNode();
			}

			if (DataBindingWarningAttributes.Length > 0)
			{
				node.PushNode("DataBindingWarningAttributes");
				foreach (var bindingAttribute in DataBindingWarningAttributes)
				{
					// The key goes in the element text and ChangeLimit, when set, in an attribute.
					// The reader takes the key with ReadIntegerElement and checks HasAttribute for
					// the limit.
					node.PushNode("Attribute");
					if (bindingAttribute.ChangeLimit.HasValue)
					{
						node.WriteDoubleAttribute("ChangeLimit", bindingAttribute.ChangeLimit.Value);
					}

					node.WriteString(bindingAttribute.Key.ToString(iFormatProvider));
					node.PopNode();
				}
				node.PopNode();
			}

			// ToleranceLimitsConfiguration itself is not written; on load it is rebuilt from these
			// three elements.
			if (AutoWarningLimitMode.HasValue)
			{
				node.WriteEnumElement("AutoWarningLimitMode", AutoWarningLimitMode.Value);
			}

			if (ToleranceUsageMode.HasValue)
			{
				node.WriteEnumElement("ToleranceUsageMode", ToleranceUsageMode.Value);
			}

			if (AutoWarningLimitToleranceUsage.HasValue)
			{
				node.WriteDoubleElement("AutoWarningLimitToleranceUsage", AutoWarningLimitToleranceUsage.Value);
			}

			node.WriteBooleanElement("AutoCalculatePreviewOfVariableDialog", AutoCalculatePreviewOfVariableDialog);

			node.WriteBooleanElement("StandardFrameAutoNamingEnabled", StandardFrameAutoNamingEnabled);

			node.WriteBooleanElement("CheckForUpdates", CheckForUpdates);
			node.WriteIntegerElement("DefaultTimeout", DefaultTimeout);
			node.WriteIntegerElement("DefaultTestTimeout", DefaultTestTimeout);
			node.WriteIntegerElement("DefaultPkiTestTimeout", DefaultPkiTestTimeout);
			node.WriteIntegerElement("MaxUriLength", MaxUriLength);

			node.PopNode();
		}

		/// <summary>
		/// Handles one child element by name and returns true, or false for a name it doesn't know.
		/// Elements are applied in file order, so when two names map to one property, the later
		/// element wins. Legacy names such as AllowSearchCriteriaAttributeConfiguration,
		/// DisableSpecialEvaluations, ValviviaMode and CadVersionMaskRegex feed the current
		/// properties.
		/// </summary>
		public bool Deserialize(Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IReadableNode node)
		{
			switch (node.Name)
			{
				case "EnablePerUserQdbConfiguration":
					EnablePerUserQdbConfiguration = node.ReadBooleanElement();
					break;
				case "SearchCriteriaMode":
					SearchCriteriaMode = node.ReadEnumElement<MeasurementSearchCriteria.SearchCriteriaMode>();
					break;
				case "MaximumTargetPathForDataSearch":
					MaximumTargetPathForDataSearch = node.ReadIntegerElement();
					break;
				case "EnableLastMeasurementSearchCriteria":
					EnableLastMeasurementSearchCriteria = node.ReadBooleanElement();
					break;
				case "EnableDateSearchCriteria":
					EnableDateSearchCriteria = node.ReadBooleanElement();
					break;
				case "EnableMeasurementAttributeCriteria":
					EnableMeasurementAttributeCriteria = node.ReadBooleanElement();
					break;
				case "AllowSearchCriteriaAttributeConfiguration":
				case "AllowLastNMeasurementAttributeCriteriaConfiguration":
					AllowLastNMeasurementAttributeCriteriaConfiguration = node.ReadBooleanElement();
					break;
				case "EnableMeasurementSelectionCriteria":
					EnableMeasurementSelectionCriteria = node.ReadBooleanElement();
					break;
				case "EnableSingleMeasurements":
					EnableSingleMeasurements = node.ReadBooleanElement();
					break;
				case "EnableAdvancedFilter":
					EnableAdvancedFilter = node.ReadBooleanElement();
					break;
				case "EnableGrouping":
					EnableGrouping = node.ReadBooleanElement();
					break;
				case "DisableSpecialEvaluations":
					// Inverted: DisableSpecialEvaluations true sets EnableSpecialEvaluations
					// false.
					EnableSpecialEvaluations = !node.ReadBooleanElement();
					break;
				case "EnableSpecialEvaluations":
					EnableSpecialEvaluations = node.ReadBooleanElement();
					break;
				case "EnableMeasurementStatistics":
					EnableMeasurementStatistics = node.ReadBooleanElement();
					break;
				// Only the exact text "Valvivia" selects that mode; any other text, including
				// different casing, gives Default. The PiWebMode element, when present later in
				// the file, overrides this.
				case "SpecialEvaluationMode":
					PiWebMode = node.ReadStringElement() == "Valvivia" ? PiWebMode.Valvivia : PiWebMode.Default;
					break;
				case "ValviviaMode":
					// Legacy boolean: true selects Valvivia and false selects Default; a later
					// PiWebMode element still overrides it.
					PiWebMode = node.ReadBooleanElement() ? PiWebMode.Valvivia : PiWebMode.Default;
					break;
				case "HideFilteredParts":
					HideFilteredParts = node.ReadBooleanElement();
					break;
				case "AllowMonitorMeasurementEdit":
					AllowMonitorMeasurementEdit = node.ReadBooleanElement();
					break;
				case "InitialSpecificSelectionCriteriaKey":
					// Cast to ushort; in the default unchecked context an out-of-range value
					// wraps, so 70000 becomes 4464.
					InitialSpecificSelectionCriteriaKey = (ushort)node.ReadIntegerElement();
					break;
				case "InitialLastMeasurementSearchCriteria":
					InitialLastMeasurementSearchCriteria = node.ReadIntegerElement();
					break;
				case "ShowMeasurementsOfAllParts":
					ShowMeasurementsOfAllParts = node.ReadBooleanElement();
					break;
				case "MirrorDatabindungMode":
					MirrorDatabindungMode = node.ReadEnumElement<MirrorDatabindungMode>();
					break;
				case "CadVersionMaskRegex":
					// Legacy single-pattern element: replaces the whole list with one entry named
					// Version, discarding any list read earlier.
					MeshModelVersionMaskRegexList = new[] { new MeshModelVersionMaskRegex("Version", node.ReadStringElement()) };
					break;

				case "MeshModelVersionMaskRegexList":
					var cadVersionMaskRegexList = new List<MeshModelVersionMaskRegex>();
					foreach (var listNode in node.ReadNodes())
					{
						var item = new MeshModelVersionMaskRegex();
						item.Deserialize(listNode);
						cadVersionMaskRegexList.Add(item);
					}
					MeshModelVersionMaskRegexList = cadVersionMaskRegexList.ToArray();
					break;
				case "LayoutAttribute":
					// An empty element sets null instead of reading a number.
					LayoutAttribute = node.IsEmpty ? null : (ushort?)node.ReadIntegerElement();
					break;
				case "PrimaryMeasurementKey":
					PrimaryMeasurementKey = node.IsEmpty ? null : (ushort?)node.ReadIntegerElement();
					break;
				case "AllowPrimaryMeasurementKeyUsageOnServer":
					AllowPrimaryMeasurementKeyUsageOnServer = node.ReadBooleanElement();
					break;
				case "SaveUpdateAttributesToPart":
					SaveUpdateAttributesToPart = node.ReadBooleanElement();
					break;
				case "SimpleSelectionAttributes":
					// Each integer is narrowed to ushort, wrapping out-of-range values the same
					// way as the other key casts.
					SimpleSelectionAttributes = node.ReadIntegerElementList().Select(i => (ushort)i).ToArray();
					break;
				case "MeasurementTableAttributes":
					MeasurementTableAttributes = node.ReadIntegerElementList().Select(i => (ushort)i).ToArray();
					break;
				case "ElementSelectionAttributes":
					ElementSelectionAttributes = node.ReadIntegerElementList().Select(i => (ushort)i).ToArray();
					break;
				case "SampleValueSortEntries":
					var sortEntriesList = new List<SampleValueSortEntry>();
					foreach (var entry in node.ReadNodes())
					{
						var sortEntry = new SampleValueSortEntry();
						// Child names other than Key and SortMode are ignored; a missing child
						// leaves that field at the entry's default.
						foreach (var sortEntryNode in entry.ReadNodes())
						{
							switch (sortEntryNode.Name)
							{
								case "Key":
									sortEntry.Key = (ushort)sortEntryNode.ReadIntegerElement();
									break;
								case "SortMode":
									sortEntry.SortMode = sortEntryNode.ReadEnumElement<SampleValuesSortMode>();
									break;
							}
						}
						sortEntriesList.Add(sortEntry);
					}
					SortEntries = sortEntriesList.ToArray();
					break;
				case "EagerlyFetchedParts":
					// UnionWith adds to what is already present, so reading never clears the set;
					// "a||b" adds a and b.
					EagerlyFetchedParts.UnionWith(node.ReadStringElement().Split('|').Where(p => !string.IsNullOrWhiteSpace(p)));
					break;
				case "AdditionalCrashReportAddresses":
					AdditionalCrashReportAddresses.UnionWith(node.ReadStringElement().Split('|').Where(e => !string.IsNullOrWhiteSpace(e)));
					break;
				case "DefaultInspectionPlanFilter":
					var defaultInspectionPlanFilterList = new List<DefaultInspectionPlanFilterEntry>();
					foreach (var filter in node.ReadNodes())
					{
						var key = (ushort)filter.ReadIntegerAttribute("Key");
						var operation = filter.ReadEnumAttribute<Operation>("Operation");
						var value = filter.ReadStringAttribute("Value");
						defaultInspectionPlanFilterList.Add(new DefaultInspectionPlanFilterEntry(key, operation, value));
					}
					DefaultInspectionPlanFilter = defaultInspectionPlanFilterList.ToArray();
					break;
				case "PiWebMode":
					// Whichever comes last in the file, this element or one of the legacy mode
					// elements, decides PiWebMode.
					PiWebMode = node.ReadEnumElement<PiWebMode>();
					break;
				case "DataBindingWarningAttributes":
					var bindingAttributeList = new List<DataBindingWarningAttribute>();
					foreach (var attribute in node.ReadNodes())
					{
						// The element text is the key; ChangeLimit is optional and becomes null
						// when the attribute is absent.
						var bindingAttribute = (ushort)attribute.ReadIntegerElement();
						double? changeLimit = attribute.HasAttribute("ChangeLimit")
							? attribute.ReadDoubleAttribute("ChangeLimit")
							: (double?)null;

						bindingAttributeList.Add(new DataBindingWarningAttribute(bindingAttribute, changeLimit));
					}
					DataBindingWarningAttributes = bindingAttributeList.ToArray();
					break;
				case "DefaultTimeout":
					// Text that isn't an integer gives 0 instead of throwing.
					DefaultTimeout = int.TryParse(node.ReadStringElement(), out var defaultTimeout) ? defaultTimeout : 0;
					break;
				case "DefaultTestTimeout":
					DefaultTestTimeout = int.TryParse(node.ReadStringElement(), out var defaultTestTimeout) ? defaultTestTimeout : 0;
					break;
				case "DefaultPkiTestTimeout":
					DefaultPkiTestTimeout = int.TryParse(node.ReadStringElement(), out var defaultPkiTestTimeout) ? defaultPkiTestTimeout : 0;
					break;
				case "UsingRawDataRestInterface":
					// Unparseable text gives true; only text that bool.TryParse reads as false
					// gives false, so "no" or "0" both give true.
					UsingRawDataRestInterface = !bool.TryParse(node.ReadStringElement(), out var usingRawData) || usingRawData;
					break;
				case "MaxUriLength":
					// Unparseable text falls back to 8192, the constructor default.
					MaxUriLength = int.TryParse(node.ReadStringElement(), out var maxUriLength) ? maxUriLength : 8192;
					break;
				case "CheckForUpdates":
					CheckForUpdates = !bool.TryParse(node.ReadStringElement(), out var checkForUpdates) || checkForUpdates;
					break;
				case "AutoCalculatePreviewOfVariableDialog":
					AutoCalculatePreviewOfVariableDialog = !bool.TryParse(node.ReadStringElement(), out var autoCalculatePreviewOfVariableDialog) || autoCalculatePreviewOfVariableDialog;
					break;
				case "StandardFrameAutoNamingEnabled":
					StandardFrameAutoNamingEnabled = node.ReadBooleanElement();
					break;
				case "ToleranceUsageMode":
					// Also copied into ToleranceLimitsConfiguration, which the first of the three
					// tolerance elements creates and the other two then reuse.
					ToleranceUsageMode = node.ReadEnumElement<MarginValidationMode>();
					if (ToleranceLimitsConfiguration == null)
					{
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					}
					ToleranceLimitsConfiguration.ToleranceUsageMode = ToleranceUsageMode.Value;
					break;
				case "AutoWarningLimitMode":
					AutoWarningLimitMode = node.ReadEnumElement<AutoWarningLimitMode>();
					if (ToleranceLimitsConfiguration == null)
					{
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					}
					// Any mode whose underlying value isn't zero turns automatic warning limits
					// on.
					ToleranceLimitsConfiguration.WarningLimits.AutoLimit = AutoWarningLimitMode.Value != 0;
					break;
				case "AutoWarningLimitToleranceUsage":
					// Clamped to the range 0 to 100 before storing: 120 becomes 100 and -5 becomes
					// 0.
					AutoWarningLimitToleranceUsage = Math.Max(0, Math.Min(node.ReadDoubleElement(), 100));
					if (ToleranceLimitsConfiguration == null)
					{
						ToleranceLimitsConfiguration = new ToleranceLimitsConfiguration();
					}
					ToleranceLimitsConfiguration.WarningLimits.AutoLimitToleranceUsage = AutoWarningLimitToleranceUsage.Value;
					break;
				case "ShowAllMeasurementsWhenSearchingGlobal":
					ShowAllMeasurementsWhenSearchingGlobal = node.ReadBooleanElement();
					break;
                default:
					// An unknown name changes nothing and is reported back as false instead of
					// throwing.
					return false;
			}
			return true;
		}

		#endregion Serialization
	}
}
