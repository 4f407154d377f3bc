/*
 * Adds the AMS config mode for aggregated measurements on top of the shared aggregation settings
 * view model. The mode lives on the proxy model. Every mode except Overwrite counts as inheriting
 * the settings.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AmsAggregationMeasurementsViewModel : AggregationMeasurementsViewModelBase<AmsSearchCriteriaDescriptionProxy>
    {
        public AmsAggregationMeasurementsViewModel(AmsSearchCriteriaDescriptionProxy model, AbstractInspectionPlanModel inspectionPlanModel) : base(model, inspectionPlanModel)
        {
        }

        public AmsConfigMode AggregatedMeasurementsConfigMode
        {
            get
            {
                return Model.AggregatedMeasurementsConfigMode;
            }
            set
            {
                if (value.Equals(Model.AggregatedMeasurementsConfigMode))
                {
                    return;
                }

                Model.AggregatedMeasurementsConfigMode = value;
                // An empty property name refreshes every binding, because the mode also changes
                // IsInheritingAggregationMeasurementsSettings. The change is then broadcast with
                // this as sender.
                RaisePropertyChanged(string.Empty);
                Model.RaiseChanged(this);
            }
        }

        public override bool IsInheritingAggregationMeasurementsSettings
        {
            get
            {
                return Model.AggregatedMeasurementsConfigMode != AmsConfigMode.Overwrite;
            }
        }
    }
}
