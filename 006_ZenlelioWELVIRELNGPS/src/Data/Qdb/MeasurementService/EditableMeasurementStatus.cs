namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Edit status of a measurement
    /// </summary>
    public enum EditableMeasurementStatus
    {
        #region Enums

        /// <summary>
        /// Measurement has changed (a characteristic has been added, removed or changed)
        /// </summary>
        Changed,

        /// <summary>
        /// Measurement unchanged
        /// </summary>
        UnChanged

        #endregion
    }
}
