namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Identification how to order measurements
    /// </summary>
    public enum GroupingType : byte
    {
        /// <summary>
        /// No grouping
        /// </summary>
        None,

        /// <summary>
        /// Order by order
        /// </summary>
        Order,

        /// <summary>
        /// Order by attribute
        /// </summary>
        Attribute,

        /// <summary>
        /// Order by primary measurement key.
        /// </summary>
        PrimaryMeasurementKey
    }
}
