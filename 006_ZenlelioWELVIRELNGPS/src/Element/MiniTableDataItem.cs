namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// The content of a cell of a <see cref="MiniTableData" />: a value shown as text, its style and a tag
	/// the element can attach (e.g. for tooltips).
	/// </summary>
	public sealed class MiniTableDataItem
	{
		public MiniTableDataItem(object value, MiniTableStyle style = null, object tag = null)
		{
			Value = value;
			Style = style;
			Tag = tag;
		}

		public object Value { get; }

		public MiniTableStyle Style { get; set; }

		public object Tag { get; }

		/// <summary>
		/// The text shown in the cell.
		/// </summary>
		public string Text => Value?.ToString() ?? string.Empty;
	}
}
