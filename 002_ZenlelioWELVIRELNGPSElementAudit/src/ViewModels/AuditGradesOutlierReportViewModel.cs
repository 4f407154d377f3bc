/*
 * Builds an outlier report from a source report, a target report path and a set of measurements,
 * running the work in the background through AuditGradesOutlierReportCreator. The two select
 * commands send file dialog messages through the messenger and store the chosen paths in
 * SourceReport and TargetReport. The create command first checks that all three inputs are present
 * and posts an info notification for the first one missing. It then hands the creator to the task
 * runner with a cancellation token. Failures are turned into error notifications instead of
 * escaping the command.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
	public class AuditGradesOutlierReportViewModel : ViewModelBase
	{
		#region Fields

		private readonly ReportContext _ReportContext;
		private readonly AuditConfiguration _Configuration;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IRawDataService _RawDataService;
		private readonly ITaskRunner _TaskRunner;
		private readonly NotificationCollection _Notifications;
		private readonly INotifier _Notifier;

		private string _SourceReport;
		private string _TargetReport;
		private bool _OneReportPerMeasurement;
		private bool _RemovePagesWithoutOutliers;

		#endregion

		#region Constructors

		/// <summary>
		/// Every dependency except the notifier is required and throws ArgumentNullException when
		/// null; a null notifier only means progress is not attached to it.
		/// </summary>
		public AuditGradesOutlierReportViewModel(ReportContext reportContext, 
		                                         AuditConfiguration configuration, 
		                                         IInspectionPlanService inspectionPlanService, 
		                                         IRawDataService rawDataService, 
		                                         NotificationCollection notifications, 
		                                         ITaskRunner taskRunner,
		                                         INotifier notifier)
		{
			_ReportContext = reportContext ?? throw new ArgumentNullException(nameof(reportContext));
			_Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			_TaskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
			_Notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
			_Notifier = notifier;
		}

		#endregion
		
		#region Properties

		public ICommand SelectSourceReportCommand => new Command(ExecuteSelectSourceReport);

		public ICommand SelectTargetReportCommand => new Command(ExecuteSelectTargetReport);

		public ICommand CreateReportCommand => new AsyncCommand(ExecuteCreateReport);

		/// <summary>
		/// Set from outside the view model; a null or empty array stops report creation with the
		/// MeasurementsMissing notification.
		/// </summary>
		public SimpleMeasurement[] SelectedMeasurements { get; set; }

		public string SourceReport
		{
			get { return _SourceReport; }
			set { Set(ref _SourceReport, value); }
		}

		public string TargetReport
		{
			get { return _TargetReport; }
			set { Set(ref _TargetReport, value); }
		}

		public bool OneReportPerMeasurement
		{
			get { return _OneReportPerMeasurement; }
			set { Set(ref _OneReportPerMeasurement, value); }
		}

		public bool RemovePagesWithoutOutliers
		{
			get { return _RemovePagesWithoutOutliers; }
			set { Set(ref _RemovePagesWithoutOutliers, value); }
		}

		public IMessenger Messenger
		{
			get { return MessengerInstance; }
		}


		#endregion
		
		#region Methods
		
		private void ExecuteSelectTargetReport()
		{
			// Only a confirmed dialog (result exactly true, not false or null) replaces
			// TargetReport.
			Messenger.Send(new SaveFileDialogMessage((result, file) =>
			{
				if (result != true)
				{
					return;
				}

				TargetReport = file;
			}) { Filters = new[] { Report.GetFileExtensionFilter() }, Title = ResourceHelper.Get<AuditGradesOutlierReportViewModel>("SelectTargetReport")});
		}

		private void ExecuteSelectSourceReport()
		{
			Messenger.Send(new OpenFileDialogMessage((result, files) =>
			{
				// Exactly one file must come back; a null files array yields a null length, which
				// is not 1, so nothing is stored.
				if ((result != true) || (files?.Length != 1))
				{
					return;
				}

				SourceReport = files[0];
			}) { MultiSelect = false, Filters = new[] { Report.GetFileExtensionFilter() }, Title = ResourceHelper.Get<AuditGradesOutlierReportViewModel>("SelectSourceReport") });
		}

		private async Task ExecuteCreateReport()
		{
			if (string.IsNullOrEmpty(SourceReport))
			{
				_Notifications.Info(ResourceHelper.Get<AuditGradesOutlierReportViewModel>("SourceReportMissing"), true);
				return;
			}

			if (string.IsNullOrEmpty(TargetReport))
			{
				_Notifications.Info(ResourceHelper.Get<AuditGradesOutlierReportViewModel>("TargetReportMissing"), true);
				return;
			}

			if (SelectedMeasurements == null || SelectedMeasurements.Length == 0)
			{
				_Notifications.Info(ResourceHelper.Get<AuditGradesOutlierReportViewModel>("MeasurementsMissing"), true);
				return;
			}

			// The runner supplies the progress object n and the token ct, which is passed both to
			// Task.Run and to the creator, so cancellation can stop the work before it starts or
			// while the report is built.
			await _TaskRunner.Run((n, ct) => Task.Run(() =>
			{
				if (_Notifier != null)
				{
					n.AttachTo(_Notifier);
				}

				// Checked again inside the background work because the public setter can replace
				// the array after the first check.
				if (SelectedMeasurements == null || SelectedMeasurements.Length == 0)
				{
					return;
				}

				try
				{
					var reportCreator = new AuditGradesOutlierReportCreator(_Configuration, _InspectionPlanService, _RawDataService, _Notifier);
					reportCreator.CreateOutlierReport(_ReportContext, SourceReport, TargetReport, SelectedMeasurements, OneReportPerMeasurement, RemovePagesWithoutOutliers, ct);
				}
				catch (Exception exc)
				{
					// The plural "Errors" text is used only when several reports were requested,
					// for example OneReportPerMeasurement with 3 measurements; a single report
					// gets "Error". GetBaseException puts the innermost exception's message after
					// a blank line.
					if (OneReportPerMeasurement && SelectedMeasurements.Length > 1)
					{
						_Notifications.Error(ResourceHelper.Get<AuditGradesOutlierReportViewModel>("Errors") + Environment.NewLine + Environment.NewLine + exc.GetBaseException().Message, true);
					}
					else
					{
						_Notifications.Error(ResourceHelper.Get<AuditGradesOutlierReportViewModel>("Error") + Environment.NewLine + Environment.NewLine + exc.GetBaseException().Message, true);
					}
				}
				finally
				{
					// Detaching in finally ends the link between the progress object and the
					// notifier whether creation succeeded, failed or was cancelled.
					if (_Notifier != null)
					{
						n.DetachFrom(_Notifier);
					}
				}
			}, ct), ResourceHelper.Get<AuditGradesOutlierReportViewModel>("CreatingReport"));
		}

		#endregion
	}
}
