using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;


namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    using Globals = Zenlelio.WELVIREL.Globals;

    /// <summary>
    /// Context of the update check view
    /// </summary>
    public class UpdateCheckViewModel : ViewModelBase
    {
        /// <summary>
        /// The message token to show the update information.
        /// </summary>
        public const string UpdateInfoMessage = "ShowUpdateInfo";

        private bool _IsUpdateAvailable;
        private bool _IsCheckingForUpdates;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateCheckViewModel"/> class.
        /// </summary>
        /// <param name="messenger"> The messenger. </param>
        public UpdateCheckViewModel(IMessenger messenger) : base(messenger)
        {
            // Read once at construction; later changes to the configuration setting do not affect
            // this instance.
            CanCheckForUpdates = QdbConfiguration.Configuration.CheckForUpdates;
            CheckForUpdatesTask = new BackgroundTask((notifier, ct) =>
            {
                // Blocks the background thread until the check ends, so RunAsync completes only
                // after the handler is done.
                Globals.UpdateHandler.CheckForUpdates(ct).Wait();
            });
        }


        #region Commands

        /// <summary>
        /// Gets the command to check for updates when automatic checks are allowed.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand AutomaticCheckForUpdatesCommand => new RelayCommand(ExecuteAutomaticCheckForUpdates, () => CanCheckForUpdates && Globals.UpdateHandler.CanCheckAutomaticallyForUpdates);

        /// <summary>
        /// Gets the command to show the update information.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand ShowUpdateInfoCommand => new RelayCommand(ExecuteShowUpdateInfo, () => CanCheckForUpdates);

        #endregion

        /// <summary>
        /// Cancel is enabled only while the background check is running.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(ExecuteCancel, CanExecuteCancel);

        #region ========== Properties ==========

        /// <summary>
        /// Gets the background worker for checking for updates.
        /// </summary>
        /// <value>
        /// The check for updates task.
        /// </value>
        public BackgroundTask CheckForUpdatesTask { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checking for updates.
        /// </summary>
        public bool IsCheckingForUpdates
        {
            get => _IsCheckingForUpdates;
            private set => Set(ref _IsCheckingForUpdates, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can check for updates.
        /// </summary>
        public bool CanCheckForUpdates { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is update available.
        /// </summary>
        public bool IsUpdateAvailable
        {
            // Reports false whenever checking is disabled, even if a previous check stored true.
            get => _IsUpdateAvailable && CanCheckForUpdates;
            private set => Set(ref _IsUpdateAvailable, value);
        }

        #endregion
        #region ========== Methods ==========

        #region ICommand-Implementation

        private async Task CheckForUpdateAsync()
        {
            // When checking is disabled no task is started, so IsCheckingForUpdates stays false.
            if (!CanCheckForUpdates)
            {
                return;
            }
            IsCheckingForUpdates = true;
            try
            {
                await CheckForUpdatesTask.RunAsync();
                IsUpdateAvailable = Globals.UpdateHandler.IsUpdateAvailable;
            }
            catch
            {
                IsUpdateAvailable = false;
            }
            finally
            {
                // Reset in finally so the busy state cannot stay set after a failure.
                IsCheckingForUpdates = false;
            }
        }

        /// <summary>
        /// async void because RelayCommand needs a void action; CheckForUpdateAsync catches its own
        /// exceptions, so none escape here.
        /// </summary>
        private async void ExecuteAutomaticCheckForUpdates()
        {
            await CheckForUpdateAsync();
        }

        private void ExecuteShowUpdateInfo()
        {
            var viewModel = new UpdateInfoViewModel();
            // After the info view closes, the state is checked again whatever its result, so a
            // choice made in the dialog takes effect right away.
            MessengerInstance.Send(new RequestViewMessage(viewModel, async (result) =>
            {
                await CheckForUpdateAsync();
            }, true));
        }

        private async void ExecuteCancel()
        {
            if (CheckForUpdatesTask != null && CheckForUpdatesTask.IsRunning)
            {
                await CheckForUpdatesTask.CancelAsync();
            }
        }

        private bool CanExecuteCancel()
        {
            if (CheckForUpdatesTask != null && CheckForUpdatesTask.IsRunning)
            {
                return true;
            }
            else return false;
        }

        #endregion

        #endregion
    }
}
