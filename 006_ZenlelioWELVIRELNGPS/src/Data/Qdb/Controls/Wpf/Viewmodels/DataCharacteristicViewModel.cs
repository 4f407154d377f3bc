/*
 * A characteristic view model that keeps the underlying DataCharacteristic and a calculated flag
 * next to what the base CharacteristicViewModel holds; the base receives the entity, the plan and
 * a constant true.
 */
using JetBrains.Annotations;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using PiWeb.Api.DataService.Rest;
    using PiWeb.InspectionPlan;

    public class DataCharacteristicViewModel : CharacteristicViewModel
    {
        public DataCharacteristicViewModel([NotNull] IInspectionPlanEntity entity, [NotNull] DataCharacteristic model, [NotNull] AbstractInspectionPlanModel inspectionPlan, bool isCalculated = false)
            : base(entity, inspectionPlan, true)
        {
            DataCharacteristic = model;
            // Defaults to false and can only be set through the constructor.
            IsCalculated = isCalculated;
        }

        public DataCharacteristic DataCharacteristic { get; }
        public bool IsCalculated { get; }
    }
}
