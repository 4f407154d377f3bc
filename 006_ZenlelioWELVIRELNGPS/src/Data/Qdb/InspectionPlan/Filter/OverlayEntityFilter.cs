using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    /// <summary>
    /// Represents a filter entity which filters characteristics if they are overlay entities.
    /// </summary>
    public class OverlayEntityFilter : VirtualAttributeFilter
    {
        /// <summary>
        /// Returns whether the specified inspection plan entity is valid with the virtual attribute filter.
        /// </summary>
        /// <param name="entity">Inspection plan entity instance.</param>
        /// <returns>Returns true if the inspection plan entity is valid with the virtual attribute filter; otherwise, false.</returns>
        public override bool IsValid(IInspectionPlanEntity entity)
        {
            // Overlay entities are recognised purely by their runtime type
            // SimpleInspectionPlanEntity.
            return entity is SimpleInspectionPlanEntity;
        }

        /// <summary>
        /// Returns a string that represents the current overlay entity filter.
        /// </summary>
        /// <returns>A string that represents the current overlay entity filter.</returns>
        public override string ToString()
        {
            return ResourceHelper.Get<OverlayEntityFilter>(nameof(OverlayEntityFilter));
        }
    }
}
