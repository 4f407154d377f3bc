namespace Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps.PrintOptions
{
	/// <summary>
	/// The kind of report that a print option stands for.
	/// </summary>
	public enum ReportType
	{
		/// <summary>
		/// A report file of its own, which can be shown in the file explorer.
		/// </summary>
		Landscape,

		/// <summary>
		/// A report made from a table; it has no file.
		/// </summary>
		Table
	}
}
