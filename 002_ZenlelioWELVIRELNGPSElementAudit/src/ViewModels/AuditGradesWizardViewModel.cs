/*
 * Wires up an audit grades wizard from three child view models: measurement selection, Excel
 * export and outlier report. The constructor checks its arguments, then creates one
 * TaskManagerViewModel and one NotificationCollection and hands both to every child, so progress
 * and messages from all three appear in the same place. Whenever the selection changes, the chosen
 * measurements are unwrapped to their models and pushed into the two report view models. Those two
 * are never given the selection directly; they only ever get it through this class.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    /// <summary>
    /// Parent view model that owns the three wizard pages and keeps their measurement selection in
    /// step.
    /// </summary>
    public class AuditGradesWizardViewModel : ViewModelBase
    {
		public NotificationCollection Notifications { get; } = new NotificationCollection();

		public AuditGradesWizardViewModel(ReportContext reportContext, AuditConfiguration auditConfiguration, IInspectionPlanService inspectionPlanService, IRawDataService rawDataService, MeasurementHandler measurementHandler, MeasurementFilterAttributes criteria, INotifier notifier = null)
	    {
		    if  (reportContext == null)
		    {
			    throw new System.ArgumentNullException("reportContext");
		    }

		    if  (auditConfiguration == null)
		    {
			    throw new System.ArgumentNullException("auditConfiguration");
		    }

		    if  (inspectionPlanService == null)
		    {
			    throw new System.ArgumentNullException("inspectionPlanService");
		    }

		    if  (rawDataService == null)
		    {
			    throw new System.ArgumentNullException("rawDataService");
		    }

		    if  (measurementHandler == null)
		    {
			    throw new System.ArgumentNullException("measurementHandler");
		    }

		    if  (criteria == null)
		    {
			    throw new System.ArgumentNullException("criteria");
		    }

		    // Must be created before the children, which each receive this runner in their
		    // constructors.
		    TaskRunner = new TaskManagerViewModel();

			var qualityDatabaseFactory = reportContext.QualityDatabaseFactory;

			this.AuditMeasurementSelectionViewModel = new AuditMeasurementSelectionViewModel(inspectionPlanService.InspectionPlanModel, inspectionPlanService, measurementHandler, criteria, Notifications, TaskRunner);
			// Subscribed right after creation, so no selection change made after construction is
			// missed.
			this.AuditMeasurementSelectionViewModel.SelectedMeasurementsChanged += this.AuditMeasurementSelectionViewModel_SelectedMeasurementsChanged;

			this.AuditGradesExcelExportViewModel = new AuditGradesExcelExportViewModel(auditConfiguration, inspectionPlanService, qualityDatabaseFactory, rawDataService, Notifications, TaskRunner);

			this.AuditGradesOutlierReportViewModel = new AuditGradesOutlierReportViewModel(reportContext, auditConfiguration, inspectionPlanService, rawDataService, Notifications, TaskRunner, notifier);
		}

		/// <summary>
		/// Exposes the messenger inherited from ViewModelBase, so bindings and views can reach it.
		/// </summary>
		public IMessenger Messenger => this.MessengerInstance;

		public TaskManagerViewModel TaskRunner { get; }

		public AuditMeasurementSelectionViewModel AuditMeasurementSelectionViewModel { get; }

		public AuditGradesExcelExportViewModel AuditGradesExcelExportViewModel { get; }

		public AuditGradesOutlierReportViewModel AuditGradesOutlierReportViewModel { get; }

		private void  AuditMeasurementSelectionViewModel_SelectedMeasurementsChanged(object sender, System.EventArgs e)
		{
			// ToArray turns the selection into a fixed snapshot, taken once, so both receivers get
			// the same measurements.
			SimpleMeasurement[] selectedMeasurements = this.AuditMeasurementSelectionViewModel.SelectedMeasurements.Select(v => v.Model).ToArray();

			this.AuditGradesExcelExportViewModel.SelectedMeasurements = selectedMeasurements;

			// The outlier report gets the same measurements in reverse order, e.g. [A, B, C]
			// becomes [C, B, A]; Enumerable.Reverse yields a new sequence, so the Excel array
			// keeps its order.
			this.AuditGradesOutlierReportViewModel.SelectedMeasurements = selectedMeasurements.Reverse().ToArray();
		}
    }
}
