/*
 * Contract that takes a list of KPI value groups and returns a modified list of them.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValueModifier
{
  public interface IValueModificator
  {
    List<KpiValueGroup> ModifyValues(List<KpiValueGroup> input);
  }
}
