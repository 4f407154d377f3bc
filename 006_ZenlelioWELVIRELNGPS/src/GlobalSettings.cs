using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Environment = Zenlelio.WELVIREL.PiWeb.Common.Environment;

namespace Zenlelio.WELVIREL.NGPS
{
  /// <summary>
  /// Settings are layered: defaults first, then the global, all-users and per-user
  /// GlobalSettings.xml files in that order, so a value found in a later file overrides an earlier
  /// one.
  /// </summary>
  public class GlobalSettings : Settings
  {
    #region Statics

    /// <summary>
    /// Gets the settings instance.
    /// </summary>
    public static readonly GlobalSettings Settings = new GlobalSettings();
    #endregion

    #region Fields
    private static readonly ColorConverter ColorConverter = new ColorConverter();
    private static readonly string CustomColorsId = "CustomColors";
    private static readonly Color[] DefaultCustomColors = new Color[0];

    public ElementDefaults ElementDefaults { get; } = new ElementDefaults();

    public PageDefaults PageDefaults { get; } = new PageDefaults();

    #endregion

    #region Ctors

    /// <summary>
    /// Prevents a default instance of the <see cref="GlobalSettings"/> class from being created. 
    /// </summary>
    private GlobalSettings()
    {
      // Defaults must be set before loading so that keys missing from every file still have a
      // value; the load order gives the user file the last word.
      SetDefaultsCore();
      LoadCore(Path.Combine(Environment.Directories.PiWebGlobalSettingsDir, "GlobalSettings.xml"));
      LoadCore(Path.Combine(Environment.Directories.PiWebAllUserSettingsDir, "GlobalSettings.xml"));
      LoadCore(Path.Combine(Environment.Directories.PiWebUserSettingsDir, "GlobalSettings.xml"));
    }

    #endregion

    #region properties

    public string TemplateDirectory
    {
      get { return this["TemplateDirectory"]; }
      set { this["TemplateDirectory"] = value; }
    }

    public string GenericReportsDirectory
    {
      get { return this["GenericReportsDirectory"]; }
      set { this["GenericReportsDirectory"] = value; }
    }
    public string DetailPagesDirectory
    {
      get { return this["DetailPagesDirectory"]; }
      set { this["DetailPagesDirectory"] = value; }
    }

    public StartDialogLayoutFlag StartWindowView
    {
      // Throws if the key holds null or a name that is not a StartDialogLayoutFlag; the default
      // set in SetDefaultsCore keeps the key filled.
      get { return (StartDialogLayoutFlag)Enum.Parse(typeof(StartDialogLayoutFlag), this["StartWindowView"]); }
      set { this["StartWindowView"] = value.ToString(); }
    }

    public PageUnit DisplayUnit
    {
      get { return (PageUnit)Enum.Parse(typeof(PageUnit), this["DisplayUnit"], true); }
      set { this["DisplayUnit"] = value.ToString(); }
    }

