/*
 * Binds the shared aggregation settings view model to the plain search criteria description and
 * adds no behavior of its own.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AggregationMeasurementsViewModel : AggregationMeasurementsViewModelBase<SearchCriteriaDescription>
    {
        public AggregationMeasurementsViewModel(SearchCriteriaDescription model, AbstractInspectionPlanModel inspectionPlanModel) : base(model, inspectionPlanModel)
        {
        }
    }
}
