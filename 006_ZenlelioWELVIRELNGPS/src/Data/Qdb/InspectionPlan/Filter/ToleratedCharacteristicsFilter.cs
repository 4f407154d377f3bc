using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    /// <summary>
    /// Represents a filter entity which filters characteristics if they are toleranced.
    /// </summary>
    public class ToleratedCharacteristicsFilter : VirtualAttributeFilter
    {
        /// <summary>
        /// Returns whether the specified inspection plan entity is valid with the virtual attribute filter.
        /// </summary>
        /// <param name="entity">Inspection plan entity instance.</param>
        /// <returns>Returns true if the inspection plan entity is valid with the virtual attribute filter; otherwise, false.</returns>
        public override bool IsValid(IInspectionPlanEntity entity)
        {
            // Only characteristics bounded on both sides qualify; an empty tolerance or a
            // one-sided tolerance is rejected.
            var tolerance = entity.GetTolerances();
            return !tolerance.IsPartiallyUnbounded && !tolerance.IsEmpty;
        }

        /// <summary>
        /// Returns a string that represents the current toleranced characteristics filter.
        /// </summary>
        /// <returns>A string that represents the current toleranced characteristics filter.</returns>
        public override string ToString()
        {
            return ResourceHelper.Get<ToleratedCharacteristicsFilter>(nameof(ToleratedCharacteristicsFilter));
        }
    }
}
