using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Descriptive data and viewer options of a report. It is stored with the report and also as a
	/// separate archive entry, so it can be read without loading the whole report.
	/// </summary>
	public class ReportAttributes : IExtendedSerializable
	{
		#region Constructors

		public ReportAttributes()
		{
			AdditionalInformation = new Dictionary<string, string>();
			LocalizedStrings = new LocalizableStringCollection();
			PageDescriptions = new PageDescription[0];
		}

		#endregion

		#region Properties

		/// <summary>
		/// May hold a system variable expression or a localization key such as "&lt;Key&gt;".
		/// </summary>
		public string DisplayName { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// The path the report was last saved to.
		/// </summary>
		public string FileName { get; set; }

		public bool IsGenericReport { get; set; }

		public UnitSize PaperSize { get; set; }

		public PageDescription[] PageDescriptions { get; set; }

		public string Creator { get; set; }

		public DateTime Created { get; set; }

		public string LastModifiedBy { get; set; }

		public DateTime LastModified { get; set; }

		public bool StartInFullScreenMode { get; set; }

		public bool DisableMeasurementSelection { get; set; }

		public bool HideDataProviderControlByDefault { get; set; }

		public bool HideMeasurementSelection { get; set; }

		public bool IsAutoUpdateAllPages { get; set; }

		/// <summary>
		/// Null means no automatic update.
		/// </summary>
		public int? AutoUpdateInterval { get; set; }

		public bool AutoPageChange { get; set; }

		/// <summary>
		/// User defined name and value pairs, read by the Report.AdditionalInformation variable.
		/// </summary>
		public Dictionary<string, string> AdditionalInformation { get; private set; }

		/// <summary>
		/// The report's own translations, read by the TR variable.
		/// </summary>
		public LocalizableStringCollection LocalizedStrings { get; set; }

		#endregion

		#region Methods

		public string GetLocalizableString(string key)
		{
			return LocalizedStrings?.GetValue(key) ?? string.Empty;
		}

		public string GetAdditionalInformation(string key)
		{
			if (key == null)
				return null;

			return AdditionalInformation.TryGetValue(key, out var value) ? value : null;
		}

		/// <summary>
		/// A deep copy; the additional information and the translations are copied too.
		/// </summary>
		public ReportAttributes Clone()
		{
			var result = (ReportAttributes)MemberwiseClone();
			result.AdditionalInformation = new Dictionary<string, string>(AdditionalInformation);
			result.LocalizedStrings = (LocalizableStringCollection)LocalizedStrings?.Clone();
			result.PageDescriptions = PageDescriptions?.ToArray();
			return result;
		}

		public override bool Equals(object obj)
		{
			return obj is ReportAttributes other
				&& DisplayName == other.DisplayName
				&& Description == other.Description
				&& FileName == other.FileName
				&& IsGenericReport == other.IsGenericReport
				&& Creator == other.Creator
				&& Created == other.Created
				&& LastModifiedBy == other.LastModifiedBy
				&& LastModified == other.LastModified
				&& StartInFullScreenMode == other.StartInFullScreenMode
				&& DisableMeasurementSelection == other.DisableMeasurementSelection
				&& HideDataProviderControlByDefault == other.HideDataProviderControlByDefault
				&& HideMeasurementSelection == other.HideMeasurementSelection
				&& IsAutoUpdateAllPages == other.IsAutoUpdateAllPages
				&& AutoUpdateInterval == other.AutoUpdateInterval
				&& AutoPageChange == other.AutoPageChange
				&& AdditionalInformation.Count == other.AdditionalInformation.Count
				&& AdditionalInformation.All(pair => other.AdditionalInformation.TryGetValue(pair.Key, out var value) && value == pair.Value);
		}

		public override int GetHashCode()
		{
			return (DisplayName?.GetHashCode() ?? 0) ^ (Description?.GetHashCode() ?? 0) ^ (FileName?.GetHashCode() ?? 0);
		}

		/// <summary>
		/// Reads attributes stored on their own, under a root node named ReportAttributes.
		/// </summary>
		public static ReportAttributes Deserialize(Stream stream)
		{
			var result = new ReportAttributes();
			Deserializer.CreateXmlStreamDeserializer(stream).Deserialize(result);
			return result;
		}

		/// <summary>
		/// Writes the attributes on their own, under a root node named ReportAttributes.
		/// </summary>
		public void Serialize(Stream stream)
		{
			using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
			{
				serializer.PushNode("ReportAttributes");
				Serialize(serializer);
				serializer.PopNode();
			}
		}

		#endregion

		#region IExtendedSerializable

		public void Serialize(IWritableNode node)
		{
			node.WriteStringElement("DisplayName", DisplayName ?? string.Empty);
			node.WriteStringElement("Description", Description ?? string.Empty);
			node.WriteStringElement("FileName", FileName ?? string.Empty);
			node.WriteBooleanElement("IsGenericReport", IsGenericReport);
			// Written as text in the invariant form "W x H", the form ReportHelper parses.
			node.WriteStringElement("PaperSize", PaperSize.ToString(CultureInfo.InvariantCulture));
			node.WriteStringElement("Creator", Creator ?? string.Empty);
			node.WriteDateTimeElement("Created", Created);
			node.WriteStringElement("LastModifiedBy", LastModifiedBy ?? string.Empty);
			node.WriteDateTimeElement("LastModified", LastModified);
			node.WriteBooleanElement("StartInFullScreenMode", StartInFullScreenMode);
			node.WriteBooleanElement("DisableMeasurementSelection", DisableMeasurementSelection);
			node.WriteBooleanElement("HideDataProviderControlByDefault", HideDataProviderControlByDefault);
			node.WriteBooleanElement("HideMeasurementSelection", HideMeasurementSelection);
			node.WriteBooleanElement("IsAutoUpdateAllPages", IsAutoUpdateAllPages);

			// Written only when set, so a missing node reads back as no automatic update.
			if (AutoUpdateInterval.HasValue)
				node.WriteIntegerElement("AutoUpdateInterval", AutoUpdateInterval.Value);

			node.WriteBooleanElement("AutoPageChange", AutoPageChange);

			node.PushNode("AdditionalInformation");
			foreach (var pair in AdditionalInformation)
			{
				node.PushNode("Item");
				node.WriteStringAttribute("Key", pair.Key);
				node.WriteString(pair.Value ?? string.Empty);
				node.PopNode();
			}
			node.PopNode();

			if (LocalizedStrings != null && LocalizedStrings.Count > 0)
			{
				node.PushNode("LocalizedStrings");
				LocalizedStrings.Serialize(node);
				node.PopNode();
			}

			if (PageDescriptions != null)
			{
				node.PushNode("PageDescriptions");
				foreach (var pageDescription in PageDescriptions)
				{
					node.PushNode("PageDescription");
					pageDescription.Serialize(node);
					node.PopNode();
				}
				node.PopNode();
			}
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "DisplayName":
					DisplayName = ReportLocalization.ResolveLocalizedString(node.ReadStringElement());
					return true;
				case "Description":
					Description = ReportLocalization.ResolveLocalizedString(node.ReadStringElement());
					return true;
				case "FileName":
					FileName = node.ReadStringElement();
					return true;
				case "IsGenericReport":
					IsGenericReport = node.ReadBooleanElement();
					return true;
				case "PaperSize":
					PaperSize = UnitSize.Parse(node.ReadStringElement(), CultureInfo.InvariantCulture);
					return true;
				case "Creator":
					Creator = node.ReadStringElement();
					return true;
				case "Created":
					Created = node.ReadDateTimeElement();
					return true;
				case "LastModifiedBy":
					LastModifiedBy = node.ReadStringElement();
					return true;
				case "LastModified":
					LastModified = node.ReadDateTimeElement();
					return true;
				case "StartInFullScreenMode":
					StartInFullScreenMode = node.ReadBooleanElement();
					return true;
				case "DisableMeasurementSelection":
					DisableMeasurementSelection = node.ReadBooleanElement();
					return true;
				case "HideDataProviderControlByDefault":
					HideDataProviderControlByDefault = node.ReadBooleanElement();
					return true;
				case "HideMeasurementSelection":
					HideMeasurementSelection = node.ReadBooleanElement();
					return true;
				case "IsAutoUpdateAllPages":
					IsAutoUpdateAllPages = node.ReadBooleanElement();
					return true;
				case "AutoUpdateInterval":
					AutoUpdateInterval = node.ReadIntegerElement();
					return true;
				case "AutoPageChange":
					AutoPageChange = node.ReadBooleanElement();
					return true;
				case "AdditionalInformation":
					foreach (var item in node.ReadNodes("Item"))
						AdditionalInformation[item.ReadStringAttribute("Key")] = item.ReadStringElement();
					return true;
				case "LocalizedStrings":
					node.Deserialize(LocalizedStrings);
					return true;
				case "PageDescriptions":
					PageDescriptions = node.ReadNodes("PageDescription").Select(n =>
					{
						// PageDescription reads the child nodes of its own node itself.
						var pageDescription = new PageDescription(string.Empty);
						pageDescription.Deserialize(n);
						return pageDescription;
					}).ToArray();
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Resets the values that Serialize may leave out, so nothing survives from an earlier load.
		/// </summary>
		public void BeginDeserialization(Version version)
		{
			AutoUpdateInterval = null;
			AdditionalInformation.Clear();
			LocalizedStrings = new LocalizableStringCollection();
			PageDescriptions = new PageDescription[0];
		}

		public void EndDeserialization(Version version)
		{
		}

		#endregion
	}
}
