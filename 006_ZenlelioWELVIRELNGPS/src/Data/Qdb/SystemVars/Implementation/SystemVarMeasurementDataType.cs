namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    /// <summary>
    /// Type of needed measurement data.
    /// </summary>
    public enum SystemVarMeasurementDataType
    {
        /// <summary>
        /// Measurement data a system variable needs. MeasurementValuesIfFiltered asks for values
        /// only when a filter applies.
        /// </summary>
        None,
        Measurements,
        MeasurementValues,
        MeasurementValuesIfFiltered
    }
}
