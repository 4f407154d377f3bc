/*
 * Lets the user pick an Excel target file and export audit grades for measurements supplied from
 * outside through SelectedMeasurements. Choosing a target sends a save-file dialog message whose
 * callback stores the path. Exporting checks the path and selection, then hands a background task
 * to the task runner. That task opens a quality database connection, fetches the selected
 * measurements with all values and attributes, and loads them into a measurement store. It then
 * passes them with the audit configuration to the Excel export, reporting success or the innermost
 * error message through the shared notification collection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using QdbInterfaces;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditGradesExcelExportViewModel : ViewModelBase
    {
        readonly AuditConfiguration _AuditConfiguration;
        readonly IInspectionPlanService _InspectionPlanService;
        readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        readonly IRawDataService _RawDataService;
        readonly ITaskRunner _TaskRunner;
        readonly NotificationCollection _Notifications;
        string _Path;

        AuditGradesExcelExportType _Mode;
        bool _IncludeMeasurementAttributes;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public AuditGradesExcelExportViewModel(AuditConfiguration auditConfiguration, IInspectionPlanService inspectionPlanService, IQualityDatabaseFactory qualityDatabaseFactory, IRawDataService rawDataService, NotificationCollection notifications, ITaskRunner taskRunner)
        {
            _AuditConfiguration = auditConfiguration ?? throw new ArgumentNullException(nameof(auditConfiguration));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            _TaskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
            _Notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
        }

        /// <summary>
        /// Each read returns a new command object. Export is enabled only once Path is non-empty,
        /// and the caller must set SelectedMeasurements before exporting.
        /// </summary>
        public ICommand ExportCommand => new AsyncCommand(ExecuteExport, () => !string.IsNullOrEmpty(Path));
        public ICommand SelectTargetCommand => new Command(ExecuteSelectTarget);
        public SimpleMeasurement[] SelectedMeasurements { get; set; }

        public string Path
        {
            get { return _Path; }
            set { Set(ref _Path, value); }
        }

        public AuditGradesExcelExportType Mode
        {
            get { return _Mode; }
            set { Set(ref _Mode, value); }
        }

        public bool IncludeMeasurementAttributes
        {
            get { return _IncludeMeasurementAttributes; }
            set { Set(ref _IncludeMeasurementAttributes, value); }
        }

        public IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

        void ExecuteSelectTarget()
        {
            // The callback keeps the previous Path when the dialog result is not true or no file
            // name comes back.
            var message = new SaveFileDialogMessage(
                (result, file) =>
                    {
                        if (result != true || string.IsNullOrEmpty(file))
                        {
                            return;
                        }

                        Path = file;
                    })
                          {
                              Filters = new[] { FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Excel) },
                              Title = ResourceHelper.Get<AuditGradesExcelExportViewModel>("SaveTitle")
                          };

            Messenger.Send(message);
        }

        async Task ExecuteExport()
        {
            // Both checks post an info notification and return rather than throw. The path check
            // repeats the command's enablement test, so a direct call behaves the same.
            if (string.IsNullOrEmpty(Path))
            {
                _Notifications.Info(ResourceHelper.Get<AuditGradesExcelExportViewModel>("TargetMissing"));
                return;
            }

            if (SelectedMeasurements == null || SelectedMeasurements.Length == 0)
            {
                _Notifications.Info(ResourceHelper.Get<AuditGradesExcelExportViewModel>("MeasurementsMissing"));
                return;
            }

            // Mode and Path are copied before the task starts, so edits made while it runs don't
            // affect this export. IncludeMeasurementAttributes and SelectedMeasurements are read
            // only when the background code reaches them.
            AuditGradesExcelExportType type = Mode;
            string targetPath = Path;

            await _TaskRunner.Run(
                (n, ct) =>
                {
                    // Task.Run moves the work onto the thread pool with the runner's cancellation
                    // token. The runner's other argument is passed through to the export
                    // unchanged.
                    return Task.Run(async () =>
                    {
                        try
                        {
                            // The database object is disposed when this block ends, after the
                            // export has been written. Login requests go through a handler built
                            // from this view model's messenger.
                            using (var ds = _QualityDatabaseFactory.CreateQualityDatabase(_InspectionPlanService.Connection, LoginRequestHandlerFactory.CreateFromMessenger(Messenger)))
                            {
                                // The filter selects exactly the chosen measurement UUIDs and asks
                                // for every measurement attribute and every value attribute.
                                var filter = new MeasurementValueFilterAttributes
                                {
                                    LimitResult = -1,
                                    MeasurementUuids = SelectedMeasurements.Select(m => m.Uuid).ToArray(),
                                    RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.True),
                                    RequestedValueAttributes = new AttributeSelector(AllAttributeSelection.True)
                                };

                                var measurementData = await ds.DataServiceRest.GetMeasurementValues(null, filter, ct);

                                var measurementStore = new MeasurementStore(_InspectionPlanService, _QualityDatabaseFactory);
                                measurementStore.AddMeasurements(measurementData, false);

                                // Hands the loaded measurements to the export together with the
                                // captured target path and mode.
                                AuditGradesExcelExport.ExcelExport(_AuditConfiguration, _InspectionPlanService, _RawDataService, measurementStore.ToArray(), targetPath, type, IncludeMeasurementAttributes, n, ct);
                            }

                            _Notifications.Success(ResourceHelper.Get<AuditGradesExcelExportViewModel>("Success"));
                        }
                        catch (Exception ex)
                        {
                            // Any exception inside the task ends up here, including a cancellation
                            // thrown through ct. The message is the localized error text, a blank
                            // line, then the innermost exception's message, so wrapped errors show
                            // their root cause.
                            _Notifications.Error($"{ResourceHelper.Get<AuditGradesExcelExportViewModel>("Error")}{Environment.NewLine}{Environment.NewLine}{ex.GetBaseException().Message}");
                        }
                    }, ct);
                }, ResourceHelper.Get<AuditGradesExcelExportViewModel>("ExportTitle"));
        }
    }
}
