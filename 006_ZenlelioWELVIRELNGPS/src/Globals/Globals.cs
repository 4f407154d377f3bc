using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Globals;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using log4net;
using Color = System.Windows.Media.Color;

/// <summary>
/// Global constants.
/// </summary>
public static class Globals
{
    #region Public Fields / Properties

    /// <summary>
    /// The system dpi in x.
    /// </summary>
    public static readonly float DpiX;

    /// <summary>
    /// The system dpi in y.
    /// </summary>
    public static readonly float DpiY;

    /// <summary>
    /// The pixel to device <see cref = "Point" /> factor in x.
    /// </summary>
    public static readonly double PixelToDipX;

    /// <summary>
    /// The pixel to device <see cref = "Point"/> factor in y.
    /// </summary>
    public static readonly double PixelToDipY;

    /// <summary>
    /// The device <see cref = "Point" /> to pixel factor in x.
    /// </summary>
    public static readonly double DipXToPixel;

    /// <summary>
    /// The device <see cref = "Point" /> to pixel factor in y.
    /// </summary>
    public static readonly double DipYToPixel;

    /// <summary>
    /// Gets the PiWeb highlight color to highlight elements in 3D point clouds or model view'.
    /// </summary>
    public static System.Drawing.Color PiWebHighlightColor => System.Drawing.Color.FromArgb(242, 217, 117);

