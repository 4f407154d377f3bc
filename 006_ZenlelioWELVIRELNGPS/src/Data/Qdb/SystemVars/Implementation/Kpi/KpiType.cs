namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// A <see cref="KpiType"/> defines which kpi will be calculated.
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum KpiType
    {
        /// <summary>
        /// The geometry capability index
        /// </summary>
        GCI,
        /// <summary>
        /// The geometry stability index
        /// </summary>
        GSI,
        /// <summary>
        /// The geometry process index
        /// </summary>
        GPI
    }
}
