namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    /// <summary>
    /// Search strategy for measurements.
    /// </summary>
    public enum MeasurementSearchStrategy
    {
        /// <summary>
        /// Inherit from more general layer, i.e. pages inherit from the start/master page.
        /// </summary>
        Unspecified,

        /// <summary>
        /// N latest measurements. 
        /// </summary>
        LastN,

        /// <summary>
        /// Take all measurements for a date range.
        /// </summary>
        ByDate,

        /// <summary>
        /// Filter by attribute. In case of database connection this is used to reduce the data stream.
        /// </summary>
        ByAttribute,

        /// <summary>
        /// Search for specific measurement, i.e. all pages will display the same measurements inside a dashboard layout.
        /// </summary>
        Specific
    }
}
