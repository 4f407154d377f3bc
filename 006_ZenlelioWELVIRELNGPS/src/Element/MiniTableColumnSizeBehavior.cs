namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// How the width of a <see cref="MiniTableColumn" /> is found.
	/// </summary>
	public enum MiniTableColumnSizeBehavior
	{
		/// <summary>
		/// As wide as the widest cell.
		/// </summary>
		Default,

		/// <summary>
		/// As wide as the width given for the column, or as the widest cell without one.
		/// </summary>
		Fixed,

		/// <summary>
		/// As wide as the widest cell, but at least the width given for the column.
		/// </summary>
		Min,

		/// <summary>
		/// All columns of this behaviour are as wide as the widest cell among them.
		/// </summary>
		CommonSize,

		/// <summary>
		/// The columns of this behaviour share the width the other columns leave of the maximum table
		/// width equally; never narrower than their widest cell.
		/// </summary>
		Fill,

		/// <summary>
		/// The columns of this behaviour share the width the other columns leave of the maximum table
		/// width in proportion to their widest cells.
		/// </summary>
		Percent,

		Fit = Default,
		Auto = Default,
		AutoSize = Default,
		Fix = Fixed,
		FillWidth = Fill,
		Star = Fill
	}
}
