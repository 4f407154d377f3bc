using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Represents a data table of <see cref="ITooltipValue"/> instances.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Depending on the amount of rows and columns this representation may result in either a table based or a canvas oriented visualization,
	/// depending on which strategy the visualizing element uses.
	/// Developers do not have to take care for this because its up to the visualizing module to handle any case, which is usually applicable within PiWeb.
	/// </para>
	/// <para>
	/// Layout:
	/// <code>
	/// Header |         | Column Header | Column Header ..etc..
	/// Row-1  | Row 1-1 | Row 1-2       | Row 1-3
	/// Row-2  | Row 2-1 | Row 2-2       | Row 2-3
	/// ..etc..
	/// </code>
	/// See also: <see cref="TooltipTableRow.Header"/> or <see cref="TooltipTableColumn.Header"/>. Empty headers remove cells.
	/// </para>
	/// </remarks>
	public sealed class TooltipTable : ITooltipEntry
	{
		/// <summary>
		/// Constructor for <see cref="TooltipTable"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="key"/> cannot be null</exception>
		public TooltipTable(string key)
		{
			Key = key ?? throw new ArgumentNullException(nameof(key));
			IsCollapsible = true;
			// At most 12 rows are displayed by default. Rows beyond that are still stored.
			MaxDisplayRows = 12;
		}

		private readonly List<TooltipTableColumn> _Columns = new List<TooltipTableColumn>();
		private readonly List<TooltipTableRow> _Rows = new List<TooltipTableRow>();
		/// <summary>
		/// The key dictionaries exist only to reject duplicate column or row keys. The lists keep
		/// the insertion order used for display.
		/// </summary>
		private readonly Dictionary<string, TooltipTableColumn> _ColumnKeyDict = new Dictionary<string, TooltipTableColumn>();
		private readonly Dictionary<string, TooltipTableRow> _RowKeyDict = new Dictionary<string, TooltipTableRow>();

		/// <summary>
		/// Get-accessor of the <see cref="_Columns"/>.
		/// </summary>
		public IReadOnlyList<TooltipTableColumn> Columns => _Columns;

		/// <summary>
		/// Get-accessor of the <see cref="_Rows"/>.
		/// </summary>
		public IReadOnlyList<TooltipTableRow> Rows => _Rows;

		/// <summary>
		/// The maximum <see cref="Rows"/> to display.
		/// </summary>
		public int MaxDisplayRows
		{
			get;
			set;
		}

		/// <summary>
		/// Adds the specified <paramref name="column"/> instance to <see cref="Columns"/>.<br />
		/// <see cref="TooltipTableColumn.Key"/> needs to be unique.
		/// </summary>
		/// <param name="column">The <see cref="TooltipTableColumn"/> to add to <see cref="Columns"/>.</param>
		public void AddColumn(TooltipTableColumn column)
		{
			// A null column or column key throws here (NullReferenceException or
			// ArgumentNullException) before anything is added.
			if (_ColumnKeyDict.ContainsKey(column.Key))
			{
				throw new ArgumentException("A column with the same key has already been added. Key: " + column.Key);
			}

			// The list and the dictionary are updated only after the duplicate check passes, so
			// they always stay in step.
			_Columns.Add(column);
			_ColumnKeyDict.Add(column.Key, column);
		}

		/// <summary>
		/// Adds the specified <paramref name="row"/> instance to <see cref="Rows"/>.<br />
		/// <see cref="TooltipTableRow.Key"/> needs to be unique.
		/// </summary>
		/// <param name="row">The <see cref="TooltipTableRow"/> to add to <see cref="Rows"/>.</param>
		public void AddRow(TooltipTableRow row)
		{
			// Rows whose cells hold null values are rejected, even though TooltipTableRow.IsEmpty
			// itself tolerates nulls.
			if (row.ContainsValue(null))
			{
				throw new ArgumentException("The row contains invalid elements.");
			}

			if (_RowKeyDict.ContainsKey(row.Key))
			{
				throw new ArgumentException("A row with the same key has already been added. Key: " + row.Key);
			}

			_Rows.Add(row);
			_RowKeyDict.Add(row.Key, row);
		}

		/// <inheritdoc />
		public string Key { get; }

		/// <inheritdoc />
		public bool IsEmpty => !Columns.Any() || !Rows.Any() || Rows.All(r => r.IsEmpty);

		/// <inheritdoc />
		public bool IsCollapsible { get; set; }
	}
}
