/*
 * Extends measurement selection for AMS search criteria with two config modes, one for the search
 * strategy and one for individual measurements. The modes are held locally and written back to the
 * proxy model in Save. Either setter triggers a full Save, so base state, proxy modes and bindings
 * stay in step. A mode other than Overwrite reports the matching setting as inherited.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AmsMeasurementSelectionViewModel : MeasurementSelectionViewModelBase<AmsSearchCriteriaDescriptionProxy>
    {
        private AmsConfigMode _IndividualSelectionAmsConfigMode;
        private AmsConfigMode _SearchStrategyAmsConfigMode;

        public AmsMeasurementSelectionViewModel(AmsSearchCriteriaDescriptionProxy model, AbstractInspectionPlanModel inspectionPlanModel,
            IMeasurementAccessService measurementAccessService, QdbSelectionControlSettings settings, bool considerSelectionOrder = true)
            : base(model, inspectionPlanModel, measurementAccessService, settings, true, false, considerSelectionOrder)
        {
            // Both modes are captured from the proxy at construction and are only written back
            // through Save.
            _SearchStrategyAmsConfigMode = model.MeasurementRangeConfigMode;
            _IndividualSelectionAmsConfigMode = model.SingleMeasurementsConfigMode;
        }

        public override bool CanOverrideSettings
        {
            get
            {
                return true;
            }
        }

        public AmsConfigMode IndividualSelectionAmsConfigMode
        {
            get
            {
                return _IndividualSelectionAmsConfigMode;
            }
            set
            {
                // Reassigning the current mode returns early, so no Save or broadcast happens.
                if (value.Equals(_IndividualSelectionAmsConfigMode))
                {
                    return;
                }

                _IndividualSelectionAmsConfigMode = value;
                RaisePropertyChanged(nameof(IndividualSelectionAmsConfigMode));
                Save();
            }
        }

        public override bool IsInheritingIndividualMeasurements
        {
            get
            {
                return _IndividualSelectionAmsConfigMode != AmsConfigMode.Overwrite;
            }
        }

        public override bool IsInheritingSearchStrategy
        {
            get
            {
                return _SearchStrategyAmsConfigMode != AmsConfigMode.Overwrite;
            }
        }

        public AmsConfigMode SearchStrategyAmsConfigMode
        {
            get
            {
                return _SearchStrategyAmsConfigMode;
            }
            set
            {
                if (value.Equals(_SearchStrategyAmsConfigMode))
                {
                    return;
                }

                _SearchStrategyAmsConfigMode = value;
                RaisePropertyChanged(nameof(SearchStrategyAmsConfigMode));
                Save();
            }
        }

        protected override List<AttributeConditionDescription> GetFilterConditions()
        {
            // Union yields the AMS conditions from the editor first, then the base conditions not
            // already present under default equality.
            var amsConditions = FilterConditionEditorViewModel.Model.Collection.OfType<AmsAttributeConditionDescription>();
            var baseConditions = base.GetFilterConditions();
            return amsConditions.Union(baseConditions).Distinct().ToList();
        }

        protected override IEnumerable<AttributeConditionDescription> CreateMissingPinnedConditions()
        {
            // Pinned conditions created by the base class are wrapped as AMS conditions so they
            // fit the proxy model.
            return base.CreateMissingPinnedConditions().Select(c => new AmsAttributeConditionDescription(c));
        }

        protected override void Save(bool broadcastChange = true)
        {
            // The base save runs without broadcasting, so a single RaiseChanged follows only after
            // the config modes are written and the base state is reloaded from the model.
            base.Save(false);
            Model.MeasurementRangeConfigMode = _SearchStrategyAmsConfigMode;
            Model.SingleMeasurementsConfigMode = _IndividualSelectionAmsConfigMode;
            LoadBase(Model);
            if (broadcastChange)
            {
                Model.RaiseChanged(this);
            }

            // Refreshes every binding, because the inheritance flags depend on the modes that were
            // just saved.
            RaisePropertyChanged(string.Empty);
        }
    }
}
