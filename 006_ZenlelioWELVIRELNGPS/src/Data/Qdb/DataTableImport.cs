/*
 * Turns the rows of a data reader into measurements and builds an inspection plan that matches
 * them. A single pass over the schema sorts each column into a measurement attribute (K plus
 * digits), the part path column ($Part) or a characteristic. Each row then becomes one measurement
 * under a part. Its cells are converted to strings by their configured attribute type. Parts and
 * characteristics are created the first time their path appears and are shared across rows through
 * a path dictionary.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class DataTableImport
	{
		public static void ImportMeasurements( IDataReader reader, Configuration configuration, out List<InspectionPlanBase> inpectionPlan, List<DataMeasurement> measurements )
		{
			var rootPart = new InspectionPlanPart { Uuid = System.Guid.NewGuid() };

			// Keyed by path, so a part or characteristic that appears in many rows keeps one UUID.
			// The root part's path is prefixed to every other path.
			Dictionary<PathInformation, InspectionPlanBase> inspectionPlan = new Dictionary<PathInformation, InspectionPlanBase>();
			inspectionPlan.Add( rootPart.Path, rootPart );

			List<DataMeasurement> newMeasurements = new List<DataMeasurement>();

			DataTable schemaTable = reader.GetSchemaTable();

			// All three maps are keyed by column index: the type used for conversion, the
			// characteristic path relative to the part, and the K number.
			var typeMap = new Dictionary<int, AttributeType>();
			var characteristicMap = new Dictionary<int, PathInformation>();
			var attributeIdMap = new Dictionary<int, ushort>();

			int partPathIndex = -1;
			for (int column = 0; column < schemaTable.Rows.Count; column++)
			{
				var columnName = schemaTable.Rows[column]["ColumnName"].ToString();

				var match = new Regex( @"K[0-9]{0,5}" ).Match( columnName );
				// Only a match covering the whole name counts. "K4" gives attribute 4, while "XK4"
				// or "K4a" fall through to the characteristic branch.
				if (match.Success && match.Index == 0 && match.Length == columnName.Length)
				{
					var attributeId = ushort.Parse( columnName.Substring( 1 ), NumberStyles.Integer, CultureInfo.InvariantCulture );

					var attributeDefinition = configuration.GetDefinition( Entity.Measurement, attributeId ) as AttributeDefinition;
					var catalogAttributeDefinition = configuration.GetDefinition( Entity.Measurement, attributeId ) as CatalogAttributeDefinition;

					// A catalog attribute is imported as plain text. A K number with no definition
					// gets no typeMap entry.
					if (attributeDefinition != null)
					{
						typeMap[column] = attributeDefinition.Type;
					}
					else if (catalogAttributeDefinition != null)
					{
						typeMap[column] = AttributeType.AlphaNumeric;
					}

					attributeIdMap[column] = attributeId;
				}
				else if (string.Equals( columnName, "$Part", System.StringComparison.OrdinalIgnoreCase ))
				{
					partPathIndex = column;
				}
				else
				{
					characteristicMap[column] = PathHelper.String2CharPathInformation( columnName.StripControlCharacters() );

					// Every characteristic column takes the type of value attribute key 1, the
					// same key its value is stored under below.
					var definition = configuration.GetDefinition( Entity.Value, 1 ) as AttributeDefinition;
					if (definition != null)
					{
						typeMap[column] = definition.Type;
					}
				}
			}

			while (reader.Read())
			{
				var values = new object[reader.FieldCount];
				reader.GetValues( values );

				var measurement = new DataMeasurement();
				var attributes = new List<Attribute>();
				var characteristics = new List<DataCharacteristic>();

				PathInformation partPath = rootPart.Path;

				if (partPathIndex >= 0)
				{
					// A part cell that is not a string leaves the row under the root part.
					if (values[partPathIndex] is string partPathString)
					{
						partPath = rootPart.Path + PathHelper.String2PartPathInformation( partPathString );
					}
				}

				// A part is created the first time its path appears, or it replaces a
				// characteristic stored at the same path. Two rows naming part "A" share one part
				// and its UUID.
				if (!inspectionPlan.TryGetValue( partPath, out var path ) || path is InspectionPlanCharacteristic)
				{
					path = new InspectionPlanPart { Path = partPath, Uuid = System.Guid.NewGuid() };
					inspectionPlan[partPath] = path;
				}

				measurement.PartUuid = path.Uuid;

				for (int column = 0; column < values.Length; column++)
				{
					// Null, DBNull and whitespace cells add nothing, and the part column is
					// skipped because it was read above.
					if (column != partPathIndex && values[column] != null && values[column] != System.DBNull.Value && !string.IsNullOrWhiteSpace( (string)values[column] ))
					{
						if (characteristicMap.TryGetValue( column, out var characteristicPath ))
						{
							var fullCharacteristicPath = partPath + characteristicPath;

							if (!inspectionPlan.TryGetValue( fullCharacteristicPath, out var newPath ) || newPath is InspectionPlanPart)
							{
								newPath = new InspectionPlanCharacteristic { Path = fullCharacteristicPath, Uuid = System.Guid.NewGuid() };
								inspectionPlan[fullCharacteristicPath] = newPath;
							}

							var dataCharacteristic = new DataCharacteristic
							{
								Uuid = newPath.Uuid,
								Path = fullCharacteristicPath,
								Value = new DataValue()
							};

							try
							{
								dataCharacteristic.Value.SetAttribute( new Attribute( 1, ConvertAttributeValue( values[column], typeMap[column] ) ) );
							}
							catch (System.FormatException ex)
							{
								throw new System.FormatException( string.Format( "Cannot convert \"{0}\" to {1} (measurement value of characteristic {2})", values[column], typeMap[column], fullCharacteristicPath ), ex );
							}

							characteristics.Add( dataCharacteristic );
						}
						else if (attributeIdMap.ContainsKey( column ))
						{
							try
							{
								attributes.Add( new Attribute( attributeIdMap[column], ConvertAttributeValue( values[column], typeMap[column] ) ) );
							}
							catch (System.FormatException ex)
							{
								throw new System.FormatException( string.Format( "Cannot convert \"{2}\" [csv column {3}] to {0} (measurement attribute K{1})", typeMap[column], attributeIdMap[column], values[column], column ), ex );
							}
							catch (System.Collections.Generic.KeyNotFoundException ex)
							{
								throw new System.FormatException( string.Format( "Cannot import \"{2}\" [csv column {0}] since no measurement attribute field K{1} exists in the database.", column, attributeIdMap[column], values[column] ), ex );
							}
						}
					}
				}

				measurement.Uuid = System.Guid.NewGuid();
				
				measurement.Attributes = attributes.ToArray();
				measurement.Characteristics = characteristics.ToArray();

				newMeasurements.Add( measurement );
			}

			// The plan list includes the root part.
			inpectionPlan = new List<InspectionPlanBase>( inspectionPlan.Values );

			// Rows are appended only after all of them convert, so a FormatException leaves the
			// caller's list unchanged.
			measurements.AddRange( newMeasurements );
		}

		/// <summary>
		/// Tries the current culture first and falls back to the invariant culture if that throws.
		/// For Float, "1,5" in a comma-decimal culture becomes 1.5 and is written as "1.5".
		/// </summary>
		private static string ConvertAttributeValue( object value, AttributeType type )
		{
			if (value == null || value == System.DBNull.Value)
			{
				return null;
			}

			switch (type)
			{
				case AttributeType.AlphaNumeric:
					try
					{
						return System.Convert.ToString( value, CultureInfo.CurrentCulture );
					}
					catch
					{
						return System.Convert.ToString( value, CultureInfo.InvariantCulture );
					}

				case AttributeType.DateTime:
					System.DateTime dateTime;
					try
					{
						dateTime = System.Convert.ToDateTime( value, CultureInfo.CurrentCulture );
					}
					catch
					{
						dateTime = System.Convert.ToDateTime( value, CultureInfo.InvariantCulture );
					}

					// A time with no kind is taken as local, so the roundtrip string carries a
					// local offset.
					if (dateTime.Kind == System.DateTimeKind.Unspecified)
					{
						dateTime = new System.DateTime( dateTime.Ticks, System.DateTimeKind.Local );
					}
					return System.Xml.XmlConvert.ToString( dateTime, System.Xml.XmlDateTimeSerializationMode.RoundtripKind );

				case AttributeType.Float:
					try
					{
						return System.Xml.XmlConvert.ToString( System.Convert.ToDouble( value, CultureInfo.CurrentCulture ) );
					}
					catch
					{
						return System.Xml.XmlConvert.ToString( System.Convert.ToDouble( value, CultureInfo.InvariantCulture ) );
					}

				case AttributeType.Integer:
					try
					{
						return System.Xml.XmlConvert.ToString( System.Convert.ToInt32( value, CultureInfo.CurrentCulture ) );
					}
					catch
					{
						return System.Xml.XmlConvert.ToString( System.Convert.ToInt32( value, CultureInfo.InvariantCulture ) );
					}

				default:
					// The InvalidOperationException is not caught by the FormatException handlers
					// in ImportMeasurements.
					throw new System.InvalidOperationException( string.Format( "cannot convert {0} to {1}", value, type ) );
			}
		}
	}
}
