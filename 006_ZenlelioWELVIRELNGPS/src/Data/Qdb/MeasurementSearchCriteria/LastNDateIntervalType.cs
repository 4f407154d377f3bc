namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// The type of interval for the <see cref="LastNMeasurements"/>
    /// Weeks is handled as 7 days
    /// Months is handled as 30 days
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum LastNDateIntervalType
    {
        #region Enums

        /// <summary>
        /// The weeks interval type.
        /// Weeks is handled as 7 days
        /// </summary>
        Weeks,

        /// <summary>
        /// The minutes interval type.
        /// </summary>
        Minutes,

        /// <summary>
        /// The hours interval type.
        /// </summary>
        Hours,

        /// <summary>
        /// The days interval type.
        /// </summary>
        Days,

        /// <summary>
        /// The months interval type.
        /// Months is handled as 30 days
        /// </summary>
        Months

        #endregion
    }
}
