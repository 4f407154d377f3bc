/*
 * A contract that tells whether a page has audit plots and opens the audit grades wizard for a
 * measurement handler and filter.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Controls {
	public interface IAuditGradesService {
		bool HasAuditPlotsOnPage(Page page);

		void ShowAuditGradesWizard(MeasurementHandler measurementHandler, MeasurementFilterAttributes filter);
	}
}
