using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;


namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    using Globals = Zenlelio.WELVIREL.Globals;

    /// <summary>
    /// Context of the update info view
    /// </summary>
    public class UpdateInfoViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger("UpdateHandler");

        private bool _AgreeToSendOsInformation;
        private bool _AgreeToCheckForUpdates;
        private double _DownloadProgress;
        private double _DownloadedMb;
        private bool _IsChecking;
        private BackgroundWorker _BackgroundWorker;
        private CancellationTokenSource _CancellationTokenSource;
        private bool _DownloadOnly;
        private bool _Checked;
        private bool _IsDownloading;
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

        public UpdateInfoViewModel()
        {
            // A null setting counts as no consent.
            _AgreeToSendOsInformation = GlobalSettings.Settings.AllowTransferOfOSForUpdates.HasValue && GlobalSettings.Settings.AllowTransferOfOSForUpdates.Value;
            _AgreeToCheckForUpdates = GlobalSettings.Settings.AllowAutomaticCheckForUpdates.HasValue && GlobalSettings.Settings.AllowAutomaticCheckForUpdates.Value;

            // The download worker is only built when an update is already known or automatic
            // checks are allowed; otherwise the view starts in the admission state.
            if (Globals.UpdateHandler.CanCheckAutomaticallyForUpdates || Globals.UpdateHandler.IsUpdateAvailable)
            {
                InitializeForDownload();
            }
            else
            {
                InitializeForAdmission();
            }

            // Set after the initializers because InitializeForAdmission sets Checked to true, and
            // this line overrides that.
            _Checked = _AgreeToCheckForUpdates || Globals.UpdateHandler.IsUpdateAvailable;
        }


        #region Commands

        /// <summary>
        /// Gets the command to download the update.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand DownloadCommand => new RelayCommand(ExecuteDownload, () => !IsDownloadComplete && AgreeToSendOsInformation);

        /// <summary>
        /// Gets the command to download and restart.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand UpdateCommand => new RelayCommand(ExecuteUpdate, () => AgreeToSendOsInformation);

        /// <summary>
        /// Gets the command to check for updates.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand CheckForUpdatesCommand => new RelayCommand(ExecuteCheckForUpdates, () => AgreeToSendOsInformation);

        /// <summary>
        /// Gets the command to close.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand CloseCommand => new RelayCommand(ExecuteClose);

        /// <summary>
        /// Gets the command to shutdown.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand ShutdownCommand => new RelayCommand(ExecuteShutdown);

        /// <summary>
        /// Gets the messenger.
        /// </summary>
        /// <value>
        /// The messenger.
        /// </value>
        public IMessenger Messenger => MessengerInstance;

        #endregion

        #region ========== Properties ==========

        /// <summary>
        /// Gets the user environment.
        /// </summary>
        public string UserEnvironment => Globals.UpdateHandler.UserEnvironment?.ToString();

        /// <summary>
        /// Gets the update version.
        /// </summary>
        public string UpdateVersion => Globals.UpdateHandler.UpdateVersion?.ToString();

        /// <summary>
        /// Gets the release notes.
        /// </summary>
        public string ReleaseNotes => Globals.UpdateHandler.ReleaseNotesText;

        /// <summary>
        /// Gets a value indicating whether this instance is update available.
        /// </summary>
        public bool IsUpdateAvailable => Globals.UpdateHandler.IsUpdateAvailable;

        /// <summary>
        /// Gets a value indicating whether this instance is download complete.
        /// </summary>
        public bool IsDownloadComplete => Globals.UpdateHandler.CurrentVersionAlreadyDownloaded;

        /// <summary>
        /// The update package size in MB.
        /// </summary>
        public double SizeMb => Globals.UpdateHandler.UpdateVersionInformation == null ? 0 : Globals.UpdateHandler.UpdateVersionInformation.SizeInMB;

        /// <summary>
        /// Gets a value indicating whether [this instance has been checked].
        /// </summary>
        public bool Checked
        {
            get => _Checked;
            private set => Set(ref _Checked, value);
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        public double DownloadProgress
        {
            get => _DownloadProgress;
            private set => Set(ref _DownloadProgress, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [agree to send OS information].
        /// </summary>
        public bool AgreeToSendOsInformation
        {
            get => _AgreeToSendOsInformation;
            set => Set(ref _AgreeToSendOsInformation, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [agree to check for updates].
        /// </summary>
        public bool AgreeToCheckForUpdates
        {
            get => _AgreeToCheckForUpdates;
            set => Set(ref _AgreeToCheckForUpdates, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is checking for updates.
        /// </summary>
        public bool IsChecking
        {
            get => _IsChecking;
            private set => Set(ref _IsChecking, value);
        }

        /// <summary>
        /// Gets or sets the downloaded megabytes of the update package.
        /// </summary>
        public double DownloadedMb
        {
            get => _DownloadedMb;
            private set => Set(ref _DownloadedMb, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is downloading.
        /// </summary>
        public bool IsDownloading
        {
            get => _IsDownloading;
            private set => Set(ref _IsDownloading, value);
        }

        /// <summary>
        /// Gets a value indicating whether the newest available version on server is already downloaded locally.
        /// </summary>
        public bool CurrentVersionAlreadyDownloaded => Globals.UpdateHandler.CurrentVersionAlreadyDownloaded;

        #endregion


        #region ========== Methods ==========

        #region ICommand-Implementation

        private void ExecuteDownload()
        {
            if (_BackgroundWorker == null || _BackgroundWorker.IsBusy) return;
            // Tells the completion handler not to offer installation after this download.
            _DownloadOnly = true;
            DownloadProgress = 0;
            IsDownloading = true;
            // _BackgroundWorker exists only if InitializeForDownload found an update; otherwise
            // this method returns before this point.
            _BackgroundWorker.RunWorkerAsync();
        }

        private void ExecuteUpdate()
        {
            if (_BackgroundWorker == null || _BackgroundWorker.IsBusy) return;
            // Tells the completion handler to offer installation after a successful download.
            _DownloadOnly = false;
            DownloadProgress = 0;
            IsDownloading = true;
            _BackgroundWorker.RunWorkerAsync();
        }

        private async void ExecuteCheckForUpdates()
        {
            IsChecking = true;
            _CancellationTokenSource = new CancellationTokenSource();

            // The token is kept in a field so ExecuteShutdown can cancel a check that is still
            // running.
            await Globals.UpdateHandler.CheckForUpdates(_CancellationTokenSource.Token);
            if (Globals.UpdateHandler.IsUpdateAvailable)
            {
                // The worker is built only now, when the check found an update that the
                // constructor did not know about.
                InitializeForDownload();
            }

            IsChecking = false;
            Checked = true;

            // These values come from the update handler and have no change notification of their
            // own, so they are raised by hand after the check.
            RaisePropertyChanged(nameof(UserEnvironment));
            RaisePropertyChanged(nameof(UpdateVersion));
            RaisePropertyChanged(nameof(SizeMb));
            RaisePropertyChanged(nameof(ReleaseNotes));
            RaisePropertyChanged(nameof(IsUpdateAvailable));
            RaisePropertyChanged(nameof(IsDownloadComplete));
        }

        #endregion

        private void InitializeForAdmission()
        {
            IsChecking = false;
            Checked = true;
            // Refreshes IsUpdateAvailable for automatic checks that found nothing.
            if (Globals.UpdateHandler.CanCheckAutomaticallyForUpdates && !Globals.UpdateHandler.IsUpdateAvailable)
            {
                RaisePropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        private void InitializeForDownload()
        {
            // Leaves _BackgroundWorker null when no update is known, so the download commands need
            // a known update.
            if (!Globals.UpdateHandler.IsUpdateAvailable) return;
            _BackgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            _BackgroundWorker.DoWork += OnBackgroundWorkerDoWork;
            _BackgroundWorker.RunWorkerCompleted += OnBackgroundWorkerCompleted;
            _BackgroundWorker.ProgressChanged += OnBackgroundWorkerProgressChanged;
        }

        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Globals.UpdateHandler.DownloadCurrentVersion(sender as BackgroundWorker, e);
        }

        private void OnBackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage holds megabytes downloaded, not a percentage, so dividing by the
            // size gives a fraction; 30 of 120 MB gives 0.25. A SizeInMB of 0 makes this infinite
            // or NaN.
            var value = (e.ProgressPercentage / (double)Globals.UpdateHandler.UpdateVersionInformation.SizeInMB);
            DownloadedMb = e.ProgressPercentage;
            DownloadProgress = value;
        }

        private void OnBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsChecking = false;
            IsDownloading = false;
            // Forces the command states to be re-read, since IsDownloadComplete changes with no
            // notification.
            CommandManager.InvalidateRequerySuggested();

            if (!e.Cancelled && e.Error == null)
            {
                if (!_DownloadOnly)
                {
                    // Install only after the user confirms with OK; any other answer keeps the
                    // downloaded file.
                    Messenger.Send(new DialogMessage(ResourceHelper.Get(typeof(Globals.UpdateHandler), "CloseAdvice"), result =>
                    {
                        if (result == MessageBoxResult.OK)
                        {
                            // Installation is started on the dispatcher taken when this view model
                            // was created.
                            _Dispatcher.CheckBeginInvokeOnUI(Globals.UpdateHandler.InstallCurrentVersion);
                        }
                    })
                    {
                        Icon = MessageBoxImage.Exclamation,
                        Button = MessageBoxButton.OKCancel,
                        DefaultResult = MessageBoxResult.OK
                    });
                }
            }
            else
            {
                try
                {
                    // On error or cancel the partial file is removed so it is not later taken as a
                    // complete download.
                    if (Globals.UpdateHandler.SavedFilePath != null)
                    {
                        File.Delete(Globals.UpdateHandler.SavedFilePath);
                    }
                }
                catch (Exception exception)
                {
                    Log.ErrorFormat("Error on removing incomplete downloaded PiWeb file: {0}", exception);
                }

                if (e.Error != null)
                {
                    DownloadProgress = 0;
                    // The inner exception message is shown when there is one, since it usually
                    // holds the real cause.
                    var message = ResourceHelper.Format(typeof(Globals.UpdateHandler), "ErrorDownload", e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message);
                    Messenger.Send(new DialogMessage(message, result => { }));
                }

                if (e.Cancelled)
                {
                    ExecuteClose();
                }
            }
        }

        private void ExecuteShutdown()
        {
            // Cancels a running check and download before the consent settings are saved.
            _CancellationTokenSource?.Cancel();
            _BackgroundWorker?.CancelAsync();

            // The consent choices are stored only on shutdown; closing the view does not save
            // them.
            GlobalSettings.Settings.AllowAutomaticCheckForUpdates = _AgreeToCheckForUpdates;
            GlobalSettings.Settings.AllowTransferOfOSForUpdates = _AgreeToSendOsInformation;
            GlobalSettings.Settings.Save();
        }

        private void ExecuteClose()
        {
            Messenger.Send(new CloseViewMessage(true));
        }

        #endregion
    }
}
