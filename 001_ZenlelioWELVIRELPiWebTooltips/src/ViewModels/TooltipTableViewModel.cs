using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="TooltipTable"/>: the column headers and, for each displayed row, a value view model per column.
	/// </summary>
	public class TooltipTableViewModel : TooltipEntryViewModel
	{
		public TooltipTableViewModel(TooltipTable table, ITooltipValueFactory valueFactory, IMessenger messenger = null) : base(table)
		{
			Columns = table.Columns.Select(column => column.Header).ToList();
			Rows = table.Rows.Take(table.MaxDisplayRows).Select(row => new Row(row.Header,
				table.Columns.Select(column => row[column.Key] is ITooltipValue value ? valueFactory.CreateViewModel(value, messenger) : null).ToList())).ToList();
		}

		public IReadOnlyList<string> Columns { get; }

		public IReadOnlyList<Row> Rows { get; }

		public override bool NeedsSpacing => true;

		/// <summary>A displayed row: its header and one cell per column, null where the row has no value.</summary>
		public sealed class Row
		{
			public Row(string header, IReadOnlyList<ITooltipValueViewModel> cells)
			{
				Header = header;
				Cells = cells;
			}

			public string Header { get; }

			public IReadOnlyList<ITooltipValueViewModel> Cells { get; }
		}
	}
}