    public int DecimalPrecision
    {
      // Stored and parsed with the invariant culture so the file reads the same under any regional
      // settings.
      get { return int.Parse(this["DecimalPrecision"], CultureInfo.InvariantCulture); }
      set { this["DecimalPrecision"] = value.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Gets or sets the custom WPF colors.
    /// </summary>
    /// <value>The custom WPF colors.</value>
    public Color[] CustomColors
    {
      // Colours are stored as one space-separated string of invariant colour names. An empty or
      // unreadable value gives the shared empty array, never null.
      get
      {
        var customColors = this[CustomColorsId];
        if(!string.IsNullOrEmpty(customColors))
        {
          try
          {
            // One bad entry fails the whole list, so the catch returns no colours rather than a
            // partial list.
            return customColors.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(
              subString => (Color)ColorConverter.ConvertFromInvariantString(subString)).ToArray();
          }
          catch(Exception exception)
          {
            if (Log.IsErrorEnabled)
            {
              Log.Error("Unable read custom colors from global settings.", exception);
            }
          }
        }

        return DefaultCustomColors;
      }
      set
      {
        if (value != null)
        {
          try
          {
            // The seed is empty and each colour is prefixed with a space, so the string starts
            // with a space; reading with RemoveEmptyEntries skips it. Two colours give " c1 c2".
            this[CustomColorsId] = value.Aggregate(
              string.Empty,
              (acc, color) => acc + " " + ColorConverter.ConvertToInvariantString(color));
          }
          catch(Exception exception)
          {
            if (Log.IsErrorEnabled)
            {
              Log.Error("Unable write custom colors into the global settings", exception);
            }
          }
        }
        else
        {
          // Null clears the stored value, which reads back as an empty array.
          this[CustomColorsId] = null;
        }
      }
    }

    /// <summary>
    /// Gets or sets the custom colors in windows forms colors.
    /// </summary>
    /// <value>The custom colors windows forms.</value>
    public int[] CustomColorsWindowsForms
    {
      get
      {
        // Converts to ARGB integers for Windows Forms colour dialogs; an empty WPF list gives an
        // empty array.
        return CustomColors.Select(c => WpfTools.ConvertColor(c).ToArgb()).ToArray();
      }

      set
      {
        CustomColors = value != null ? value.Select(c => WpfTools.ConvertColor(System.Drawing.Color.FromArgb(c))).ToArray() : null;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the application checks automatically for updates.
    /// </summary>
    /// <value>If true the application checks for updates, otherwise, check is disabled.</value>
    public bool? AllowAutomaticCheckForUpdates
    {
      // Returns null when the user has never answered, so callers can tell "not asked" apart from
      // false.
      get
      {
        var value = this["AllowAutomaticCheckForUpdates"];
        if(!string.IsNullOrEmpty(value))
        {
          return Convert.ToBoolean(value);
        }

        return null;
      }
      // A null value stores an empty string, which reads back as null.
      set { this["AllowAutomaticCheckForUpdates"] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the transfer of OS information for updates is allowed.
    /// </summary>
    /// <value>If true the transfer of OS information for updates is allowed, otherwise, false.</value>
    public bool? AllowTransferOfOSForUpdates
    {
      get 
      {
        var value = this["AllowTransferOfOSForUpdates"];
        if (!string.IsNullOrEmpty(value))
        {
          return Convert.ToBoolean(value);
        }

        return null;
      }
      set { this["AllowTransferOfOSForUpdates"] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the bitmap cache is disabled.
    /// </summary>
    /// <value>If true the bitmap cache is disabled, otherwise, false.</value>
    public bool DisableBitmapCache
    {
      get
      {
        var setting = this["DisableBitmapCache"];
        // Missing or empty means false.
        return !string.IsNullOrEmpty(setting) && Convert.ToBoolean(setting);
      }

      set
      {
        this["DisableBitmapCache"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to prevent the reset of zoom and move view in the 3D preview.
    /// </summary>
    /// <value>If true the zoom and move view will not be reseted when a new view is loaded in 3D preview.</value>
    public bool PreventCadViewReset
    {
      get
      {
        var setting = this["PreventCadViewReset"];
        return !string.IsNullOrEmpty(setting) && Convert.ToBoolean(setting);
      }

      set
      {
        this["PreventCadViewReset"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets the type of measure unit for lengths.
    /// </summary>
    /// <value>The type of measure unit for the lengths.</value>
    public TypeOfMeasureUnit UnitOfLengths
    {
      get
      {
        var value = this["UnitOfLengths"];
        TypeOfMeasureUnit unitOfLengths;
        // A missing or unknown name falls back to millimetres rather than throwing.
        if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out unitOfLengths))
        {
          return unitOfLengths;
        }

        return TypeOfMeasureUnit.LengthAsMm;
      }
      set
      {
        this["UnitOfLengths"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets the type of measure unit to work with.
    /// </summary>
    /// <value>The type of measure unit.</value>
    public TypeOfMeasureUnit UnitOfAngles
    {
      get
      {
        var value = this["UnitOfAngles"];
        TypeOfMeasureUnit unitOfAngle;
        // A missing or unknown name falls back to decimal degrees.
        if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out unitOfAngle))
        {
          return unitOfAngle;
        }

        return TypeOfMeasureUnit.AngleAsDecimalDegree;
      }
      set
      {
        this["UnitOfAngles"] = value.ToString();
      }
    }

    /// <summary>
    /// Writing DisplayUnit or DecimalPrecision also pushes the value into UnitValue, so the rest of
    /// the program sees the change at once. A value that cannot be parsed is still stored, but only
    /// logged for UnitValue.
    /// </summary>
    public override string this[string setting]
    {
      get { return base[setting]; }
      set
      {
        base[setting] = value;
        try
        {
          if(setting == "DisplayUnit")
          {
            // Unlike the DisplayUnit property getter, this parse is case-sensitive, so a value
            // stored in another case updates the setting but is only logged here.
            UnitValue.DisplayUnit = (PageUnit)Enum.Parse(typeof(PageUnit), value);
          }
          // An empty precision is stored but not passed on, leaving UnitValue's precision as it
          // was.
          if(setting == "DecimalPrecision" && !string.IsNullOrEmpty(value))
          {
            UnitValue.DecimalPrecision = int.Parse(value, CultureInfo.InvariantCulture);
          }
        }
        catch(Exception exception)
        {
          if (Log.IsErrorEnabled)
          {
            Log.Error("Unable to parse '" + value + "' as a value for '" + setting + "'", exception);
          }
        }
      }
    }

    protected override void SetDefaultsCore()
    {
      base.SetDefaultsCore();

      // Global element templates are applied first, then user templates, each through its own
      // ElementDefaults method. Templates with a higher version than Report.SaveVersion are
      // skipped because this build may not read them.
      var scanner = new ElementTemplateScanner(Environment.Directories.PiWebGlobalSettingsDir + @"Elements");
      foreach (var template in scanner.Scan())
      {
        // Templates whose element type cannot be resolved are ignored.
        if (template.InnerTemplateType is null)
          continue;

        try
        {
          if (template.Version <= Report.SaveVersion)
            ElementDefaults.SetGlobalDefaults(template.InnerTemplateType, template);
          else
          {
            Log.InfoFormat("Skipping loading of local defaults for '{0}' (defaults have higher version: {1})",
              template.InnerTemplateType, template.Version);
          }
        }
        catch (Exception ex)
        {
          // A single broken template is logged and skipped so the others still load.
          Log.Info(
            String.Format("Unable to load default values for element '{0}': {1}",
            template.InnerTemplateType, ex.Message), ex);
        }
      }

      scanner = new ElementTemplateScanner(Environment.Directories.PiWebUserSettingsDir + @"Elements");
      foreach (var template in scanner.Scan())
      {
        if (template.InnerTemplateType is null)
          continue;

        try
        {
          if (template.Version <= Report.SaveVersion)
            ElementDefaults.SetUserdefinedDefaults(template.InnerTemplateType, template);
          else
          {
            Log.InfoFormat("Skipping loading of local defaults for '{0}' (defaults have higher version: {1})",
              template.InnerTemplateType, template.Version);
          }
        }
        catch (Exception ex)
        {
          Log.Info(
            String.Format("Unable to load default values for element '{0}': {1}",
            template.InnerTemplateType, ex.Message), ex);
        }
      }

      // Page defaults come from the user directory only.
      PageDefaults.Load(Environment.Directories.PiWebUserSettingsDir, Log);

      DisplayUnit = UnitValue.DisplayUnit;
      UnitOfAngles = TypeOfMeasureUnit.AngleAsDecimalDegree;
      UnitOfLengths = TypeOfMeasureUnit.LengthAsMm;
      // LCID 1033 is US English, where inches replace the display unit taken from UnitValue.
      if (CultureInfo.CurrentUICulture.LCID == 1033) // english culture
      {
        DisplayUnit = PageUnit.Inch;
      }
      DecimalPrecision = UnitValue.DecimalPrecision;
      TemplateDirectory = Path.Combine(Environment.Directories.PiWebUserSettingsDir, "Templates");
      GenericReportsDirectory = Path.Combine(Environment.Directories.PiWebUserSettingsDir, "GenericReports");
      DetailPagesDirectory = Path.Combine(Environment.Directories.PiWebUserSettingsDir, "DetailPages");
      StartWindowView = StartDialogLayoutFlag.Tile;

      // Failing to create a folder must not stop the settings from being built; each folder is
      // tried on its own.
      try
      {
        if (!Directory.Exists(TemplateDirectory))
        {
          Directory.CreateDirectory(TemplateDirectory);
        }
      }
      catch
      {
        // ignore unable to create directories
      }
      try
      {
        if (!Directory.Exists(GenericReportsDirectory))
        {
          Directory.CreateDirectory(GenericReportsDirectory);
        }
      }
      catch
      {
        // ignore unable to create directories
      }
      try
      {
        if (!Directory.Exists(DetailPagesDirectory))
        {
          Directory.CreateDirectory(DetailPagesDirectory);
        }
      }
      catch
      {
        // ignore unable to create directories
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Save the settings to user directory.
    /// </summary>
    public void Save()
    {
      // Any failure while saving is logged and swallowed, so callers cannot see whether the save
      // succeeded.
      try
      {
        var directory = Environment.Directories.PiWebUserSettingsDir;
        var fileName = directory + @"\GlobalSettings.xml";
        SaveCore(fileName);

        directory = Environment.Directories.PiWebUserSettingsDir;

        // Save element defaults

        // Clear existing elements.
        if(Directory.Exists(directory + @"Elements"))
        {
          // Remove all wtx templates.
          foreach (var file in Directory.GetFiles(directory + @"Elements", "*.wtx"))
          {
            File.Delete(file);
          }
        }
        else
        {
          Directory.CreateDirectory(directory + @"Elements");
        }

        ElementDefaults.SaveUserDefinedDefaults();

        // Save page defaults

        directory = Environment.Directories.PiWebUserSettingsDir;

        // Old page default files are deleted before writing so only the new set is left.
        if (File.Exists(directory + @"Page\DefaultPageSettings.xml"))
        {
          File.Delete(directory + @"Page\DefaultPageSettings.xml");
        }

        if (File.Exists(directory + @"Page\DefaultPage.wtx"))
        {
          File.Delete(directory + @"Page\DefaultPage.wtx");
        }

        if (!Directory.Exists(directory + @"Page\"))
        {
          Directory.CreateDirectory(directory + @"Page\");
        }

        PageDefaults.Save(directory);
      }
      catch (Exception exception)
      {
        if (Log.IsErrorEnabled)
        {
          Log.Error("Unable to save settings to file.", exception);
        }
      }
    }

    #endregion
  }
}
