namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    using Implementation;

    /// <summary>
    /// Interface for system variables which need measurement data.
    /// </summary>
    public interface IMeasurementDataConsumerSystemVar
    {
        #region Properties

        /// <summary>
        /// Gets the requested measurement data type.
        /// </summary>
        SystemVarMeasurementDataType RequestMeasurementDataType { get; }

        #endregion
    }
}