    /// <summary>
    /// Global logger instance.
    /// </summary>
    private static readonly ILog Log;
    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes the <see cref="Globals"/> class.
    /// </summary>
    static Globals()
    {
        // The logger is created first because the catch blocks below write to it.
        Log = LogManager.GetLogger(nameof(Globals));

        // Physical screen pixels divided by WPF logical units, times 96, gives the effective DPI.
        // Example: a 3840 pixel virtual screen reported as 1920 units gives 192 DPI.
        DpiX = (float)(SystemInformation.VirtualScreen.Width * 96 / SystemParameters.VirtualScreenWidth);
        DpiY = (float)(SystemInformation.VirtualScreen.Height * 96 / SystemParameters.VirtualScreenHeight);
        // At 192 DPI this gives 0.5 units per pixel, and the inverse factor below gives 2 pixels
        // per unit.
        PixelToDipX = 96d / DpiX;
        PixelToDipY = 96d / DpiY;
        DipXToPixel = 1d / PixelToDipX;
        DipYToPixel = 1d / PixelToDipY;
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Converts a pixel to device <see cref = "Point" />.
    /// </summary>
    /// <param name="pt">The pixel.</param>
    /// <returns>The device <see cref = "Point" /></returns>
    public static Point PixelToDip(this Point pt)
    {
        // Each axis is scaled with its own factor, so non-square DPI is handled.
        return new Point(pt.X * PixelToDipX, pt.Y * PixelToDipY);
    }

    /// <summary>
    /// Applies the common font for the user interface.
    /// </summary>
    /// <param name="form">The form.</param>
    public static void ApplyDefaultControlFont(this Form form)
    {
        // The design baseline is 96 DPI, so with Dpi scaling a form is scaled by the ratio of the
        // real DPI to 96.
        form.AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
        form.AutoScaleMode = AutoScaleMode.Dpi;
        form.Font = System.Drawing.SystemFonts.MenuFont;
    }

    /// <summary>
    /// Lists all available icon file paths.
    /// </summary>
    /// <param name="small">Specify if the 16px or 48px icon folder displayed.</param>
    /// <returns>All file paths.</returns>
    public static HashSet<string> GetIconFilePaths(bool small = true)
    {
        var iconFilePaths = new HashSet<string>();
        try
        {
            // If the size folder is missing, the method returns an empty set and throws nothing.
            if (Directory.Exists(Path.Combine(Directories.PiWebGlobalSettingsIconsDir, small ? "16px" : "48px")))
            {
                // The set removes duplicate paths. Any IO error is logged, and whatever was
                // gathered before the error is still returned.
                iconFilePaths
                    .UnionWith(Directory.GetFiles(Path.Combine(Directories.PiWebGlobalSettingsIconsDir, (small ? "16px" : "48px")), "*.png"));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Determine icon file paths failed!", ex);
        }

        return iconFilePaths;
    }

    /// <summary>
    /// List all available generic reports.
    /// </summary>
    /// <returns>All paths to generic reports.</returns>
    public static HashSet<string> GetGenericReportPaths()
    {
        var reports = new HashSet<string>();
        try
        {
            // User-configured templates are read first and then the global settings folder. The
            // HashSet merges paths that appear in both.
            if (Directory.Exists(GlobalSettings.Settings.GenericReportsDirectory))
            {
                reports.UnionWith(Directory.GetFiles(GlobalSettings.Settings.GenericReportsDirectory, "*.ptx"));
            }
            // The path is joined by plain concatenation, so PiWebGlobalSettingsDir must end with a
            // separator.
            if (Directory.Exists(Directories.PiWebGlobalSettingsDir + "GenericReports"))
            {
                reports.UnionWith(Directory.GetFiles(Directories.PiWebGlobalSettingsDir + "GenericReports", "*.ptx"));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Determine generic reports paths failed!", ex);
        }
        return reports;
    }

    /// <summary>
    /// List all available detail reports.
    /// </summary>
    /// <returns>All paths to detail reports.</returns>
    public static HashSet<string> GetDetailReportPaths()
    {
        var reports = new HashSet<string>();
        try
        {
            if (Directory.Exists(GlobalSettings.Settings.DetailPagesDirectory))
            {
                reports.UnionWith(Directory.GetFiles(GlobalSettings.Settings.DetailPagesDirectory, "*.ptx"));
            }
            // The same rule applies here: the global settings path must end with a separator.
            if (Directory.Exists(Directories.PiWebGlobalSettingsDir + "DetailPages"))
            {
                reports.UnionWith(Directory.GetFiles(Directories.PiWebGlobalSettingsDir + "DetailPages", "*.ptx"));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Determine detail reports paths failed!", ex);
        }
        return reports;
    }

    /// <summary>
    /// List all available sample reports.
    /// </summary>
    /// <returns>All paths to sample reports.</returns>
    public static HashSet<string> GetSampleReportPaths()
    {
        var directoryPath = Zenlelio.WELVIREL.Globals.OnlineHelp.GetDirectoryPathByCulture(System.Globalization.CultureInfo.CurrentUICulture, Path.Combine(Directories.PiWebBaseDirectory, "examples"));

        // No exceptions are caught here, unlike the other lookups, so IO errors reach the caller.
        if (!Directory.Exists(directoryPath))
        {
            return new HashSet<string>();
        }

        return new HashSet<string>(Directory.GetFiles(directoryPath, "*.ptx"));
    }

    /// <summary>
    /// Gets a <see cref="Color"/> which is slightly lighter than <see cref="SystemColors.ControlColor"/>.
    /// </summary>
    /// <returns>The <see cref="Color"/> which is slightly lighter than <see cref="SystemColors.ControlColor"/>.</returns>
    public static Color GetControlBackgroundColorToMakeKevinHappy()
    {
        var hsl = AdobeColors.HSL.FromRGB(SystemColors.ControlColor);
        // Lightness is raised by 3.5 %. For example, L = 0.80 becomes 0.828.
        hsl.L *= 1.035d;
        return hsl.ToRGB();
    }

    /// <summary>
    /// Create directory for settings.
    /// </summary>
    public static void CreateSettingsDirectory()
    {
        // create the install parent directory if it does not exist
        if (!System.IO.Directory.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlelio" + Path.DirectorySeparatorChar)))
        {
            // The parent folder under AppData is created before the user settings folder.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlelio" + Path.DirectorySeparatorChar));
        }

        // create the install directory if it does not exist
        if (!System.IO.Directory.Exists(Directories.PiWebUserSettingsDir))
        {
            System.IO.Directory.CreateDirectory(Directories.PiWebUserSettingsDir);
        }
    }

    /// <summary>
    /// Writes a semicolon-separated table with one row per page and data binding name. Page numbers
    /// start at 1.
    /// </summary>
    public static void ExportDataBindings(TextWriter writer, Report report)
    {
        writer.WriteLine("Seite;Datenbindung");

        var pageNumber = 1;
        foreach (var page in report.Pages)
        {
            // Distinct is applied because the recursive search may return the same element more
            // than once.
            var elements = page.FindAll<Element.Element>(true).Distinct().ToList();
            var dataNames = new Zenlelio.WELVIREL.PiWeb.Common.Collections.SortedList<string>();

            foreach (var element in elements)
            {
                var names = element.GetResultingDataNames();

                foreach (var currentDataName in names.DataNames)
                {
                    var name = QdbDataProviderHelper.GetDataDisplayName(currentDataName.Path, true);

                    // The Contains check keeps each display name once per page. The same name can
                    // still appear again on another page.
                    if (!dataNames.Contains(name))
                    {
                        dataNames.Add(name);
                    }
                }
            }

            foreach (var dataName in dataNames)
            {
                // Names are written in the sorted list's order, not in element order.
                writer.WriteLine(pageNumber + ";" + dataName);
            }

            pageNumber++;
        }
    }

    /// <summary>
    /// On failure, validatedText is left equal to the input text, so callers can use it without
    /// checking the result.
    /// </summary>
    public static bool TryGetVariableDescription(Element.Element element, string text, out string validatedText)
    {
        validatedText = text;

        if (element == null || element.Page?.Report == null || string.IsNullOrEmpty(text))
        {
            return false;
        }

        // Leading and trailing whitespace is trimmed before parsing. Only a top-level system
        // variable is recognised.
        var systemVar = SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments(text.Trim(), element.Page.Report.SystemInformation, false, out _, out var arguments);

        if (systemVar == null)
        {
            return false;
        }

        validatedText = systemVar.GetDescriptionText(arguments);
        return true;
    }

    #endregion
}
