/*
 * Pairs one group's reduced KPI result with that group's data source.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Workflow
{
    public class GroupResult<T>
    {
        public object DataSource;
        public T Value;
    }
}
