/*
 * Asks a REST update service whether a newer version than the running assembly exists, fetches
 * release notes and file metadata for it, downloads the installer into the temp folder and starts
 * it. CheckForUpdates caches the version query and its follow-up work in static awaitables, so
 * repeated calls await the same work instead of sending new requests. An outer failure clears that
 * cache so the next call retries. DownloadCurrentVersion depends on UpdateVersion and
 * UpdateVersionInformation from a completed check, and on SavedFilePath being filled by
 * CurrentVersionAlreadyDownloaded. InstallCurrentVersion then launches the saved file and closes
 * the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using static Zenlelio.WELVIREL.NGPS.GlobalSettings;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using UpdateService;
using UpdateService.RestClient;

namespace Zenlelio.WELVIREL.Globals
{
  [System.Diagnostics.DebuggerStepThrough]
  public static class UpdateHandler
  {
    private static readonly ILog Log = LogManager.GetLogger("UpdateHandler");

    public static bool AllowCheckForUpdates = QdbConfiguration.Configuration.CheckForUpdates;

    /// <summary>
    /// Becomes true only once file metadata for a newer version has arrived; while true,
    /// CheckForUpdates returns immediately.
    /// </summary>
    private static bool _UpdateCheckPerformed;
    /// <summary>
    /// Pending or finished version query, reused across calls; reset to null only by the outer
    /// catch.
    /// </summary>
    private static ConfiguredTaskAwaitable<Version>? _UpdateResult;
    private static ConfiguredTaskAwaitable? _ReleaseNotesResult;

    private static UserEnvironment _UserEnvironment;

    public static bool IsUpdateAvailable { get; private set; }

    public static string ReleaseNotesText { get; private set; }

    public static bool ReleaseNotesAvailable { get; private set; }

    public static Version UpdateVersion { get; private set; }

    public static FileInformation UpdateVersionInformation { get; private set; }
    public static Version CurrentVersion { get; private set; }

    public static string SavedFilePath { get; private set; }


    public static UserEnvironment UserEnvironment
    {
      get
      {
        // Built on first access from the running OS and reused for every download request.
        if (_UserEnvironment == null)
          return _UserEnvironment = new UserEnvironment
          {
            OSVersion = Environment.OSVersion.Version,
            OSServicePack = Environment.OSVersion.ServicePack,
            OSArchitecture = Environment.Is64BitOperatingSystem ? OSArchitecture.X64 : OSArchitecture.X86,
          };
        return _UserEnvironment;
      }
    }

    public static bool CurrentVersionAlreadyDownloaded
    {
      get
      {
        if (UpdateVersionInformation == null)
          return false;
        // The target path is the temp folder plus only the file-name part of the metadata name, so
        // any directory part of Name is dropped.
        if (string.IsNullOrEmpty(SavedFilePath))
          SavedFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(UpdateVersionInformation.Name));

        // Comparing the length with the metadata size makes a partial or cancelled download count
        // as not downloaded.
        return File.Exists(SavedFilePath) && new FileInfo(SavedFilePath).Length == UpdateVersionInformation.Size;
      }
    }

    public static bool CanCheckAutomaticallyForUpdates
    {
      get {
        // Both settings must be true; a null setting counts as false through GetValueOrDefault.
        return Settings.AllowAutomaticCheckForUpdates
          .GetValueOrDefault() && Settings.AllowTransferOfOSForUpdates.GetValueOrDefault();
      } 
    }

    public static async Task CheckForUpdates(CancellationToken token)
    {
      if (PiWebFeatureSwitch.IsValidCmm())
        return;

      // As an update check one time, because user ask for updates later by a dialog
      if (!_UpdateCheckPerformed)
      {
        try
        {
          var updateClient = new RestUpdateServiceClient();

          // The version query starts on the first call only, and later calls await the cached
          // task.
          if (!_UpdateResult.HasValue)
          {
            CurrentVersion = Assembly.GetAssembly(typeof(UpdateHandler)).GetName().Version;
            _UpdateResult = updateClient.CheckForUpdate(CurrentVersion, token).ConfigureAwait(false);
          }

          var updateVersion = await _UpdateResult.Value;
          if (!_ReleaseNotesResult.HasValue)
          {
            _ReleaseNotesResult = Task.Run(async () =>
            {
              IsUpdateAvailable = updateVersion.CompareTo(CurrentVersion) > 0;
              UpdateVersion = updateVersion;

              if (IsUpdateAvailable)
              {
                // Release nodes optional
                try
                {
                  // A failure here is tolerated: a localized fallback text replaces the notes and
                  // the check still proceeds.
                  ReleaseNotesText = await updateClient.GetReleaseNotesForCurrentVersion(UpdateVersion, token);
                  ReleaseNotesAvailable = true;
                }
                catch (Exception ex)
                {
                  Log.InfoFormat("Release notes could not be fetched from server: {0}", ex.Message);
                  ReleaseNotesText = ResourceHelper.Get(typeof(UpdateHandler), "ReleaseNotesNotFound");
                  ReleaseNotesAvailable = false;
                }

                // unable to work without meta data
                try
                {
                  UpdateVersionInformation = await updateClient.GetFileInfoForCurrentVersion(UpdateVersion, token);
                  _UpdateCheckPerformed = true;
                }
                catch (Exception ex)
                {
                  // Without metadata there is no file name or size for download, so the update is
                  // withdrawn and the flag stays false.
                  IsUpdateAvailable = false;
                  Log.InfoFormat("File information could not be fetched from server: {0}", ex.Message);
                  _UpdateCheckPerformed = false;
                }
              }
            }, token).ConfigureAwait(false);
          }
          await _ReleaseNotesResult.Value;
        }
        catch (Exception ex)
        {
          IsUpdateAvailable = false;
          Log.ErrorFormat("Error on checking for PiWeb update: {0}", ex.Message);
          _UpdateCheckPerformed = false;
          // Clearing both cached awaitables makes the next CheckForUpdates call start a fresh
          // query.
          _UpdateResult = null;
          _ReleaseNotesResult = null;
        }
      }
    }

    public static void DownloadCurrentVersion(BackgroundWorker worker, DoWorkEventArgs e)
    {
      try
      {
        if (CurrentVersionAlreadyDownloaded)
          return;

        var updateClient = new RestUpdateServiceClient();

        // The token passed here can never be cancelled; cancellation comes only from
        // worker.CancellationPending inside the loop.
        using (var downloadTask = updateClient.DownloadCurrentVersion(UpdateVersion, UserEnvironment, new CancellationToken()))
        using (var newFile = new FileStream(SavedFilePath, FileMode.Create))
        {
          int count;
          var total = 0;
          var buff = new byte[131072]; // Buffer 128 KB

          // Accessing Result blocks this background thread until the download stream is available.
          while ((count = downloadTask.Result.Read(buff, 0, buff.Length)) > 0)
          {
            if (worker.CancellationPending)
            {
              // The partial file stays on disk, but its size no longer matches the metadata, and
              // the next download recreates it with FileMode.Create.
              e.Cancel = true;
              break;
            }

            newFile.Write(buff, 0, count);
            total += count;
            // Progress is reported in whole MiB; for example, 3,276,800 bytes gives 3,276,800 /
            // 1024 / 1024 = 3.
            worker.ReportProgress(total / 1024 / 1024);
          }
        }
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Error on downloading PiWeb version {0}: {1}", UpdateVersion, ex.Message);
        // Rethrowing lets the BackgroundWorker pass the exception to its RunWorkerCompleted
        // handler.
        throw;
      }
    }

    public static void InstallCurrentVersion()
    {
      if (File.Exists(SavedFilePath))
        System.Diagnostics.Process.Start(
          new System.Diagnostics.ProcessStartInfo
          {
            FileName = SavedFilePath,
            UseShellExecute = true,
            ErrorDialog = true
          });

      // Both WPF and WinForms shutdown are requested, whether or not the installer file existed
      // and was started.
      System.Windows.Application.Current?.Shutdown();
      System.Windows.Forms.Application.Exit();
    }
  }
}
