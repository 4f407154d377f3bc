namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// A row of a <see cref="MiniTableData" />.
	/// </summary>
	public sealed class MiniTableRow
	{
		internal MiniTableRow(int index, MiniTableDivider beforeDivider, MiniTableDivider afterDivider, bool visible, string key)
		{
			Index = index;
			BeforeDivider = beforeDivider;
			AfterDivider = afterDivider;
			Visible = visible;
			Key = key;
		}

		/// <summary>
		/// The position of the row in the table.
		/// </summary>
		public int Index { get; }

		public string Key { get; }

		/// <summary>
		/// Whether the row is drawn; a hidden row keeps its index and its cells.
		/// </summary>
		public bool Visible { get; }

		/// <summary>
		/// The line above the row.
		/// </summary>
		public MiniTableDivider BeforeDivider { get; set; }

		/// <summary>
		/// The line below the row.
		/// </summary>
		public MiniTableDivider AfterDivider { get; set; }

		/// <summary>
		/// The top of the row in the table, in mm, as laid out last.
		/// </summary>
		internal double Offset { get; set; }

		/// <summary>
		/// The height of the row in mm, as laid out last; 0 for a hidden row.
		/// </summary>
		internal double Height { get; set; }
	}
}
