using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider
{
  /// <summary>
  /// Source of the grouped key figure values for the active page and of the weight per
  /// characteristic, where a null weight means no weight is defined.
  /// </summary>
  public interface IValuesProvider
  {
    /// <summary>
    /// Gets all <see cref="KpiValueGroup"/> for the active page.
    /// </summary>
    List<KpiValueGroup> GetGroupedValues();

    /// <summary>
    /// Gets the weight of a specific characteristic.
    /// </summary>
    int? GetWeight(IInspectionPlanEntity characteristic);
  }
}
