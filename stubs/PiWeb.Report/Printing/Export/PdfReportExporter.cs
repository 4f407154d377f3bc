// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Report.Printing.Export.PdfReportExporter, which renders a
// report (or an area of its pages) into a PDF file. No PDF renderer is part of this repository: ExportReport writes
// nothing and throws, so callers show their export error.
using System;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.Report.Printing.Export
{
	public class PdfReportExporter
	{
		public PdfReportExporter(string fileName, bool compressImages, Rect area)
		{
			FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
			CompressImages = compressImages;
			Area = area;
		}

		public string FileName { get; }

		public bool CompressImages { get; }

		/// <summary>The area of the pages to export.</summary>
		public Rect Area { get; }

		public void ExportReport(NGPS.Report report)
		{
			if (report == null)
				throw new ArgumentNullException(nameof(report));
			throw new NotSupportedException("PDF export is not available.");
		}
	}
}
