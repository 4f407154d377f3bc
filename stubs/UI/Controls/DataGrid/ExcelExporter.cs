// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.ExcelExporter: writes a table as an
// Excel workbook in the XML spreadsheet format; Export first lets the user pick the file.
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public static class ExcelExporter
	{
		private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

		/// <summary>Asks for a file through the messenger and writes the table to it.</summary>
		public static void Export(IMessenger messenger, DataTable table, string name = null)
		{
			if (messenger == null)
				throw new ArgumentNullException(nameof(messenger));
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			messenger.Send(new SaveFileDialogMessage((result, file) =>
			{
				if (result == true && !string.IsNullOrEmpty(file))
					ExportXML(table.DefaultView, file);
			})
			{
				FileName = string.IsNullOrEmpty(name) ? table.TableName : name,
				Filters = new[] { new FileExtensionFilter("Excel", "*.xls", true) }
			});
		}

		/// <summary>Writes the rows of the view, headed by the column names, as one worksheet to the file.</summary>
		public static void ExportXML(DataView view, string path)
		{
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
			using (var writer = XmlWriter.Create(path, settings))
			{
				writer.WriteStartDocument();
				writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
				writer.WriteStartElement("Workbook", SpreadsheetNamespace);
				writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);
				writer.WriteStartElement("Worksheet", SpreadsheetNamespace);
				writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, SheetName(view.Table?.TableName));
				writer.WriteStartElement("Table", SpreadsheetNamespace);

				var columns = view.Table?.Columns;
				if (columns != null)
				{
					writer.WriteStartElement("Row", SpreadsheetNamespace);
					foreach (DataColumn column in columns)
						WriteCell(writer, column.Caption);
					writer.WriteEndElement();

					foreach (DataRowView row in view)
					{
						writer.WriteStartElement("Row", SpreadsheetNamespace);
						for (var i = 0; i < columns.Count; i++)
							WriteCell(writer, row[i]);
						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		private static void WriteCell(XmlWriter writer, object value)
		{
			writer.WriteStartElement("Cell", SpreadsheetNamespace);
			writer.WriteStartElement("Data", SpreadsheetNamespace);

			switch (value)
			{
				case null:
				case DBNull _:
					writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, "String");
					break;
				case DateTime time:
					writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, "String");
					writer.WriteString(time.ToString(CultureInfo.CurrentCulture));
					break;
				case IConvertible number when IsNumber(number):
					writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, "Number");
					writer.WriteString(number.ToString(CultureInfo.InvariantCulture));
					break;
				default:
					writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, "String");
					writer.WriteString(value.ToString());
					break;
			}

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		private static bool IsNumber(IConvertible value)
		{
			switch (value.GetTypeCode())
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return !(value is double d && (double.IsNaN(d) || double.IsInfinity(d)));
				default:
					return false;
			}
		}

		/// <summary>Worksheet names are at most 31 characters long and must not hold some characters.</summary>
		private static string SheetName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				name = "Sheet1";

			foreach (var c in new[] { ':', '\\', '/', '?', '*', '[', ']' })
				name = name.Replace(c, '_');

			return name.Length > 31 ? name.Substring(0, 31) : name;
		}
	}
}
