/*
 * Two geometry index kinds, GCI and GSI, without the GPI found in KpiType.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi
{
    public enum GeometryIndexType
    {
        GCI,
        GSI
    }
}
