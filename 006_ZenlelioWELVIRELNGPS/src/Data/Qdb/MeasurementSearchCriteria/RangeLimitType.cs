namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    /// <summary>
    /// The inclusive mode for <see cref="RangeLimit"/>.
    /// </summary>
    public enum RangeLimitType
    {
        #region Enums

        /// <summary>
        /// Exclusive, i.e. the set limit is not to be included.
        /// </summary>
        Exclusive,

        /// <summary>
        /// Inclusive, i.e. the set limit is to be included.
        /// </summary>
        Inclusive

        #endregion
    }
}
