namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Type of ordering for measurements
    /// </summary>
    public enum MeasurementViewOrder
    {
        /// <summary>
        /// No order
        /// </summary>
        None,

        /// <summary>
        /// Order by time
        /// </summary>
        Time,

        /// <summary>
        /// Order by attribute
        /// </summary>
        Attribute
    }
}
