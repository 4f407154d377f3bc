/*
 * Builds DataTable columns for attribute definitions and converts stored attribute values into the
 * .NET type of those columns. CreateDataColumns picks a column type per definition and records
 * each column together with its definition in an AttributeGridHelperTable; ConvertValue later
 * takes such a column type and turns an attribute's raw or text value into it, resolving catalog
 * references and shifting date-times to local time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class GridExHelper
	{
		public static void CreateDataColumns( IEnumerable<AbstractAttributeDefinition>? atts, AttributeGridHelperTable attributeTable, DataTable table, bool includeHiddenColumns = false )
		{
			if (atts == null) return;

			// Hidden attributes are skipped unless includeHiddenColumns is set; a null sequence
			// adds no columns.
			foreach (var att in includeHiddenColumns ? atts : atts.Where( a => Common.VerifyConfiguration.IsVisible( a ) ))
			{
				DataColumn column;
				// Catalog attribute definitions fall to the else branch and get CatalogEntry
				// columns; plain ones map DateTime, Float and Integer to DateTime, double and int,
				// and everything else to string.
				if (att is AttributeDefinition definition)
				{
					Type type;
					switch (definition.Type)
					{
						case AttributeType.DateTime:
							type = typeof(DateTime);
							break;
						case AttributeType.Float:
							type = typeof(double);
							break;
						case AttributeType.Integer:
							type = typeof(int);
							break;
						default:
							type = typeof(string);
							break;
					}

					// The column name is the attribute key as text, so a key that appears twice
					// makes Columns.Add throw DuplicateNameException.
					column = table.Columns.Add( definition.Key.ToString(), type );
					// Only alphanumeric columns with a specified length get a MaxLength; a length
					// of 40 limits the string column to 40 characters.
					if ((definition.Type == AttributeType.AlphaNumeric) && definition.LengthSpecified) column.MaxLength = (int) definition.Length;
				}
				else
					column = table.Columns.Add( att.Key.ToString(), typeof(CatalogEntry) );

				column.Caption = att.Description;

				attributeTable.Add( column, att );
			}
		}

		/// <summary>
		/// Returns null when the attribute is null or has neither a raw value nor a non-empty text
		/// value.
		/// </summary>
		public static object? ConvertValue( Attribute? att, Type type, ushort key, Configuration configuration, CatalogCollection catalogs )
		{
			object? val = null;
			if (att != null)
			{
				if (att.RawValue != null)
				{
					// A raw value already of the column type is used unchanged; for a catalog
					// column the raw value is converted to short and the catalog entry for that
					// value is looked up under the attribute key.
					if (att.RawValue.GetType() == type)
					{
						val = att.RawValue;
					}
					else if (type == typeof(CatalogEntry))
					{
						val = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry( catalogs, key, configuration, Convert.ToInt16( att.RawValue ) );
					}
					else
					{
						val = Convert.ChangeType( att.RawValue, type, CultureInfo.InvariantCulture );
					}
				}
				else if (!string.IsNullOrEmpty( att.Value ))
				{
					// Text values are parsed with the invariant culture, so "3.5" becomes 3.5
					// regardless of the user's locale, and date-times are read as XML round-trip
					// strings that keep their kind.
					if (type == typeof(CatalogEntry))
					{
						val = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry( catalogs, key, configuration, short.Parse( att.Value, CultureInfo.InvariantCulture ) );
					}
					else if (type == typeof(double))
					{
						val = double.Parse( att.Value, CultureInfo.InvariantCulture );
					}
					else if (type == typeof(int))
					{
						val = int.Parse( att.Value, CultureInfo.InvariantCulture );
					}
					else if (type == typeof(DateTime))
					{
						val = XmlConvert.ToDateTime( att.Value, XmlDateTimeSerializationMode.RoundtripKind );
					}
					else
					{
						val = Convert.ChangeType( att.Value, type, CultureInfo.InvariantCulture );
					}
				}

				// Applies to date-times from either branch; ToLocalTime leaves values of kind
				// Local unchanged and treats Unspecified ones as UTC.
				if (type == typeof(DateTime) && val != null)
				{
					val = ((DateTime) val).ToLocalTime();
				}
			}

			return val;
		}
	}
}
