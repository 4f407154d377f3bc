namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// The kind of a table row. Header, Group and DataRow rows are the templates the user designs;
	/// a DataRow template yields one DataEntry row per data entry.
	/// </summary>
	public enum TableItemType
	{
		Header,
		Group,
		DataRow,
		DataEntry,
	}
}
