using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// A column of a <see cref="MiniTableData" />.
	/// </summary>
	public sealed class MiniTableColumn
	{
		internal MiniTableColumn(int index, MiniTableColumnSizeBehavior sizeBehavior, string columnProxy, string key, bool visible,
			MiniTableDivider beforeDivider, MiniTableDivider afterDivider, bool keepAsStaticColumnWhenZeroWidth, UnitValue? width)
		{
			Index = index;
			SizeBehavior = sizeBehavior;
			ColumnProxy = columnProxy;
			Key = key;
			Visible = visible;
			BeforeDivider = beforeDivider;
			AfterDivider = afterDivider;
			KeepAsStaticColumnWhenZeroWidth = keepAsStaticColumnWhenZeroWidth;
			Width = width;
		}

		/// <summary>
		/// The position of the column in the table.
		/// </summary>
		public int Index { get; }

		public MiniTableColumnSizeBehavior SizeBehavior { get; }

		/// <summary>
		/// The name the column stands for, e.g. the property or the bundle it shows.
		/// </summary>
		public string ColumnProxy { get; }

		public string Key { get; }

		/// <summary>
		/// Whether the column is drawn; a hidden column keeps its index and its cells.
		/// </summary>
		public bool Visible { get; }

		/// <summary>
		/// The line left of the column.
		/// </summary>
		public MiniTableDivider BeforeDivider { get; set; }

		/// <summary>
		/// The line right of the column.
		/// </summary>
		public MiniTableDivider AfterDivider { get; set; }

		/// <summary>
		/// Whether the column and its dividers stay when it comes out 0 wide; otherwise such a column is left out.
		/// </summary>
		public bool KeepAsStaticColumnWhenZeroWidth { get; }

		/// <summary>
		/// The width for <see cref="MiniTableColumnSizeBehavior.Fixed" /> and the least width for
		/// <see cref="MiniTableColumnSizeBehavior.Min" />.
		/// </summary>
		public UnitValue? Width { get; }

		/// <summary>
		/// The left of the column in the table, in mm, as laid out last.
		/// </summary>
		internal double Offset { get; set; }

		/// <summary>
		/// The width of the column in mm, as laid out last; 0 for a column that is left out.
		/// </summary>
		internal double ActualWidth { get; set; }
	}
}
