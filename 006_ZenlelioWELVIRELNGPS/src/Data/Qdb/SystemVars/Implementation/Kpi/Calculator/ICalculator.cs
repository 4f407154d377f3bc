/*
 * Contract that turns an inspection plan entity and its nullable values into one optional number.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Calculator
{
  public interface ICalculator
  {
    double? ComputeValue(IInspectionPlanEntity entity, IEnumerable<double?> values);
  }
}
