/*
 * Shows a DataProvider's quality-database connection state in a WPF view and lets the user switch,
 * edit, re-log-in or refresh that connection. The constructor subscribes to model and
 * auto-discovery events, builds view models for favorite and auto-discovered connections, and
 * marks the one matching the model's current connection; a connection matching no entry is shown
 * by name as a custom connection. All user actions that change or reload the connection go through
 * RefreshDataProviderAsync. It logs in if needed, then re-initializes the model on a background
 * task under the task runner's notifier, whose errors become notifications with a Reconnect
 * action.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;

using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Connection.ViewModels.Login;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Globals.Features;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class DataProviderConnectionViewModel : ViewModelBase<DataProvider>, IDisposable
    {
        #region Fields
        private readonly NotificationCollection _NotificationService;
        private readonly ITaskRunner _TaskRunner;
        private readonly UpgradeRequiredCallback _UpgradeRequiredCallback;
        private readonly ILoginRequestHandler _LoginRequestHandler;
        private readonly IDatabaseFileHandling _DatabaseFileHandling;
        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        /// <summary>
        /// Returns the connection picked in the saved-connections editor; a null result leaves the
        /// current connection as it is.
        /// </summary>
        private readonly Func<Task<DatabaseConnection>> _ShowConnectionsCallback;
        /// <summary>
        /// Both lists start empty rather than null, so the Has* properties and the loops in
        /// UpdateSelectedConnection work before anything is loaded.
        /// </summary>
        private IEnumerable<ServerConnectionViewModel> _AutomaticConnectionViewModels = Enumerable.Empty<ServerConnectionViewModel>();
        private string _CustomConnectionName;
        private ServerConnectionViewModel _DefaultConnectionViewModel;
        private bool _IsUsingBasicSecurity;
        private bool _IsVersionHistoryEnabled;
        /// <summary>
        /// Handler of the most recent refresh; created inside the task runner callback and
        /// unsubscribed in that refresh's finally block.
        /// </summary>
        private ConnectionErrorHandler _LastErrorHandler;
        private IEnumerable<ServerConnectionViewModel> _SavedConnectionViewModels = Enumerable.Empty<ServerConnectionViewModel>();
        #endregion

        #region Constructors
        public DataProviderConnectionViewModel(
           DataProvider model,
           NotificationCollection notificationService,
           ITaskRunner taskRunner,
           UpgradeRequiredCallback upgradeRequiredCallback,
           ILoginRequestHandler loginRequestHandler,
           IDatabaseFileHandling databaseFileHandling,
           IQualityDatabaseFactory qualityDatabaseFactory,
           Func<Task<DatabaseConnection>> showConnectionsCallback)
           : base(model)
        {
            // Every dependency except the editor callback is required and null-checked here.
            _NotificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _TaskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
            _UpgradeRequiredCallback = upgradeRequiredCallback ?? throw new ArgumentNullException(nameof(upgradeRequiredCallback));
            _LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException(nameof(loginRequestHandler));
            _DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            _ShowConnectionsCallback = showConnectionsCallback;

            // These three subscriptions are removed again in Dispose.
            Model.PropertyChanged += DataProviderOnPropertyChanged;
            Model.Initialized += DataProviderOnInitialized;
            Model.InspectionPlanService.ConnectionStateChanged += InspectionPlanModelOnConnectionStateChanged;

            // Load runs while the lists are still empty, so its UpdateSelectedConnection only sets
            // CustomConnectionName to the current connection's name; the call below corrects that
            // once the lists exist.
            Load();
            LoadDatabaseConnections();

            // Subscribed after the lists are built, so an auto-discovery change rebuilds the
            // automatic list and re-marks the active entry.
            DatabaseConnections.CreateDefault().AutoDiscover.CollectionChanged += AutodiscoverOnCollectionChanged;
            UpdateSelectedConnection();

            // In design mode the feature switch is not queried and the initializer's true stays.
            if (!ViewModelBase.IsInDesignMode)
            {
                CanChangeConnection = !PiWebFeatureSwitch.IsValidCmm();
            }
        }
        public bool CanChangeConnection { get; } = true;
        #endregion Constructors

        #region Commands
        /// <summary>
        /// Each get creates a new command; the false argument (keepTargetAlive) makes it hold the
        /// handler through a weak reference.
        /// </summary>
        public ICommand ChangeConnectionCommand
        {
            get
            {
                return new RelayCommand<ServerConnectionViewModel>(ExecuteChangeConnection, false);
            }
        }
        public ICommand ChangeCurrentConnectionCommand
        {
            get
            {
                return new RelayCommand(ExecuteChangeCurrentConnection, false);
            }
        }
        public ICommand ConnectAsDifferentUserCommand
        {
            get
            {
                return new RelayCommand(ExecuteConnectAsDifferentUser, false);
            }
        }
        public ICommand EditSavedConnectionsCommand
        {
            get
            {
                return new RelayCommand(ExecuteEditSavedConnections, false);
            }
        }
        public ICommand RefreshDataProviderCommand
        {
            get
            {
                return new RelayCommand(ExecuteRefreshDataProvider, false);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set returns false when the value is equal, so HasAutoConnections is raised only on a
        /// real change; a freshly built array always counts as a change.
        /// </summary>
        public IEnumerable<ServerConnectionViewModel> AutomaticConnectionViewModels
        {
            get { return _AutomaticConnectionViewModels; }
            private set
            {
                if (!Set(ref _AutomaticConnectionViewModels, value))
                {
                    return;
                }

                RaisePropertyChanged(nameof(HasAutoConnections));
            }
        }

        /// <summary>
        /// Non-null only when the model's connection matches none of the listed entries, which is
        /// what IsCustomConnection reports.
        /// </summary>
        public string CustomConnectionName
        {
            get { return _CustomConnectionName; }
            private set
            {
                if (!Set(ref _CustomConnectionName, value))
                {
                    return;
                }

                RaisePropertyChanged(nameof(IsCustomConnection));
            }
        }

        public ServerConnectionViewModel DefaultConnectionViewModel
        {
            get { return _DefaultConnectionViewModel; }
            private set { Set(ref _DefaultConnectionViewModel, value); }
        }

        public bool HasAutoConnections => _AutomaticConnectionViewModels.Any();

        public bool HasSavedConnections => _SavedConnectionViewModels.Any();

        /// <summary>
        /// Raised from Load and from the service's ConnectionStateChanged event.
        /// </summary>
        public bool IsConnectionError => !Model.InspectionPlanService.IsConnected;

        public bool IsCustomConnection => !CustomConnectionName.IsNullOrEmpty();

        public bool IsUsingBasicSecurity
        {
            get { return _IsUsingBasicSecurity; }
            private set { Set(ref _IsUsingBasicSecurity, value); }
        }

        /// <summary>
        /// A user change writes UseHistory to the service and starts a full refresh with the
        /// current connection; Load writes the backing field directly to sync from the model
        /// without triggering that refresh.
        /// </summary>
        public bool IsVersionHistoryEnabled
        {
            get { return _IsVersionHistoryEnabled; }
            set
            {
                if (!Set(ref _IsVersionHistoryEnabled, value))
                {
                    return;
                }

                Model.InspectionPlanService.UseHistory = value;
                ExecuteRefreshDataProvider();
            }
        }

        public IEnumerable<ServerConnectionViewModel> SavedConnectionViewModels
        {
            get { return _SavedConnectionViewModels; }
            private set
            {
                if (!Set(ref _SavedConnectionViewModels, value))
                {
                    return;
                }

                RaisePropertyChanged(nameof(HasSavedConnections));
            }
        }

        /// <summary>
        /// Example: with a connection named "Lab" the result is the localized QdbName text followed
        /// by " (Lab)"; without a connection only the QdbName text.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                if (Model.InspectionPlanService.Connection == null)
                {
                    return ResourceHelper.Get<DataProvider>("QdbName");
                }

                return ResourceHelper.Get<DataProvider>("QdbName") + " (" + Model.InspectionPlanService.Connection.Name + ")";
            }
        }
        /// <summary>
        /// Used to send RequestViewMessage so the view opens the editor and login dialogs.
        /// </summary>
        public IMessenger Messenger { get { return MessengerInstance; } }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Rebuilding creates new view models, so the active flag must be computed again
        /// afterwards.
        /// </summary>
        private void AutodiscoverOnCollectionChanged(object sender, EventArgs eventArgs)
        {
            LoadAutoDiscoveryConnections();
            UpdateSelectedConnection();
        }

        /// <summary>
        /// Only the auto-discovery handler is removed here; the model handlers are removed in
        /// Dispose.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            DatabaseConnections.CreateDefault().AutoDiscover.CollectionChanged -= AutodiscoverOnCollectionChanged;
        }

        /// <summary>
        /// Any property change on the model resyncs selection, error flag, history flag and
        /// security flag.
        /// </summary>
        private void DataProviderOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Load();
        }

        /// <summary>
        /// Security settings depend on the service information, so they are read again when the
        /// model reports initialization.
        /// </summary>
        private void DataProviderOnInitialized(object sender, EventArgs eventArgs)
        {
            LoadSecuritySettings();
        }

        /// <summary>
        /// async void command handler; RefreshDataProviderAsync reports its failures itself, and
        /// the active entry is re-marked afterwards because the model's connection may have
        /// changed.
        /// </summary>
        private async void ExecuteChangeConnection(ServerConnectionViewModel vm)
        {
            await RefreshDataProviderAsync(vm.Model);
            UpdateSelectedConnection();
        }

        /// <summary>
        /// The editor gets a new DatabaseConnection built from the current one; only a dialog
        /// result of true refreshes with the edited connection.
        /// </summary>
        private void ExecuteChangeCurrentConnection()
        {
            var viewModel = new ConnectionEditorViewModel(new DatabaseConnection(Model.InspectionPlanService.Connection),
                _DatabaseFileHandling, _QualityDatabaseFactory);
            Messenger.Send(new RequestViewMessage(viewModel,
                async result =>
                {
                    if (result == true)
                    {
                        await RefreshDataProviderAsync(viewModel.Model);
                        UpdateSelectedConnection();
                    }
                }));
        }

        /// <summary>
        /// The outer catch covers building the Uri and sending the dialog request; the inner catch
        /// covers the credential callback, which runs later, after the outer try has finished.
        /// Nothing happens when there is no current connection.
        /// </summary>
        private void ExecuteConnectAsDifferentUser()
        {
            try
            {
                var connection = Model.InspectionPlanService.Connection;
                if (connection != null)
                {
                    var loginVm = new LoginViewModel(new Uri(connection.DatabaseUrl),
                        async credential =>
                        {
                            try
                            {
                                // The credential is cached under the database URL before the
                                // refresh starts; the refresh then uses the current connection,
                                // not a new one.
                                CredentialCache.Default.AddCredential(new Uri(connection.DatabaseUrl), UsernamePasswordCredential.CreateFromNetworkCredential(credential));
                                await RefreshDataProviderAsync();
                            }
                            catch (Exception ex)
                            {
                                _NotificationService.Error(ex.GetBaseException().Message, true);
                            }
                        });
                    Messenger.Send(new RequestViewMessage(loginVm));
                }
            }
            catch (Exception ex)
            {
                _NotificationService.Error(ex.GetBaseException().Message, true);
            }
        }

        /// <summary>
        /// A null result from the editor callback causes no refresh and no change of the active
        /// entry.
        /// </summary>
        private async void ExecuteEditSavedConnections()
        {
            var newConnection = await _ShowConnectionsCallback.Invoke();
            if (newConnection != null)
            {
                await RefreshDataProviderAsync(newConnection);
                UpdateSelectedConnection();
            }
        }

        /// <summary>
        /// async void wrapper so the command and the history setter can start a refresh; errors are
        /// handled inside RefreshDataProviderAsync.
        /// </summary>
        private async void ExecuteRefreshDataProvider()
        {
            await RefreshDataProviderAsync();
        }

        private void InspectionPlanModelOnConnectionStateChanged(object sender, EventArgs eventArgs)
        {
            RaisePropertyChanged(nameof(IsConnectionError));
        }

        /// <summary>
        /// Syncs view state from the model; also called on every model property change.
        /// </summary>
        private void Load()
        {
            UpdateSelectedConnection();
            RaisePropertyChanged(nameof(IsConnectionError));

            _IsVersionHistoryEnabled = Model.InspectionPlanService.UseHistory;
            RaisePropertyChanged(nameof(IsVersionHistoryEnabled));

            LoadSecuritySettings();
        }

        /// <summary>
        /// ToArray takes a snapshot, so later auto-discovery changes do not alter the enumeration;
        /// each call creates new view models with fresh active flags.
        /// </summary>
        private void LoadAutoDiscoveryConnections()
        {
            var automaticConnections = DatabaseConnections.CreateDefault().AutoDiscover.ToArray();

            var result = automaticConnections.Select(c => new ServerConnectionViewModel(c, _QualityDatabaseFactory));

            AutomaticConnectionViewModels = result.ToArray();
        }

        /// <summary>
        /// The default entry exists only alongside favorites: with 3 favorites the view gets the
        /// default entry plus 3 saved entries, with none it gets no default entry and an empty
        /// saved list. The automatic list is loaded in both cases.
        /// </summary>
        private void LoadDatabaseConnections()
        {
            var databaseConnections = DatabaseConnections.CreateDefault().Favorites.ToArray();

            if (databaseConnections.Any())
            {
                DefaultConnectionViewModel = new ServerConnectionViewModel(new DefaultDatabaseConnection(), _QualityDatabaseFactory);

                var result = databaseConnections.Select(c => new ServerConnectionViewModel(c, _QualityDatabaseFactory));
                SavedConnectionViewModels = result.ToArray();
            }
            else
            {
                DefaultConnectionViewModel = null;
                SavedConnectionViewModels = Enumerable.Empty<ServerConnectionViewModel>();
            }

            LoadAutoDiscoveryConnections();
        }

        /// <summary>
        /// True only when connected, the server reports security enabled and the connection uses
        /// BasicAuth; while disconnected it is always false.
        /// </summary>
        private void LoadSecuritySettings()
        {
            if (Model.InspectionPlanService.IsConnected)
            {
                IsUsingBasicSecurity = Model.InspectionPlanService.InspectionPlanModel.ServiceInformation.SecurityEnabled && Model.InspectionPlanService.Connection.ClientAuthenticationMode == ClientAuthenticationMode.BasicAuth;
            }
            else
            {
                IsUsingBasicSecurity = false;
            }
        }

        /// <summary>
        /// Uses the given connection, otherwise the model's current one; if both are null an error
        /// notification is shown and no login is tried.
        /// </summary>
        private async Task RefreshDataProviderAsync(DatabaseConnection newConnection = null)
        {
            var connection = newConnection ?? Model.InspectionPlanService.Connection;

            if (connection == null)
            {
                var message = ResourceHelper.Format<DataProviderConnectionViewModel>("DataProviderRefreshNoConnectionError");
                _NotificationService.Error(message, true);
                return;
            }

            try
            {
                // Login comes first; if it throws, the catch reports it and the task runner never
                // starts.
                await connection.ForceLoginIfNeededAsync(_QualityDatabaseFactory, _LoginRequestHandler);

                // The runner supplies a progress notifier and a cancellation token for the
                // refreshing message shown to the user.
                await _TaskRunner.Run(async (notifier, token) =>
                {
                    // A new handler per run ties this run's notifier errors to a Reconnect action
                    // that retries this same connection.
                    _LastErrorHandler = new ConnectionErrorHandler(connection, this, notifier);

                    // Model.Initialize runs on the thread pool; the token can only stop it from
                    // starting, since Initialize itself does not receive it.
                    await Task.Run(() =>
                        {
                            Model.Initialize(connection, notifier, _UpgradeRequiredCallback, _LoginRequestHandler, true);
                        }, token);
                }, ResourceHelper.Get<DataProviderConnectionViewModel>("RefreshingDataprovider"));
            }
            catch (Exception e)
            {
                // The message is formatted with the connection name and the exception message.
                var message = ResourceHelper.Format<DataProviderConnectionViewModel>("DataProviderRefreshError", connection.Name, e.Message);
                _NotificationService.Error(message, true);
            }
            finally
            {
                // If login failed before a new handler was created, this unsubscribes the previous
                // refresh's handler again; removing a delegate that is not attached does nothing.
                _LastErrorHandler?.Unsubscribe();
            }
        }

        public interface ICompatibilityService
        {
            bool ChangeCredentialsFor(DatabaseConnection connection);
        }

        /// <summary>
        /// Each entry is marked active by Equals against the model's connection. Example: if the
        /// connection equals the second favorite, that entry is active, all others are inactive and
        /// CustomConnectionName is null. If it matches no entry, all are inactive and
        /// CustomConnectionName is its name; with no connection it is null. A connection equal to
        /// entries in several lists marks all of them.
        /// </summary>
        private void UpdateSelectedConnection()
        {
            var conn = Model.InspectionPlanService.Connection;
            bool usedFound = false;
            if (_DefaultConnectionViewModel != null)
            {
                _DefaultConnectionViewModel.IsActive = Equals(_DefaultConnectionViewModel.Model, conn);
                if (_DefaultConnectionViewModel.IsActive)
                    usedFound = true;
            }

            foreach (var vm in _SavedConnectionViewModels)
            {
                vm.IsActive = Equals(vm.Model, conn);
                if (vm.IsActive)
                    usedFound = true;
            }

            foreach (var vm in _AutomaticConnectionViewModels)
            {
                vm.IsActive = Equals(vm.Model, conn);
                if (vm.IsActive)
                    usedFound = true;
            }

            CustomConnectionName = (!usedFound && conn != null) ? conn.Name : null;
        }

        #endregion Methods

        #region Inner Classes

        /// <summary>
        /// Constructing it subscribes to the notifier, so every instance must be detached with
        /// Unsubscribe.
        /// </summary>
        private class ConnectionErrorHandler
        {
            private readonly DatabaseConnection _Connection;
            private readonly DataProviderConnectionViewModel _ViewModel;
            private readonly INotifier _Notifier;

            public ConnectionErrorHandler(DatabaseConnection connection, DataProviderConnectionViewModel vm, INotifier notifier)
            {
                _Connection = connection;
                _ViewModel = vm;
                _Notifier = notifier;

                _Notifier.OnError += OnError;
            }

            /// <summary>
            /// Each notifier error becomes an error notification with a Reconnect action.
            /// </summary>
            private void OnError(object sender, ErrorEventArgs e)
            {
                var resetText = ResourceHelper.Get<DataProviderConnectionViewModel>("Reconnect");
                _ViewModel._NotificationService.Notification(NotificationType.Error, e.Message, true, new[] { new CommandViewModel(resetText, new AsyncCommand(ReconnectAsync, false)) });
            }
            /// <summary>
            /// Retries with the connection captured at creation, even if the model has since
            /// switched to another one; the action can still run after this handler is
            /// unsubscribed.
            /// </summary>
            private Task ReconnectAsync()
            {
                return _ViewModel.RefreshDataProviderAsync(_Connection);
            }

            public void Unsubscribe()
            {
                _Notifier.OnError -= OnError;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Mirrors the constructor's subscriptions; the auto-discovery handler is also removed in
        /// Cleanup, and removing it a second time has no effect.
        /// </summary>
        public void Dispose()
        {
            Model.PropertyChanged -= DataProviderOnPropertyChanged;
            Model.Initialized -= DataProviderOnInitialized;
            Model.InspectionPlanService.ConnectionStateChanged -= InspectionPlanModelOnConnectionStateChanged;
            DatabaseConnections.CreateDefault().AutoDiscover.CollectionChanged -= AutodiscoverOnCollectionChanged;
        }
        #endregion
    }
}
