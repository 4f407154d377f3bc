/*
 * Loads the cloud instances reachable through a CloudInstanceService, exposes them and their
 * subscriptions for selection, and keeps the selection across reloads by remembering the selected
 * instance URL. Both update paths run one core routine: it cancels any running request, clears the
 * list and the selection, and fetches a subscription-to-instances map. It then keeps only enabled
 * instances and restores the remembered selection, or picks the only instance. The non-interactive
 * path posts a sticky login notification on failure, whose action runs the interactive path with
 * the constructor's handler. The token source field marks the newest request, so older requests
 * neither report nor reset the loading flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class CloudInstancesViewModel : ViewModelBase<CloudInstanceService>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CloudInstanceViewModel));
		private readonly NotificationCollection _Notifications;
		private readonly Action<CloudInstanceViewModel> _InstanceSelected;
		/// <summary>
		/// Used only by the interactive update path and by the login notification's action.
		/// </summary>
		private readonly IOAuthLoginRequestHandler _InteractiveLoginRequestHandler;
		private CancellationTokenSource _CancellationTokenSource;
		private IReadOnlyList<CloudInstanceViewModel> _AvailableCloudInstances;
		private IReadOnlyList<CloudManagamentService.Subscription> _AvailableSubscriptions;
		private CloudInstanceViewModel _SelectedCloudInstance;
		private bool _IsLoadingAvailableCloudInstances;
		/// <summary>
		/// URL of the instance to reselect after a reload; it survives the clearing that happens at
		/// the start of each update.
		/// </summary>
		private string _RememberedInstance;
		private bool _CanReload = true;

		public CloudInstancesViewModel(CloudInstanceService model, IOAuthLoginRequestHandler loginRequestHandler, NotificationCollection notifications = null, Action<CloudInstanceViewModel> instanceSelected = null, string previousUrl = null) : base(model)
		{
			// The interactive handler is required because the login notification's action depends
			// on it.
			if (loginRequestHandler == null) throw new ArgumentNullException(nameof(loginRequestHandler));
			UpdateAvailableCloudInstancesCommand = new RelayCommand(ExecuteUpdateAvailableCloudInstances);
			UpdateAvailableCloudInstancesInteractivelyCommand = new RelayCommand(ExecuteUpdateAvailableCloudInstancesInteractively);
			CancelUpdateCommand = new RelayCommand(ExecuteCancelUpdate);

			// A previous URL is reused only when its host matches the service URL's host; GetHost
			// returns null for blank or non-absolute strings.
			if (GetHost(previousUrl) == Model.Url?.Host)
			{
				_RememberedInstance = previousUrl;
				// The field is set directly, bypassing the setter, so the selection callback and
				// change notification do not fire here.
				_SelectedCloudInstance = new CloudInstanceViewModel(new CloudInstance(_RememberedInstance));
			}

			_Notifications = notifications;
			_InstanceSelected = instanceSelected;
			_InteractiveLoginRequestHandler = loginRequestHandler;

			// A preselected instance triggers an immediate non-interactive load that replaces the
			// placeholder with the real list.
			if (SelectedCloudInstance != null)
				ExecuteUpdateAvailableCloudInstances();
		}

		public event EventHandler<EventArgs> AvailableCloudInstancesChanged;
		public event EventHandler<EventArgs> AvailableSubscriptionsChanged;
		public ICommand UpdateAvailableCloudInstancesCommand { get; }
		public ICommand UpdateAvailableCloudInstancesInteractivelyCommand { get; }
		public ICommand CancelUpdateCommand { get; }
		public IMessenger Messenger => MessengerInstance;

		public bool CanReload
		{
			get => _CanReload;
			set => Set(ref _CanReload, value);
		}

		public IReadOnlyList<CloudInstanceViewModel> AvailableCloudInstances
		{
			get => _AvailableCloudInstances;
			private set
			{
				// The event is raised only when Set reports an actual change.
				if (Set(ref _AvailableCloudInstances, value))
					AvailableCloudInstancesChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public IReadOnlyList<CloudManagamentService.Subscription> AvailableSubscriptions
		{
			get => _AvailableSubscriptions;
			private set
			{
				if (Set(ref _AvailableSubscriptions, value))
					AvailableSubscriptionsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public CloudInstanceViewModel SelectedCloudInstance
		{
			get => _SelectedCloudInstance;
			set
			{
				if (Set(ref _SelectedCloudInstance, value))
				{
					// The URL is remembered only while a list is loaded. The core update nulls the
					// list before it clears the selection, so that clearing keeps the remembered
					// URL.
					if (AvailableCloudInstances != null)
						_RememberedInstance = _SelectedCloudInstance?.Model.Url;

					// The callback also receives null when the selection is cleared.
					_InstanceSelected?.Invoke(_SelectedCloudInstance);
				}
			}
		}

		public bool IsLoadingAvailableCloudInstances
		{
			get => _IsLoadingAvailableCloudInstances;
			private set => Set(ref _IsLoadingAvailableCloudInstances, value);
		}

		private static string GetHost(string uri)
		{
			if (string.IsNullOrWhiteSpace(uri) || !Uri.IsWellFormedUriString(uri, UriKind.Absolute))
				return null;

			return new Uri(uri).Host;
		}

		private void ShowLoginNeededNotification()
		{
			if (_Notifications != null)
			{
				// The identifier "CloudLogin" matches the one the core update removes, so a later
				// update clears this prompt.
				var notification = new NotificationViewModel("CloudLogin")
				{
					NotificationType = NotificationType.Warning,
					Message = ResourceHelper.Get<CloudInstancesViewModel>("LoginNeeded"),
					CanClose = true
				};
				notification.AddAction(ResourceHelper.Get<CloudInstancesViewModel>("Login"), UpdateAvailableCloudInstancesInteractivelyCommand);
				_Notifications.StickyNotification(notification);
			}
		}

		/// <summary>
		/// The async void wrappers let RelayCommand start the tasks; the core routine catches its
		/// own exceptions.
		/// </summary>
		private async void ExecuteUpdateAvailableCloudInstances()
		{
			await UpdateAvailableCloudInstancesAsync();
		}

		private async void ExecuteUpdateAvailableCloudInstancesInteractively()
		{
			await UpdateAvailableCloudInstancesInteractivelyAsync();
		}

		public async Task UpdateAvailableCloudInstancesAsync()
		{
			// EmptyLoginRequestHandler.Instance is passed instead of the interactive handler. A
			// false result, from a missing map or a non-cancellation error, adds the login prompt.
			var success = await UpdateAvailableCloudInstancesCoreAsync(EmptyLoginRequestHandler.Instance);
			if (!success)
				ShowLoginNeededNotification();
		}

		/// <summary>
		/// Unlike the non-interactive path, a failure here adds no login-needed notification.
		/// </summary>
		public Task UpdateAvailableCloudInstancesInteractivelyAsync()
		{
			return UpdateAvailableCloudInstancesCoreAsync(_InteractiveLoginRequestHandler);
		}

		private async Task<bool> UpdateAvailableCloudInstancesCoreAsync(IOAuthLoginRequestHandler loginRequestHandler)
		{
			if (loginRequestHandler == null)
				throw new ArgumentNullException(nameof(loginRequestHandler));

			CancellationTokenSource cancellationTokenSource = null;
			try
			{
				IsLoadingAvailableCloudInstances = true;
				// Cancelling before the token source is replaced lets the older request detect
				// that it was superseded in its catch block.
				ExecuteCancelUpdate();
				AvailableCloudInstances = null;
				SelectedCloudInstance = null;
				_CancellationTokenSource = cancellationTokenSource = new CancellationTokenSource();
				// An earlier login prompt is dropped when a new attempt starts.
				_Notifications?.Remove(_Notifications?.FirstOrDefault(notification => notification.Identifier == "CloudLogin"));

				// The request gets the token of the source just created, which a later update or
				// the cancel command can cancel.
				var subscriptionInstanceMap = await Model.RequestSubscriptionInformationAsync(loginRequestHandler, _CancellationTokenSource.Token);
				if (subscriptionInstanceMap == null)
					return false;
				var instances = subscriptionInstanceMap.SelectMany(i => i.Value);
				// Subscriptions are taken from every key, before instance filtering. With
				// A→[enabled x, disabled y] and B→[enabled z], subscriptions are [A, B] and
				// instances are [x, z].
				AvailableSubscriptions = subscriptionInstanceMap.Keys.ToList();

				AvailableCloudInstances = instances
					.Where(instance => instance.Instance.State == CloudManagamentService.InstanceState.Enabled)
					.Select(instance => new CloudInstanceViewModel(instance))
					.ToList();

				// The remembered URL is restored when it matches a loaded instance; otherwise the
				// selection stays null.
				SelectedCloudInstance = AvailableCloudInstances.FirstOrDefault(instance => instance.Model.Url == _RememberedInstance);

				// With exactly one enabled instance it is selected automatically; with [x, z] and
				// no URL match, nothing is selected.
				if (SelectedCloudInstance == null && AvailableCloudInstances.Count == 1)
					SelectedCloudInstance = AvailableCloudInstances.Single();

				return true;
			}
			catch (TaskCanceledException exception)
			{
				// A request replaced by a newer one leaves reporting to the newer request.
				if (cancellationTokenSource != _CancellationTokenSource)
					return true;
				// This path is reached only when the current request's own source was cancelled,
				// for example by the cancel command.
				Log.Error(ResourceHelper.Get<CloudInstancesViewModel>("UpdateCancelled"), exception);
				_Notifications?.StickyNotification(new NotificationViewModel(null)
				{
					NotificationType = NotificationType.Error,
					Message = ResourceHelper.Get<CloudInstancesViewModel>("UpdateCancelled"),
					CanClose = true
				});
			}
			catch (Exception exception)
			{
				// Any other failure shows its message as a sticky error and returns false.
				Log.Error("Unable to fetch subscription list: " + exception.Message, exception);
				_Notifications?.StickyNotification(new NotificationViewModel(null)
				{
					NotificationType = NotificationType.Error,
					Message = exception.Message,
					CanClose = true
				});
			}
			finally
			{
				// The loading flag is reset whatever the outcome, including early return and
				// cancellation, unless a newer request is still loading.
				if (cancellationTokenSource == null || cancellationTokenSource == _CancellationTokenSource)
					IsLoadingAvailableCloudInstances = false;
			}

			// Reached only after a caught exception that did not return early.
			return false;
		}

		private void ExecuteCancelUpdate()
		{
			// Cancels the newest request's source; the source itself stays stored in the field.
			_CancellationTokenSource?.Cancel();
		}
	}
}
