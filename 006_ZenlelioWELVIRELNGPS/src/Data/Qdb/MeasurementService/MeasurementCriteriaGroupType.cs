namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// Indicator, how to group multiple measurements
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum MeasurementCriteriaGroupType
    {
        /// <summary>
        /// No grouping defined, inherit grouping from parent layer (start page).
        /// </summary>
        None,

        /// <summary>
        /// group all selected measurements into one visible grouped measurement.
        /// </summary>
        Grouped,

        /// <summary>
        /// separate all selected measurements into their own measurement containers.
        /// </summary>
        Separated,

        /// <summary>
        /// separate all selected measurements into their own measurement containers, but do not
        /// create gaps for missing measurements
        /// </summary>
        SeparatedNoGaps
    }
}
