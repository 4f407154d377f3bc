/*
 * Shows a measurement editor for an inspection plan and passes its data-change and
 * selection-change events on to its own listeners. The editor can be built directly from an
 * existing plan and measurement list. It can also be built from a database address: a background
 * task connects the plan, fetches it from the root, loads every measurement below the root, and
 * then builds the editor on the dispatcher. Failures are logged and shown as a notification.
 * Dispose releases the editor, the plan and the pending load.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class FlagMeasurementsViewModel : GalaSoft.MvvmLight.ViewModelBase, IDisposable
	{
		public FlagMeasurementsViewModel()
		{
			TaskManager = new TaskManagerViewModel();
			Notifications = new NotificationCollection();
		}

		public event EventHandler<EventArgs> MeasurementDataChanged;
		public event EventHandler<EventArgs> SelectedMeasurementChanged;

		#region Properties

		/// <summary>
		/// Runs Initialize and Refresh in its constructor, so the editor is loaded as soon as it is
		/// created. The overrides are sealed and only call the base, so no deeper subclass can
		/// change what runs during construction.
		/// </summary>
		private class FlagMeasurementEditorViewModel : MeasurementEditorViewModel
		{
			public FlagMeasurementEditorViewModel(AbstractInspectionPlanModel model, ISettingsService settingsService, ILoginRequestHandler loginRequestHandler, TaskManagerViewModel taskManager, NotificationCollection notifications) : base(model, settingsService, loginRequestHandler, taskManager, notifications)
			{
				Initialize();
				Refresh();
			}
			protected sealed override void Initialize()
			{
				base.Initialize();
			}

			protected sealed override void Refresh()
			{
				base.Refresh();
			}
		}

		private MeasurementEditorViewModel _MeasurementEditorViewModel;
		private AbstractInspectionPlanModel _InspectionPlan;
		private IDisposable _RefreshMeasurementsSubscription;
		/// <summary>
		/// Replaced on each database-based Initialize call, after the previous source is cancelled,
		/// so only the newest load keeps a live token.
		/// </summary>
		private CancellationTokenSource _TokenSource = null;
		private static readonly ILog Log = LogManager.GetLogger(nameof(FlagMeasurementsViewModel));

		public MeasurementEditorViewModel MeasurementEditorViewModel
		{
			get => _MeasurementEditorViewModel;
			private set => Set(ref _MeasurementEditorViewModel, value);
		}

		public TaskManagerViewModel TaskManager { get; }
		public NotificationCollection Notifications { get; }

		/// <summary>
		/// Builds a new array on every read and falls back to an empty one when there is no editor
		/// or no selection, so callers never get null.
		/// </summary>
		public Guid[] SelectedMeasurementUuids => MeasurementEditorViewModel?.SelectedItems?.Select(m => m.Uuid)?.ToArray() ?? new Guid[] { };

		#endregion

		public void Initialize(AbstractInspectionPlanModel inspectionPlan, ISettingsService settingsService, SimpleMeasurement[] measurements, ILoginRequestHandler loginRequestHandler)
		{
			InitializeEditor(inspectionPlan, settingsService, measurements, loginRequestHandler);
		}

		/// <summary>
		/// Statistics are turned off, and both event handlers are attached before NavigateTo and
		/// SetMeasurements run.
		/// </summary>
		private void InitializeEditor(AbstractInspectionPlanModel inspectionPlan, ISettingsService settingsService, SimpleMeasurement[] measurements, ILoginRequestHandler loginRequestHandler)
		{
			Log.Info("Starting the measurement editor");
			MeasurementEditorViewModel = new FlagMeasurementEditorViewModel(inspectionPlan, settingsService, loginRequestHandler, TaskManager, Notifications)
			{
				MeasurementStatisticsEnabled = false
			};

			MeasurementEditorViewModel.SelectedItemsChanged += OnSelectedMeasurementsChanged;
			MeasurementEditorViewModel.MeasurementsChanged += OnMeasurementsChanged;

			MeasurementEditorViewModel.NavigateTo();
			MeasurementEditorViewModel.SetMeasurements(measurements);
		}

		/// <summary>
		/// Calling this again disposes the previous subscription, so an earlier load can no longer
		/// deliver its result to the editor. It also cancels the earlier token, which reaches both
		/// Task.Run and the measurement request.
		/// </summary>
		public void Initialize(Uri connectionUri, Zenlelio.WELVIREL.PiWeb.Connection.Models.IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler, ISettingsService settingsService)
		{
			_InspectionPlan = new InspectionPlanModel(qualityDatabaseFactory);
			var connection = new DatabaseConnection{DatabaseUrl = connectionUri.AbsoluteUri};
			_RefreshMeasurementsSubscription?.Dispose();

			_TokenSource?.Cancel();
			_TokenSource = new CancellationTokenSource();
			CancellationToken token = _TokenSource.Token;
			_RefreshMeasurementsSubscription = Observable.FromAsync(
				async () => await TaskManager.RunWithoutCancellation(
				(n) => Task.Run(() =>
				{
					Log.Info($"Start initialization of {nameof(InspectionPlanModel)}");
					_InspectionPlan.Connect(connection, loginRequestHandler);
					Log.Info($"Finished initialization of {nameof(InspectionPlanModel)}");

					// n carries progress text to the task manager between the fetch steps.
					n.SendMessage(ResourceHelper.Get<FlagMeasurementsViewModel>(nameof(Resources.Strings.FetchingInspectionPlan)));
					Log.Info("Start fetching inspection plan");
					_InspectionPlan.FetchAll(null, true, new[] { PathInformation.Root });
					Log.Info("Finished fetching inspection plan");

					n.SendMessage(ResourceHelper.Get<FlagMeasurementsViewModel>(nameof(Resources.Strings.FetchingMeasurements)));
					Log.Info("Start fetching measurements");
					using (var client = new DataService.Rest.InternalDataServiceRestClient(connectionUri, loginRequestHandler, 8192))
					{
						// Deep = true from the root requests measurements from the whole tree.
						// Result waits on the background thread, not the UI thread. ToArray
						// materialises the list before the client is disposed.
						var result = client.GetMeasurements(PathInformation.Root, new MeasurementFilterAttributes { Deep = true }, token).Result.ToArray();
						Log.Info("Finished fetching measurements");
						return result;
					}
				}, token),
				ResourceHelper.Get<FlagMeasurementsViewModel>(nameof(Resources.Strings.InitializingInspectionPlan))))
				.ObserveOnDispatcher()
				.Subscribe(result =>
				{
					InitializeEditor(_InspectionPlan, settingsService, result, loginRequestHandler);
				},
				(ex) =>
				{
					Log.Error("Initialization of the measurement editor failed", ex);
					// GetBaseException unwraps wrapped exceptions, such as those from Result, so
					// the innermost message is shown.
					Notifications.Error(ex.GetBaseException().Message);
				},
				() =>
				{
				});
		}

		private void OnMeasurementsChanged(object sender, EventArgs e)
		{
			MeasurementDataChanged?.Invoke(this, e);
		}

		private void OnSelectedMeasurementsChanged(object sender, EventArgs e)
		{
			SelectedMeasurementChanged?.Invoke(this, e);
		}

		public void Dispose()
		{
			_MeasurementEditorViewModel?.Dispose();
			_InspectionPlan?.Dispose();
			// Disposing the subscription drops a load that is still running, so its result never
			// reaches InitializeEditor.
			_RefreshMeasurementsSubscription?.Dispose();
		}
	}
}
