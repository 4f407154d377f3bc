/*
 * Carries a request to print or export the report: which page, whether all pages are included, the
 * target, the scaling, and whether a print dialog is shown. For exports it can also carry a file
 * name, whether to open the file afterwards and whether to compress images. Every value is fixed
 * at construction except OpenFileAfterExport, which can still be set afterwards.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	using Zenlelio.WELVIREL.NGPS.Globals;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	/// <summary>
    /// Message to print or export the report.
    /// </summary>
    public class PrintReportMessage : IMessage
	{
		#region Constructors
		/// <summary>
        /// Initializes a new instance of the <see cref="PrintReportMessage"/> class.
        /// </summary>
        public PrintReportMessage(Page page, PrintMessageTarget printTarget, PrintScaleOptions scaling, bool showPrintDialog, bool printAllPages = false, string fileName = null, bool? openFileAfterExport = null, bool compressImages = false)
		{
			this.Scaling = scaling;
			this.ShowPrintDialog = showPrintDialog;
			this.PrintAllPages = printAllPages;
			this.PrintTarget = printTarget;
			this.Page = page;
			this.FileName = fileName;
			this.OpenFileAfterExport = openFileAfterExport;
			this.CompressImages = compressImages;
		}
		#endregion

		#region Public Properties
		public Page Page { get; }


		public bool PrintAllPages { get; }

		public PrintMessageTarget PrintTarget { get; }

		public PrintScaleOptions Scaling { get; }

		public bool ShowPrintDialog { get; }
		public string FileName { get; }
		/// <summary>
		/// Null leaves the choice unset; this is the only property with a setter.
		/// </summary>
		public bool? OpenFileAfterExport { get; set; }
		public bool CompressImages { get; }
		#endregion
	}
}
