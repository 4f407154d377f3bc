namespace Zenlelio.WELVIREL.NGPS.Globals
{
	/// <summary>
	/// Describes an object coordinating the currently loaded report.
	/// </summary>
	public interface IController
	{
	  /// <summary>
		/// Returns the currently loaded report. Null, if no report is loaded yet.
		/// </summary>
		Report Report { get; }

	  /// <summary>
		/// Returns the <see cref="Page"/> object, whose content is shown to user.
		/// </summary>
		Page SelectedPage { get; }

	  /// <summary>
	  /// Returns the selection handler which handles selection of <see cref="Element"/>s inside an active report.
	  /// </summary>
	  SelectionHighlighter SelectionHighlighter { get; }

    /// <summary>
    /// Fires, if <see cref="Report"/> has changed.
    /// </summary>
    event System.EventHandler ReportChanged;
  }
}
