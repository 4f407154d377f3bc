/*
 * Gives a report its audit grades features: it tells whether a page holds audit plot elements, and
 * it opens the audit grades wizard with the report's audit configuration, inspection plan service
 * and raw data service. The report and both services must not be null.
 */
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.Audit.Views;
using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    public class AuditGradesService : IAuditGradesService
    {
        private readonly Report _Report;
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IRawDataService _RawDataService;

        public AuditGradesService(Report report, IInspectionPlanService inspectionPlanService, IRawDataService rawDataService)
        {
            _Report = report ?? throw new ArgumentNullException(nameof(report));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
        }

        /// <summary>
        /// A configuration counts as valid only if it exists and holds at least one entry.
        /// </summary>
        private bool IsAuditConfigurationValid()
        {
            var auditConfiguration = AuditConfiguration.GetConfiguration(_Report);
            return auditConfiguration != null && auditConfiguration.Count > 0;
        }

        public bool HasAuditPlotsOnPage(Page page)
        {
            // Without a valid configuration, a page is reported as having no audit plots even if
            // audit elements are on it.
            if (!IsAuditConfigurationValid())
                return false;

            // Otherwise check whether one or more audit plots are used on the page
            var auditPlotElement = page.FindAll(true).FirstOrDefault(e => e is AuditPatchWorkElement || e is AuditTableElement || e is AuditTrendElement);
            return auditPlotElement != null;
        }

        /// <summary>
        /// The configuration is passed to the wizard without the validity check. ShowDialog opens
        /// the window modally and blocks until it is closed.
        /// </summary>
        public void ShowAuditGradesWizard(MeasurementHandler measurementHandler, MeasurementFilterAttributes filter)
        {
            var auditConfiguration = AuditConfiguration.GetConfiguration(_Report);
            var ctx = new AuditGradesWizardViewModel(_Report.Context, auditConfiguration, _InspectionPlanService, _RawDataService, measurementHandler, filter);
            var wnd = new AuditGradesWizardWindow { DataContext = ctx };

            wnd.ShowDialog();
        }
    }
}
