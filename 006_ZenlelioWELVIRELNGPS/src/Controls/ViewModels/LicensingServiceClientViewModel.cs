/*
 * Drives a dialog that connects to a cloud instance, lists its subscriptions and locks a license
 * for the chosen one, then asks the view to close. The LicenseServiceLocation passed in is the
 * shared state: the URL and subscription properties read and write it directly, and a URL change
 * resets the connect task, the list and the selection. Connecting runs UpdateSubscriptionsAsync
 * through a TaskViewModel, which fetches the subscriptions and restores the stored selection.
 * Locking needs a completed connect and a selection; on success it sends a close message, and on
 * failure it shows a notification and the settings again. The constructor starts both steps itself
 * when the stored location is already valid, and connects at once when exactly one URL is
 * available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using CloudLicenseService;
using CloudManagamentService;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Api = Zenlelio.WELVIREL.PiWeb.Api;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class LicensingServiceClientViewModel : ViewModelBase
    {
        [NotNull]
        private readonly LicenseService _CloudLicenseService;

        [NotNull]
        private readonly CloudInstanceService _CloudInstanceService;

        [NotNull]
        private readonly LicenseServiceLocation _Location;

        [NotNull]
        private readonly Api.Common.Client.ILoginRequestHandler _LoginRequestHandler;

        /// <summary>
        /// Captured on the thread that builds the view model, so requery invalidation and the close
        /// message run on that thread even when reached after an await.
        /// </summary>
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Starts as an empty list rather than null, so bindings see a list before the first
        /// connect.
        /// </summary>
        private IReadOnlyCollection<CloudSubscriptionViewModel> _Subscriptions = new List<CloudSubscriptionViewModel>();

        private bool _IsShowingSettings;

        private bool _IsFetchingLicense;

        private CloudSubscriptionViewModel _SelectedSubscription;

        private TaskViewModel _ConnectTaskViewModel = new TaskViewModel();

        public NotificationCollection Notifications { get; } = new NotificationCollection();

        public LicensingServiceClientViewModel([NotNull] LicenseService cloudLicenseService, [NotNull] CloudInstanceService cloudInstanceService, [NotNull] LicenseServiceLocation location)
        {
            _CloudLicenseService = cloudLicenseService ?? throw new ArgumentNullException(nameof(cloudLicenseService));
            _CloudInstanceService = cloudInstanceService ?? throw new ArgumentNullException(nameof(cloudInstanceService));
            _Location = location ?? throw new ArgumentNullException(nameof(location));
            _LoginRequestHandler = LoginRequestHandlerFactory.CreateFromMessenger(Messenger);

            // The stored URL is appended if the configured list lacks it, so a URL saved earlier
            // stays selectable; CloudInstanceUrl reads _Location, which is why location is
            // assigned first.
            var allUrls = CloudUrlConfiguration.Instance.CloudUrls.Select(url => url.ToString()).ToList();
            if (!string.IsNullOrEmpty(CloudInstanceUrl) && !allUrls.Contains(CloudInstanceUrl))
            {
                allUrls.Add(CloudInstanceUrl);
            }

            AvailableCloudInstanceUrls = allUrls;
            if (location.IsValid)
            {
                // Skipped if the stored URL does not parse or a connect is already running.
                if (ConnectCommand.CanExecute(null))
                {
                    ExecuteConnect();
                }

                // Not awaited; the empty continuation observes the task, and LockLicenseAsync
                // reports its own failures through Notifications.
                LockLicenseAsync().ContinueWith(_ => { });
            }

            IsShowingSettings = true;
            if (AvailableCloudInstanceUrls.Count > 0 && CloudInstanceUrl == null)
            {
                // Goes through the setter, so Reset also runs and the stored subscription id is
                // cleared.
                CloudInstanceUrl = AvailableCloudInstanceUrls.First();
            }

            if (AvailableCloudInstanceUrls.Count == 1)
            {
                // This call does not check ConnectCommand.CanExecute, so it runs even if a connect
                // was started above.
                ExecuteConnect();
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every read; the property-changed for all properties
        /// raised after connecting makes bindings fetch fresh ones. A running connect disables it.
        /// </summary>
        [NotNull]
        public ICommand ConnectCommand => new RelayCommand(
            ExecuteConnect,
            () => Uri.TryCreate(_Location.CloudUrl, UriKind.RelativeOrAbsolute, out _) && !_ConnectTaskViewModel.IsInProgress);

        /// <summary>
        /// The selection setter requests a requery, so buttons bound here update when the selection
        /// changes.
        /// </summary>
        [NotNull]
        public ICommand LockLicenseCommand => new RelayCommand(ExecuteLockLicense, () => _ConnectTaskViewModel.IsCompleted && SelectedSubscription != null);

        [NotNull]
        public ICommand CloseCommand => new RelayCommand(ExecuteClose);

        [NotNull]
        public TaskViewModel ConnectTaskViewModel
        {
            get => _ConnectTaskViewModel;
            private set => Set(ref _ConnectTaskViewModel, value);
        }

        [NotNull]
        public IReadOnlyCollection<string> AvailableCloudInstanceUrls { get; }

        [CanBeNull]
        public IReadOnlyCollection<CloudSubscriptionViewModel> Subscriptions
        {
            get => _Subscriptions;
            private set => Set(ref _Subscriptions, value);
        }

        [CanBeNull]
        public CloudSubscriptionViewModel SelectedSubscription
        {
            get => _SelectedSubscription;
            set
            {
                if (!Set(ref _SelectedSubscription, value))
                {
                    return;
                }

                // LockLicenseCommand's CanExecute depends on the selection, so WPF is told to
                // re-evaluate commands; Invoke runs this on the captured dispatcher because the
                // setter is also reached from the async fetch.
                _Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);

                // Clearing the selection sets the stored id to null.
                _Location.SubscriptionId = value?.Id;
            }
        }

        public bool IsShowingSettings
        {
            get => _IsShowingSettings;
            private set => Set(ref _IsShowingSettings, value);
        }

        public bool IsFetchingLicense
        {
            get => _IsFetchingLicense;
            private set => Set(ref _IsFetchingLicense, value);
        }

        [NotNull]
        public string CloudInstanceUrl
        {
            get => _Location.CloudUrl;
            set
            {
                if (Equals(_Location.CloudUrl, value))
                {
                    return;
                }

                _Location.CloudUrl = value;
                RaisePropertyChanged();
                // Any URL change discards the previous connect result, list and selection.
                Reset();
            }
        }

        [NotNull]
        public IMessenger Messenger => MessengerInstance;

        private void Reset()
        {
            ConnectTaskViewModel = new TaskViewModel();
            Subscriptions = new List<CloudSubscriptionViewModel>();
            SelectedSubscription = null;
        }

        private async Task UpdateSubscriptionsAsync(CancellationToken token)
        {
            var subscriptions = (await GetSubscriptionsAsync(token)).ToList();
            // Assigned before the selection so the list already holds the item that becomes
            // selected.
            Subscriptions = subscriptions;

            if (_Location.SubscriptionId.HasValue)
            {
                // A stored id that is missing from the results falls back to the first entry.
                // Example: stored id 7 with results 3 and 7 selects 7, with results 3 and 5
                // selects 3; an empty result selects null.
                SelectedSubscription = subscriptions.FirstOrDefault(s => s.Id == _Location.SubscriptionId) ?? subscriptions.FirstOrDefault();
            }
            else
            {
                SelectedSubscription = subscriptions.FirstOrDefault();
            }
        }

        private async Task<IEnumerable<CloudSubscriptionViewModel>> GetSubscriptionsAsync(CancellationToken token)
        {
            // An unparsable URL yields no subscriptions instead of an exception.
            if (!Uri.TryCreate(_Location.CloudUrl, UriKind.RelativeOrAbsolute, out var uri))
            {
                return Enumerable.Empty<CloudSubscriptionViewModel>();
            }

            _CloudInstanceService.Url = uri;

            var licenses = await _CloudInstanceService.RequestSubscriptionInformationAsync(_LoginRequestHandler, token);
            // Only the keys of the returned map become entries; a null result gives an empty
            // sequence.
            return licenses?.Keys.Select(s => new CloudSubscriptionViewModel(s)) ?? Enumerable.Empty<CloudSubscriptionViewModel>();
        }

        private void ExecuteClose()
        {
            Messenger.Send(new CloseViewMessage(false));
        }

        private async void ExecuteLockLicense()
        {
            if (SelectedSubscription == null)
            {
                throw new InvalidOperationException($"{nameof(SelectedSubscription)} must not be null");
            }

            await LockLicenseAsync();
        }

        private async Task LockLicenseAsync()
        {
            // With an invalid location nothing is requested; the settings are shown again.
            if (!_Location.IsValid)
            {
                IsShowingSettings = true;
                return;
            }

            IsShowingSettings = false;

            try
            {
                IsFetchingLicense = true;
                var uri = new Uri(_Location.CloudUrl);
                // A missing subscription id is sent as 0 by GetValueOrDefault.
                await _CloudLicenseService.LockLicenseAsync(uri, _Location.SubscriptionId.GetValueOrDefault(), _LoginRequestHandler);

                _Dispatcher.Invoke(() =>
                {
                    // true tells the listener that a license was obtained; ExecuteClose sends
                    // false.
                    Messenger.Send(new CloseViewMessage(true));
                });
            }
            catch (Exception e)
            {
                IsShowingSettings = true;
                // A client-side 403 is reported with the license-limit warning; every other
                // exception gets the generic error message.
                if (e is WrappedServerErrorException serverException && serverException.IsClientBasedFault() && serverException.StatusCode == HttpStatusCode.Forbidden)
                {
                    Notifications.Warning(ResourceHelper.Get<LicensingServiceClientViewModel>("LicenseLimitReached"));
                }
                else
                {
                    Notifications.Error(ResourceHelper.Get<LicensingServiceClientViewModel>("ErrorFetchingLicense"));
                }
            }
            finally
            {
                // Cleared on success and failure alike.
                IsFetchingLicense = false;
            }
        }

        private async void ExecuteConnect()
        {
            try
            {
                // Exceptions are swallowed here because, in an async void method, they would
                // otherwise escape to the dispatcher.
                await ConnectTaskViewModel.Run((_, c) => UpdateSubscriptionsAsync(c));
            }
            catch
            {
            }

            // An empty property name tells bindings that every property changed, so they re-read
            // all of them, including freshly built commands.
            RaisePropertyChanged(string.Empty);
        }
    }
}
