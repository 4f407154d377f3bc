/*
 * Specialises the measurement selection base view model for a SearchCriteriaDescription model and
 * adds nothing of its own.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    public class MeasurementSelectionViewModel : MeasurementSelectionViewModelBase<SearchCriteriaDescription>
    {
        #region Constructors and Destructors

        /// <summary>
        /// All arguments pass unchanged to the base. When omitted, settings is null, value
        /// attributes are off, the aggregation interval attribute is visible and selection order is
        /// considered.
        /// </summary>
        public MeasurementSelectionViewModel(SearchCriteriaDescription model, AbstractInspectionPlanModel inspectionPlanModel, IMeasurementAccessService measurementAccessService, QdbSelectionControlSettings settings = null, bool valueAttributesSupported = false, bool aggregationIntervalAttributeVisible = true, bool considerSelectionOrder = true)
            : base(model, inspectionPlanModel, measurementAccessService, settings, valueAttributesSupported, aggregationIntervalAttributeVisible, considerSelectionOrder)
        {
        }

        #endregion
    }
}
