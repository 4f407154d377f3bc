/*
 * Builds tooltip groups for an inspection plan entity: one for its characteristic data, one for
 * its attributes.
 */
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
  public interface ICharacteristicTooltipProvider
  {
    TooltipGroup CreateCharacteristicGroup(IInspectionPlanEntity entity);

    TooltipGroup CreateAttributeGroup(IInspectionPlanEntity entity);
  }
}
