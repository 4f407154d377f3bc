// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.XmlSpreadSheetHelper: reads the first worksheet of
// a workbook in the XML spreadsheet format into a table.
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class XmlSpreadSheetHelper
	{
		private static readonly XNamespace Spreadsheet = "urn:schemas-microsoft-com:office:spreadsheet";

		/// <summary>
		/// The rows of the first worksheet as a table of texts; with <paramref name="firstRowIsHeader"/> the first row
		/// names the columns.
		/// </summary>
		public static DataTable ImportXmlSpreadSheetFromFile(string path, bool firstRowIsHeader)
		{
			var worksheet = XDocument.Load(path).Root?.Element(Spreadsheet + "Worksheet")
				?? throw new FormatException($"\"{path}\" holds no worksheet.");

			var rows = worksheet.Element(Spreadsheet + "Table")?.Elements(Spreadsheet + "Row").Select(ReadRow).ToList()
				?? new System.Collections.Generic.List<string[]>();

			var table = new DataTable(worksheet.Attribute(Spreadsheet + "Name")?.Value ?? string.Empty);
			var columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
			for (var i = 0; i < columnCount; i++)
			{
				var name = firstRowIsHeader && rows.Count > 0 && i < rows[0].Length && !string.IsNullOrEmpty(rows[0][i]) && !table.Columns.Contains(rows[0][i]) ? rows[0][i] : "Column" + (i + 1);
				table.Columns.Add(name, typeof(string));
			}

			foreach (var row in rows.Skip(firstRowIsHeader ? 1 : 0))
			{
				var values = new object[columnCount];
				for (var i = 0; i < columnCount; i++)
					values[i] = i < row.Length ? (object)row[i] : DBNull.Value;
				table.Rows.Add(values);
			}

			return table;
		}

		/// <summary>The texts of the cells of a row; a cell with an index attribute skips the columns before it.</summary>
		private static string[] ReadRow(XElement row)
		{
			var cells = new System.Collections.Generic.List<string>();
			foreach (var cell in row.Elements(Spreadsheet + "Cell"))
			{
				var index = (int?)cell.Attribute(Spreadsheet + "Index");
				while (index.HasValue && cells.Count < index.Value - 1)
					cells.Add(null);

				cells.Add(cell.Element(Spreadsheet + "Data")?.Value);
			}

			return cells.ToArray();
		}
	}
}
