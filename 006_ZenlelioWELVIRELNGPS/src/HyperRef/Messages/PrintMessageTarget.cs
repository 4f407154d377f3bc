using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	/// <summary>
	/// Available targets for print message types.
	/// </summary>
	public enum PrintMessageTarget
	{
		/// <summary>
		/// Sends the report through <see cref="System.Drawing.Printing"/> to a printer device. The printer is determined by
		/// <see cref="Zenlelio.WELVIREL.PiWeb.UI.Options.ForPrinting.DefaultPrinterName"/>.
		/// </summary>
		Printer,

		/// <summary>
		/// Sends the report into an Adobe PDF file, which can be printed later.
		/// </summary>
		Pdf,
		
		/// <summary>
		/// Sends the report into an Microsoft XPS file, which can be printed later.
		/// </summary>
		Xps
	}
}
