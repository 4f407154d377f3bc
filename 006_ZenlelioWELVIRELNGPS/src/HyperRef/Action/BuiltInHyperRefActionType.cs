/*
 * Built-in HyperRef actions for closing, printing, saving and fullscreen; explicit values 0 to 10
 * keep each number stable.
 */
using Zenlelio.WELVIREL.PiWeb.UI;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  public enum BuiltInHyperRefActionType
  {
    CloseViewer = 0,
    PrintPage = 1,
    PrintPageAsPDF = 2,
    PrintPageAsXPS = 3,
    PrintAllPages = 4,
    PrintAllPagesAsPDF = 5,
    PrintAllPagesAsXPS = 6,
    SaveReport = 7,
    SaveReportAs = 8,
    ToggleFullscreen = 9,
    /// <summary>
    /// Provides access to GRR configuring dialog.
    /// </summary>
    ConfigureGageRandR = 10
  }
}
