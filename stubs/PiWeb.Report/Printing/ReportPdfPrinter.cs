// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Report.Printing.ReportPdfPrinter, the printer that writes
// reports to PDF files. The callers only name it for its texts (ResourceHelper lookups), so it is left plain.
namespace Zenlelio.WELVIREL.PiWeb.Report.Printing
{
	public class ReportPdfPrinter
	{
	}
}
