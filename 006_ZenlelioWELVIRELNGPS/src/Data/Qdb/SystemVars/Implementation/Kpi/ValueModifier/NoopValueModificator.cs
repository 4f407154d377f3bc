/*
 * Passes the value groups through unchanged, returning the same list instance it received.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValueModifier
{
    public class NoopValueModificator  : IValueModificator
    {
        public List<KpiValueGroup> ModifyValues(List<KpiValueGroup> input)
        {
            return input;
        }
    }
}
