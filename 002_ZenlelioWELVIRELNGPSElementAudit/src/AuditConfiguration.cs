using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents all settings for an audit
	/// </summary>
	[XmlRoot("AuditConfiguration")]
	public class AuditConfiguration :List<AuditBuildPhase>, IExtendedSerializable
	{
		/// <summary>
		/// Version of the configuration XML
		/// </summary>
		public static readonly Version CurrentVersion = Assembly.GetAssembly(typeof(AuditConfiguration)).GetName().Version;

		/// <summary>
		/// Grade type used for the audit.
		/// </summary>
		[XmlAttribute("AuditGradeType")]
		public AuditGradeType AuditGradeType
		{
			get;
			set;
		}

		/// <summary>
		///Audit could be operated based on the sub supplier mode.
		/// </summary>
		[XmlAttribute("SupplierMode")]
		public bool SupplierMode
		{
			get;
			set;
		}

		/// <summary>
		///Audit could be partitioned based on the bundles that are collected.
		/// </summary>
		[XmlAttribute("EnableBundles")]
		public bool EnableBundles
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the build phase for a certain date time
		/// </summary>
		/// <param name="dateTime">Datetime</param>
		/// <returns>Build phase</returns>
		public AuditBuildPhase GetBuildPhase(DateTime dateTime)
		{
			// Both bounds are inclusive and the first matching phase wins when phases overlap;
			// null if no phase covers the time.
			return this.FirstOrDefault(phase => dateTime >= phase.StartTime && dateTime <= phase.AdjustedEndTime);
		}

		/// <summary>
		/// Loads an audit configuration from disk
		/// </summary>
		public static AuditConfiguration Load(string path)
		{
			// A missing file or a foreign root element yields an empty configuration rather than
			// an error.
			AuditConfiguration configuration = new AuditConfiguration();
			if (!File.Exists(path)) return configuration;

			Version version;
			bool triedFallback = false;
			using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				IReadableNode rootReaderImport = Deserializer.CreateXmlStreamDeserializer(fileStream);
				if (rootReaderImport.Name != "AuditConfiguration")
					return configuration;

				string versionString = rootReaderImport.HasAttribute("Version") ? rootReaderImport.ReadStringAttribute("Version") : null;
				if (string.IsNullOrEmpty(versionString))
				{
					version = new Version(); // <- 0.0, The `Version` since it wasn't written to the xml thus indicating the old way of serializing
				}
				else
				{
					// A bare major number such as "6" would make the Version constructor throw, so
					// it is read as "6.0".
					if (!versionString.Contains("."))
						versionString += ".0";
					version = new Version(versionString);
				}

				// Only major and minor are compared, so a file from a newer build or revision of
				// the same minor version still loads.
				if (version.Major > CurrentVersion.Major ||
					(version.Major == CurrentVersion.Major && version.Minor > CurrentVersion.Minor))
					throw new AuditConfigTooNewException(version, CurrentVersion);

				// Version 0.0 means the root had no Version attribute; such files are read again
				// from the start with the XmlSerializer instead of the node reader.
				if (version.Major == 0) // Unversioned configurations are read with the XmlSerializer.
				{
					if (fileStream.CanSeek)
					{
						fileStream.Seek(0, SeekOrigin.Begin);
						configuration = (AuditConfiguration)XmlSerializerRepository.GetXmlSerializer(typeof(AuditConfiguration)).Deserialize(fileStream);
					}
					else
					{
						// If the stream cannot seek, the file is reopened below once this stream
						// has been closed.
						triedFallback = true;
					}
				}
				else
				{
					rootReaderImport.Context.SetVersion(version);
					rootReaderImport.Deserialize(configuration);
				}
			}

			// Only reached for unversioned files whose first stream could not seek.
			if (version.Major == 0 && triedFallback)
			{
				using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					configuration = (AuditConfiguration)XmlSerializerRepository.GetXmlSerializer(typeof(AuditConfiguration)).Deserialize(fileStream);
				}
			}

			return configuration;
		}

		/// <summary>
		/// Saves an audit configuration to disk
		/// </summary>
		/// <param name="path">Path to the file to write.</param>
		public void Save(string path)
		{
			using (var fileStream = new FileStream(path, FileMode.Create))
			using (Serializer rootSerializer = Serializer.CreateXmlStreamSerializer(fileStream))
			{
				rootSerializer.PushNode("AuditConfiguration");
				// The version written is the assembly version, which Load later compares against.
				rootSerializer.WriteStringAttribute("Version", CurrentVersion.ToString());

				Serialize(rootSerializer);

				rootSerializer.PopNode();
			}
		}

		/// <summary>
		/// Gets the configuration from the UserData portion of the report
		/// </summary>
		public static AuditConfiguration GetConfiguration(NGPS.Report report)
		{
			if (report == null) return null;

			// Adds an empty configuration to the user data when none is stored, so a report always
			// yields one; the cast throws if another type is stored under this key.
			return (AuditConfiguration)report.UserData.GetOrAdd("AuditConfiguration", key => new AuditConfiguration());
		}

		/// <summary>
		/// sets the configuration from the UserData portion of the report
		/// </summary>
		public static void SetConfiguration(NGPS.Report report, AuditConfiguration configuration)
		{
			if (report == null)
				return;
			// A null configuration removes the stored entry instead of storing null.
			if(configuration != null)
				report.UserData.AddOrUpdate("AuditConfiguration", key => configuration, (key, previousValue) => configuration);
			else
			{
				ISerializable isa;
				report.UserData.TryRemove("AuditConfiguration", out isa);
			}
		}

		/// <summary>
		/// Updates the audit functions of all build phases from the function catalog.
		/// </summary>
		/// <param name="inspectionPlanLookupService">Service providing the catalogs and the configuration.</param>
		public void UpdateFunctions(IInspectionPlanLookupService inspectionPlanLookupService)
		{
			if (inspectionPlanLookupService?.Configuration == null || inspectionPlanLookupService?.Catalogs == null)
				return;
			
			Catalog functionCatalog = inspectionPlanLookupService.Catalogs.GetCatalogue((ushort)2805, inspectionPlanLookupService.Configuration);
			var entriesDictionary = new Dictionary<string, CatalogEntry>(StringComparer.OrdinalIgnoreCase);
			
			if (functionCatalog != null)
			{
				foreach(var entry in functionCatalog.CatalogEntries)
				{
					string functionName = entry.GetAttributeValue((ushort)4401);
					// Blank names are skipped; a later entry with a name differing only in case
					// replaces the earlier one.
					if(!string.IsNullOrEmpty(functionName) && functionName.Trim().Length > 0)
						entriesDictionary[functionName] = entry;
				}
			}

			foreach(var buildPhase in this)
			{
				// A phase is left alone only when both the catalog and the phase have no
				// functions; with an empty catalog, existing functions are cleared.
				if (entriesDictionary.Count == 0 && buildPhase.AuditFunctions.Count == 0)
					continue;

				var result = new List<AuditFunction>();

				if (entriesDictionary.Count > 0)
				{
					// Throws if the phase holds two functions whose names differ only in case.
					Dictionary<string, AuditFunction> auditFunctionsDictionary = buildPhase.AuditFunctions.ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase);

					foreach (var kv in entriesDictionary)
					{
						AuditFunction function;
						// Existing functions keep their other settings; only the priority is
						// refreshed from the catalog, and functions missing from the catalog are
						// dropped.
						if (!auditFunctionsDictionary.TryGetValue(kv.Key, out function))
						{
							function = new AuditFunction(kv.Key);
						}

						function.Priority = kv.Value.GetAttributeValue((ushort)4402);
						result.Add(function);
					}

					// The comparer is given the phase's previous function list, before it is
					// replaced below.
					result.Sort(new AuditFunctionComparer(false, AuditFunctionSortType.Custom, buildPhase.AuditFunctions));
				}

				buildPhase.AuditFunctions = result;
			}
		}

		/// <summary>
		/// Writes the configuration to the stream
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			// EnableBundles is neither written nor read here.
			node.WriteBooleanElement("SupplierMode", SupplierMode);
			node.WriteEnumElement<AuditGradeType>("AuditGradeType", AuditGradeType);
			if (Count > 0)
			{
				node.PushNode("AuditBuildPhases");
				foreach (AuditBuildPhase buildPhase in this)
				{
					node.PushNode("AuditBuildPhase");
					buildPhase.Serialize(node);
					node.PopNode();
				}
				node.PopNode();
			}
		}

		public void BeginDeserialization(Version version)
		{
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "AuditGradeType":
					AuditGradeType = node.ReadEnumElement<AuditGradeType>();
					return true;
				case "SupplierMode":
					SupplierMode = node.ReadBooleanElement();
					return true;

				case "AuditBuildPhases":
				case "ArrayOfAuditBuildPhase":
					// The sequence is lazy, so the phases are only read by AddRange after Clear.
					var buildPhases = node.ReadNodes("AuditBuildPhase").Select(buildPhaseNode => buildPhaseNode.Deserialize<AuditBuildPhase>());

					Clear();
					AddRange(buildPhases);
					return true;
			}
			return false;
		}

		public void EndDeserialization(Version version)
		{
			// Configurations saved before 6.4 had no bundle mode of their own, so outside supplier
			// mode every phase is set to automatic bundles.
			if (version < new Version(6, 4))
			{
				if (!SupplierMode)
				{
					// all AuditConfigurations older than this version used automatic bundles
					ForEach(phase => phase.AuditBundleMode = AuditBundleMode.AutomaticBundles);
				}
			}
		}
	}
}
