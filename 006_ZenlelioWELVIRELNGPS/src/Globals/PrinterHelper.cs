/*
 * Holds printing and export helpers: a fixed A4 page size in WPF units, opening an exported file
 * with the program the shell associates with it, and turning a System.Drawing PaperSize into a
 * UnitSize. The UnitSize is in millimetres for metric paper kinds and in inches for every other
 * kind.
 */
using System;
using System.Drawing.Printing;
using System.Windows;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Process = System.Diagnostics.Process;

namespace Zenlelio.WELVIREL.NGPS.Globals;

public static class PrinterHelper
{
	private static readonly ILog Log = LogManager.GetLogger("PrinterHelper");

    /// <summary>
    /// WPF device-independent units run 96 to the inch, so an inch value times this gives layout
    /// units.
    /// </summary>
    public static readonly int Dpi = 96;
		/// <summary>
		/// A4 is 210 by 297 mm, which is 8.2677 by 11.6929 inches after dividing by 25.4, or about
		/// 793.7 by 1122.5 units at 96 per inch.
		/// </summary>
		public static readonly Size A4 = new Size(8.267716535433072 * Dpi,
			11.692913385826772 * Dpi);

    /// <summary>
    /// Opens a file with an application that is assigned to the file extension.
    /// </summary>
    /// <param name="file">The file.</param>
    public static void OpenAndDisplayExportedReport(string file)
    {
      try
      {
        // A relative name is resolved against the process's current directory, so the shell
        // receives a full path.
        if (!System.IO.Path.IsPathRooted(file))
          file = System.IO.Path.Combine(Environment.CurrentDirectory, file);

        // UseShellExecute makes the shell start the application registered for the file's
        // extension, instead of running the file itself.
        Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = file, UseShellExecute = true });
      }
      catch (Exception exception)
      {
        // Any failure to start is only logged, so the caller gets no signal that nothing opened.
        Log.Error("Error opening document:\n", exception);
      }
    }

    /// <summary>
    /// Converts PaperSize in Dots to UnitSize in mm/cm/...
    /// </summary>
    /// <param name="paperSize"></param>
    /// <returns>converted size or UnitSize.Empty if paperSize is null</returns>
    public static UnitSize PaperSize2UnitSize(PaperSize paperSize)
    {
      if (paperSize != null)
      {
        // PaperSize gives Width and Height in hundredths of an inch for every kind; the kind only
        // decides the unit of the result.
        switch (paperSize.Kind)
        {
          // metric paper sizes are converted to mm
          // the given size of the PaperSize instances are in 100th inch
          case PaperKind.A3: case PaperKind.A4: case PaperKind.A4Small: case PaperKind.A5:
          case PaperKind.B4: case PaperKind.B5: case PaperKind.Quarto: case PaperKind.DLEnvelope:
          case PaperKind.C5Envelope: case PaperKind.C3Envelope: case PaperKind.C4Envelope:
          case PaperKind.C6Envelope: case PaperKind.C65Envelope: case PaperKind.B4Envelope:
          case PaperKind.B5Envelope: case PaperKind.B6Envelope: case PaperKind.ItalyEnvelope:
          case PaperKind.IsoB4: case PaperKind.JapanesePostcard: case PaperKind.InviteEnvelope:
          case PaperKind.A4Extra: case PaperKind.A4Transverse: case PaperKind.APlus:
          case PaperKind.BPlus: case PaperKind.A4Plus: case PaperKind.A5Transverse:
          case PaperKind.B5Transverse: case PaperKind.A3Extra: case PaperKind.A5Extra:
          case PaperKind.B5Extra: case PaperKind.A2: case PaperKind.A3Transverse:
          case PaperKind.A3ExtraTransverse: case PaperKind.JapaneseDoublePostcard: case PaperKind.A6:
          case PaperKind.A3Rotated: case PaperKind.A4Rotated: case PaperKind.A5Rotated:
          case PaperKind.B4JisRotated: case PaperKind.B5JisRotated: case PaperKind.JapanesePostcardRotated:
          case PaperKind.JapaneseDoublePostcardRotated: case PaperKind.A6Rotated: case PaperKind.B6Jis:
          case PaperKind.B6JisRotated: case PaperKind.Prc16K: case PaperKind.Prc32K: case PaperKind.Prc32KBig:
          case PaperKind.PrcEnvelopeNumber1: case PaperKind.PrcEnvelopeNumber2: case PaperKind.PrcEnvelopeNumber3:
          case PaperKind.PrcEnvelopeNumber4: case PaperKind.PrcEnvelopeNumber5: case PaperKind.PrcEnvelopeNumber6:
          case PaperKind.PrcEnvelopeNumber7: case PaperKind.PrcEnvelopeNumber8: case PaperKind.PrcEnvelopeNumber9:
          case PaperKind.PrcEnvelopeNumber10: case PaperKind.Prc16KRotated: case PaperKind.Prc32KRotated:
          case PaperKind.Prc32KBigRotated: case PaperKind.PrcEnvelopeNumber1Rotated:
          case PaperKind.PrcEnvelopeNumber2Rotated: case PaperKind.PrcEnvelopeNumber3Rotated:
          case PaperKind.PrcEnvelopeNumber4Rotated: case PaperKind.PrcEnvelopeNumber5Rotated:
          case PaperKind.PrcEnvelopeNumber6Rotated: case PaperKind.PrcEnvelopeNumber7Rotated:
          case PaperKind.PrcEnvelopeNumber8Rotated: case PaperKind.PrcEnvelopeNumber9Rotated:
          case PaperKind.PrcEnvelopeNumber10Rotated:
            // Hundredths of an inch become whole millimetres. For A4, 827 × 25.4 / 100 = 210.058,
            // which rounds to 210, and 1169 gives 296.926, which rounds to 297.
            return new UnitSize(
              Math.Round(paperSize.Width * 25.4 / 100, MidpointRounding.AwayFromZero),
              Math.Round(paperSize.Height * 25.4 / 100, MidpointRounding.AwayFromZero),
              PageUnit.Mm);

          // Dividing by 100.0 keeps the fraction, so Letter's 850 by 1100 becomes 8.5 by 11
          // inches; integer division would give 8.
          default:
            // fallback for all other paper sizes
            return new UnitSize(
              paperSize.Width / 100.0,
              paperSize.Height / 100.0,
              PageUnit.Inch);
        }
      }

      // A null paper size yields UnitSize.Empty rather than an exception.
      return UnitSize.Empty;
    }

  }
