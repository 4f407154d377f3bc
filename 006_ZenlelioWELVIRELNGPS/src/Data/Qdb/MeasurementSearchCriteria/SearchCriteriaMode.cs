namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// Mode for searching criteria.
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum SearchCriteriaMode
    {
        /// <summary>
        /// Uses <see cref="PerPageSearchCriterionTemplate"/> or if not static.
        /// </summary>
        UsePerPageSearchCriteria,

        /// <summary>
        /// Use <see cref="GlobalSearchCriterionTemplate"/>
        /// </summary>
        UseGlobalSearchCriteriaOnly
    }
}
