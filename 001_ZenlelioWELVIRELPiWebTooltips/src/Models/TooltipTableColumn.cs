namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Represents a column in a <see cref="TooltipTable"/> instance.
	/// </summary>
	public sealed class TooltipTableColumn
	{
		/// <summary>
		/// Constructor for <see cref="TooltipTableColumn"/>.
		/// </summary>
		/// <param name="key">Key of the <see cref="TooltipTableColumn"/> combining it with the equivalent <see cref="TooltipTableRow"/> key that contains a <see cref="ITooltipValue"/> for this cell.</param>
		/// <param name="header">Determines the <see cref="Header"/> of the column. Empty values removes table cells.</param>
		public TooltipTableColumn(string key, string header = "")
		{
			// The key is not validated. A null key only fails later, when the column is added to a
			// table.
			Key = key;
			// A null header becomes an empty string, which the docs say removes the header cell.
			Header = header ?? "";
		}

		/// <summary>
		/// Key of the <see cref="TooltipTableColumn"/> combining it with the equivalent <see cref="TooltipTableRow"/> key that contains a <see cref="ITooltipValue"/> for this cell.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Determines the <see cref="Header"/> of the column. Empty values removes table cells.
		/// </summary>
		public string Header { get; }

		/// <inheritdoc />
		public override string ToString()
		{
			return "Column: " + Header + " [" + Key + "]";
		}
	}
}
