namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    /// <summary>
    /// The type of interval for the <see cref="DateSearchCriteriaDescription"/>
    /// </summary>
    public enum DateIntervalType
    {
        #region Enums

        /// <summary>
        /// The today interval type.
        /// </summary>
        Today,

        /// <summary>
        /// The yesterday interval type.
        /// </summary>
        Yesterday,

        /// <summary>
        /// Interval for the day before yesterday. New values go at the end, because values that are
        /// already stored depend on their position.
        /// </summary>
        TheDayBeforeYesterday,

        /// <summary>
        /// The this week interval type.
        /// </summary>
        ThisWeek,

        /// <summary>
        /// The last week interval type.
        /// </summary>
        LastWeek,

        /// <summary>
        /// The this month interval type.
        /// </summary>
        ThisMonth,

        /// <summary>
        /// The last month interval type.
        /// </summary>
        LastMonth

        #endregion
    }
}
