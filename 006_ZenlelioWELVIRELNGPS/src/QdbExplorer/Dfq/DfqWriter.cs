/*
 * Writes inspection plans, catalogs and measurements as ASCII lines of the form "K<key>/<index>
 * <value>" to one stream. WriteDFD runs first. It numbers each part and characteristic, then
 * writes catalog blocks and reference and link lines that rebuild the plan tree. It returns the
 * map from characteristic path to number, which WriteDFX needs to tag every measured value with
 * the same number. WriteDFQ chains the two calls on one stream. Dispose closes the stream writer,
 * after which WriteDFX throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.QdbExplorer.Dfq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute=Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using System.Globalization;

namespace Zenlelio.WELVIREL.NGPS.QdbExplorer.Dfq
{
	public class DfqWriter : IDisposable
	{
		private readonly Configuration _Configuration;
		private readonly IEnumerable<Catalog> _Catalogues;
		/// <summary>
		/// Only catalogs whose name matches one of these keys exactly are written by WriteDFD. The
		/// number is the key used on that catalog's header line.
		/// </summary>
		private readonly Dictionary<string, ushort> _NecessaryCataloguesTable = new Dictionary<string, ushort>();
		/// <summary>
		/// WriteDFX writes measurement attributes with these keys as their raw value. All other
		/// keys go through the configuration's formatting.
		/// </summary>
		private static readonly ushort[] CatalogueBasedAttributes = new ushort[] { 7, 8, 10, 11, 12 };
		public const string DescriptionFileExtension = ".dfd";
		public const string ValueFileExtension = ".dfx";
		public const string SharedFileExtension = ".dfq";
		private readonly PathDepthComparer _PathComparer = new PathDepthComparer();
		private StreamWriter _ASCIIWriter;

		/// <summary>
		/// File.Create creates the file or truncates an existing one.
		/// </summary>
		public DfqWriter(string fileName, Configuration configuration, IEnumerable<Catalog> catalogues) : this(File.Create(fileName), configuration, catalogues) { }

		public DfqWriter(Stream stream, Configuration configuration, IEnumerable<Catalog> catalogues)
		{
			this._Configuration = configuration;
			this._Catalogues = catalogues;

			_NecessaryCataloguesTable.Add("Ereigniskatalog", 4220);
			_NecessaryCataloguesTable.Add("Nestkatalog", 4250);
			_NecessaryCataloguesTable.Add("Prüferkatalog", 4090);
			_NecessaryCataloguesTable.Add("Maschinenkatalog", 4060);
			_NecessaryCataloguesTable.Add("Prozeßparameterkatalog", 4240);
			_NecessaryCataloguesTable.Add("Prüfmittelkatalog", 4070);

			// Encoding.Default is the platform's default encoding, not UTF-8.
			this._ASCIIWriter = new StreamWriter(stream, Encoding.Default);
		}

		/// <summary>
		/// Writes the description part and returns each written characteristic's path mapped to its
		/// number as text. The characteristic count line K0100 is written first.
		/// </summary>
		public Dictionary<PathInformation, string> WriteDFD(InspectionPlanCollection planCollection)
		{
			CatalogCollection catalogCollection = new CatalogCollection(_Catalogues);
			Dictionary<PathInformation, string> characteristicNumberTable = new Dictionary<PathInformation, string>();
			int characteristicCount = planCollection.Characteristics.Count();
			// True when some characteristic hangs directly under the root. In that case the root
			// part is written as a part of its own, and the skipping rules below change with this
			// flag.
			bool partsWithRef = planCollection.Any(i => i.Path.Type == InspectionPlanEntity.Characteristic && i.Path.ParentPartPath == PathInformation.Root);

			_ASCIIWriter.WriteLine("K0100 " + characteristicCount);

			Dictionary<PathInformation, int> partNumberTable = new Dictionary<PathInformation, int>();
			List<InspectionPlanCharacteristic> characteristics = new List<InspectionPlanCharacteristic>();
			int partCounter = 1;
			// Part numbers and characteristic numbers both start at 1. Characteristic numbers run
			// on across parts rather than restarting for each part.
			int characterCounter = 1;


			//identification of treepath to part id
			foreach (InspectionPlanPart part in planCollection.Parts)
			{
				// A nameless root part is left out unless characteristics hang directly on it.
				if (String.IsNullOrEmpty(part.Path.Name) && part.Path.Type == InspectionPlanEntity.Part && part.Path.IsRoot && !partsWithRef)
					continue;
				partNumberTable.Add(part.Path, partCounter);
				string name = part.Path.Name;

				if (partsWithRef && part.Path.IsRoot)
				{
					// When the root part is written, its name comes from attribute 1002 if
					// present, otherwise "Root".
					name = part.GetAttribute((ushort)1002)?.Value ?? "Root";
				}

				// A part without attribute 1001 gets "T" plus its number, for example "T3" for the
				// third part.
				if(part.Attributes.Any(v => v.Key == (ushort)1001))
					_ASCIIWriter.WriteLine("K1001/" + partCounter + " " + part.Attributes.Single(k => k.Key == (ushort)1001).Value);
				else
					_ASCIIWriter.WriteLine("K1001/" + partCounter + " T" + partCounter);

				if (part.Attributes.Any(v => v.Key == (ushort)1002))
				{
					_ASCIIWriter.WriteLine("K1002/" + partCounter + " " + part.Attributes.Single(k => k.Key == (ushort)1002).Value);
				}
				else
				{
					_ASCIIWriter.WriteLine("K1002/" + partCounter + " " + name);
				}

				// Attributes 1001 and 1002 were written just above, so only the remaining keys are
				// written here, formatted through the catalog when the configuration marks the key
				// as a catalog key.
				foreach (Attribute attribute in part.Attributes)
				{

					StringBuilder buffer = new StringBuilder();
					buffer.Append("K" + attribute.Key.ToString("D4") + "/" + partCounter + " ");
					if (attribute.Key != (ushort)1001 && attribute.Key != (ushort)1002)
					{
						if (_Configuration.IsCatalogueKey(attribute.Key))
						{
							buffer.Append(_Configuration.GetFormattedValue(attribute.Key, attribute.Value, catalogCollection));
						}
						else
						{
							buffer.Append(attribute.Value);
						}
						_ASCIIWriter.WriteLine(buffer.ToString());
					}
				}

				_ASCIIWriter.Flush();
				characteristics.Clear();
				foreach (InspectionPlanCharacteristic characteristic in planCollection.Characteristics)
				{
					if (characteristic.Path.ParentPartPath == part.Path)
						characteristics.Add(characteristic);
				}
				// Sorts by path text ignoring case, with ties settled by the depth comparer.
				// WriteDFX sorts the same way.
				characteristics = characteristics.OrderBy(p => p.Path?.ToString(), StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Path, _PathComparer).ToList();
				// A part with no characteristics gets a bare K0999 line.
				if (characteristics.Count == 0)
					_ASCIIWriter.WriteLine("K0999");

				for (int nChar = 0; nChar < characteristics.Count; nChar++)
				{
					// The first part with three characteristics numbers them 1, 2, 3. A second
					// part then starts at 4 because characterCounter moved on by three.
					characteristicNumberTable.Add(characteristics[nChar].Path, Convert.ToString(characterCounter + nChar));
					// Without attribute 2001, the number itself is written as K2001, and the path
					// name is written as K2002.
					if (characteristics[nChar].Attributes.All(p => p.Key != (ushort)2001))
					{
						_ASCIIWriter.WriteLine("K2001/" + (characterCounter + nChar) + " " + (characterCounter + nChar));
						_ASCIIWriter.WriteLine("K2002/" + (characterCounter + nChar) + " " + characteristics[nChar].Path.Name);
					}
					foreach (Attribute attribute in characteristics[nChar].Attributes)
					{
						// 2001 and 2002 are handled apart from the other keys: a stored 2001 value
						// is written with the path name as K2002, and a stored 2002 value is never
						// used. Keys of 10000 and above are left out of the description.
						if (attribute.Key == (ushort)2001 || attribute.Key == (ushort)2002 || attribute.Key >= (ushort)10000)
						{
							if (attribute.Key == (ushort)2001)
							{
								_ASCIIWriter.WriteLine("K2001/" + (characterCounter + nChar) + " " + attribute.Value);
								_ASCIIWriter.WriteLine("K2002/" + (characterCounter + nChar) + " " + characteristics[nChar].Path.Name);
							}
							continue;
						}

						StringBuilder buffer = new StringBuilder();
						buffer.Append("K" + attribute.Key.ToString("D4") + "/" + characteristicNumberTable[characteristics[nChar].Path] + " ");
						// Values whose key is defined as a catalog attribute are written through
						// the catalog formatting, other values as stored.
						buffer.Append(_Configuration.GetDefinition(attribute.Key) as CatalogAttributeDefinition != null ? _Configuration.GetFormattedValue(attribute.Key, attribute.Value, catalogCollection) : attribute.Value);
						_ASCIIWriter.WriteLine(buffer.ToString());
					}
				}
				_ASCIIWriter.Flush();

				partCounter++;
				characterCounter += characteristics.Count;
			}

			// Entries in each catalog are numbered from 1 in their stored order, and every entry
			// attribute is written under that number.
			foreach (Catalog catalog in _Catalogues)
			{
				if (_NecessaryCataloguesTable.ContainsKey(catalog.Name))
				{
					_ASCIIWriter.WriteLine("K" + _NecessaryCataloguesTable[catalog.Name] + "/0 " + catalog.Name);

					int id = 1;
					foreach (CatalogEntry entry in catalog.CatalogEntries)
					{
						foreach (Attribute attribute in entry.Attributes)
						{
							_ASCIIWriter.WriteLine("K" + attribute.Key.ToString("D4") + "/" + id + " " + attribute.Value);
						}
						id++;
					}
				}
			}


			// These two tables hold the same mapping in both directions: reference number to node
			// and node to reference number. Only nodes that have children below the top level are
			// given a reference number.
			Dictionary<int, PathInformation> parentPartNumberTable = new Dictionary<int, PathInformation>();
			Dictionary<PathInformation, int> parentPartReferenceTable = new Dictionary<PathInformation, int>();
			int referenceCounter = 0;

			// For A/B/C with partsWithRef false, the first pass climbs to A, whose parent is the
			// root, and registers A as 1. The next pass stops at A/B because its parent A is
			// known, and registers A/B as 2. The third pass finds A/B already known, so no step is
			// taken and the loop ends.
			foreach (PathInformation partialPath in planCollection.Paths)
			{
				PathInformation curPath = partialPath;
				for (int curPathCount = curPath.Count; curPathCount > 0; curPathCount--)
				{
					int foundReference = 0;
					while (foundReference < curPathCount)
					{
						if (parentPartNumberTable.ContainsValue(curPath.ParentPath))
						{
							break;
						}
						if (curPath.ParentPath.IsRoot && !partsWithRef || curPath.IsRoot && partsWithRef)
						{
							break;
						}
						curPath = curPath.ParentPath;
						foundReference++;
					}
					if (foundReference == 0)
						break;
					referenceCounter++;
					parentPartNumberTable.Add(referenceCounter, curPath);
					parentPartReferenceTable.Add(curPath, referenceCounter);
					curPath = partialPath;
				}
			}

			// Each reference number is tied to the part number (K5111) or characteristic number
			// (K5112) of the node it stands for.
			for (int i = 1; i <= parentPartNumberTable.Count; i++)
			{
				switch (parentPartNumberTable[i].Type)
				{
					case InspectionPlanEntity.Part:
						if (partNumberTable.ContainsKey(parentPartNumberTable[i]))
						{
							_ASCIIWriter.WriteLine("K5111/" + i + " " + partNumberTable[parentPartNumberTable[i]]);
						}
						break;
					case InspectionPlanEntity.Characteristic:
						if (characteristicNumberTable.ContainsKey(parentPartNumberTable[i]))
						{
							_ASCIIWriter.WriteLine("K5112/" + i + " " + characteristicNumberTable[parentPartNumberTable[i]]);
						}
						break;
				}
			}

			// Writes one link line for each node under its parent's reference number. The parent's
			// number comes from the tables filled above.
			foreach (PathInformation parentPath in planCollection.Paths)
			{
				// Without partsWithRef, children of the root need no link. With it, only the root
				// itself is skipped.
				if (parentPath.ParentPath.IsRoot && (!partsWithRef || parentPath.IsRoot))
					continue;

				switch (parentPath.Type)
				{
					case InspectionPlanEntity.Part:
						if (partNumberTable.ContainsKey(parentPath.ParentPath))
						{
							_ASCIIWriter.WriteLine("K5101/" + parentPartReferenceTable[parentPath.ParentPath] + " " + partNumberTable[parentPath]);
						}
						break;
					case InspectionPlanEntity.Characteristic:
						// A characteristic that is itself a parent is linked by its reference
						// number (K5103). A leaf characteristic is linked by its characteristic
						// number (K5102).
						if (parentPartReferenceTable.ContainsKey(parentPath))
						{
							_ASCIIWriter.WriteLine("K5103/" + parentPartReferenceTable[parentPath.ParentPath] + " " + parentPartReferenceTable[parentPath]);
						}
						else if (characteristicNumberTable.ContainsKey(parentPath) && parentPartReferenceTable.ContainsKey(parentPath.ParentPath))
						{
							_ASCIIWriter.WriteLine("K5102/" + parentPartReferenceTable[parentPath.ParentPath] + " " + characteristicNumberTable[parentPath]);
						}
						break;
				}
			}
			_ASCIIWriter.Flush();

			return characteristicNumberTable;
		}

		/// <summary>
		/// Writes the value part. Only characteristics found in the plan by Uuid and numbered by
		/// WriteDFD are written. Others are skipped silently.
		/// </summary>
		public void WriteDFX(InspectionPlanCollection inspectionPlan, IEnumerable<DataMeasurement> measurements, Dictionary<PathInformation, string> characteristicNumberTable)
		{
			if (_ASCIIWriter == null)
			{
				throw new Exception("QdbWriter wurde geschlossen. Hinzufügen nicht möglich");
			}

			CatalogCollection catalogCollection = new CatalogCollection(_Catalogues);
			List<ushort> catalogueBasedAttributes = new List<ushort>(CatalogueBasedAttributes);

			foreach (DataMeasurement measurement in measurements)
			{
				// The same order as in WriteDFD, so values appear in the same sequence as the
				// description.
				foreach (DataCharacteristic characteristic in measurement.Characteristics.OrderBy(p => p.Path?.ToString(), StringComparer.OrdinalIgnoreCase).ThenBy(p => p.Path, _PathComparer))
				{
					var node = inspectionPlan[characteristic.Uuid];

					if (node != null && characteristicNumberTable.ContainsKey(node.Path))
					{
						string characteristicNo = characteristicNumberTable[node.Path];

						foreach (Attribute a in characteristic.Value.Attributes)
						{
							StringBuilder buffer = new StringBuilder("K");

							// Keys below 10000 are zero-padded to four digits. Larger keys are
							// written as they are, and values are formatted with the invariant
							// culture.
							if (a.Key < 10000)
							{
								buffer.Append(a.Key.ToString("D4") + "/" + characteristicNo + " " + a.Value.ToString(CultureInfo.InvariantCulture));
							}
							else
							{
								buffer.Append(a.Key + "/" + characteristicNo + " " + a.Value.ToString(CultureInfo.InvariantCulture));
							}
							_ASCIIWriter.WriteLine(buffer.ToString());
						}

						// The measurement's own attributes are repeated under each
						// characteristic's number, so every value line group carries them.
						foreach (Attribute ma in measurement.Attributes)
						{
							if (catalogueBasedAttributes.Contains(ma.Key))
							{
								_ASCIIWriter.WriteLine("K" + ma.Key.ToString("0000") + "/" + characteristicNo + " " + ma.Value);
							}
							else
							{
								var value = _Configuration.GetFormattedValue(ma.Key, ma.Value, catalogCollection);

								// The time key is replaced by the measurement time in local time
								// without milliseconds. For example, 14:05:07.250 becomes the
								// short date, then "/14:05:07".
								if (ma.Key == WellKnownKeys.Measurement.Time)
								{
									var time = measurement.TimeOrMinDate.ToLocalTime();
									var timeRoundSeconds = time.AddMilliseconds(-1 * time.TimeOfDay.Milliseconds);
									value = $"{time.Date.ToShortDateString()}/{timeRoundSeconds.TimeOfDay}";
								}
								_ASCIIWriter.WriteLine("K" + ma.Key.ToString("0000") + "/" + characteristicNo + " " + value);
							}
						}
					}
				}
			}
			_ASCIIWriter.Flush();
		}

		/// <summary>
		/// The table WriteDFD returns is the one WriteDFX uses to number values, so the description
		/// must be written before the values.
		/// </summary>
		public static void WriteDFQ(Stream stream, DfqContent content)
		{
			DfqWriter writer = new DfqWriter(stream, content.Configuration, content.Catalogs);
			var catalogueToIdTable = writer.WriteDFD(content.InspectionPlans);
			writer.WriteDFX(content.InspectionPlans, content.Measurements, catalogueToIdTable);
		}

		/// <summary>
		/// The file stream is closed when writing ends. WriteDFX has already flushed the writer by
		/// then.
		/// </summary>
		public static void WriteDFQ(string fileName, DfqContent content)
		{
			using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				WriteDFQ(fs, content);
			}
		}

		/// <summary>
		/// Closing the StreamWriter also closes the stream under it. Setting the field to null
		/// makes a later WriteDFX throw.
		/// </summary>
		public void Dispose()
		{
			_ASCIIWriter.Close();
			_ASCIIWriter = null;
		}
	}
}
