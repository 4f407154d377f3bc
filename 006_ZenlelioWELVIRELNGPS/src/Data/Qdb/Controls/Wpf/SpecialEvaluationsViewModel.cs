/*
 * Specializes the special evaluations base view model for search criteria descriptions. It adds no
 * state or behaviour of its own. The constructor forwards the model, services and settings to the
 * base. The base takes the quality database factory before the inspection plan service, the
 * reverse of this constructor's parameter order.
 */
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf
{
	public class SpecialEvaluationsViewModel : SpecialEvaluationsViewModelBase<SearchCriteriaDescription>
	{
		/// <summary>
		/// The parameters are forwarded unchanged. Only the first two services swap places to match
		/// the base constructor's order.
		/// </summary>
		public SpecialEvaluationsViewModel( SearchCriteriaDescription model, IInspectionPlanService inspectionPlanService, IQualityDatabaseFactory qualityDatabaseFactory, IPageSelectionService pageSelectionService, ICategorySelectionService categorySelectionService, IMeasurementService measurementService, IMeasurementAccessService measurementAccessService, IAuditGradesService auditGradesService, QdbSelectionControlSettings settings )
			: base( model, qualityDatabaseFactory, inspectionPlanService, pageSelectionService, categorySelectionService, measurementService, measurementAccessService, auditGradesService, settings )
		{
		}
	}
}
