/*
 * Holds the measurement data type hint that ReportHintAttribute stores in a system variable's Tag.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    public class SystemVarReportHintsContainer
    {
        public SystemVarMeasurementDataType MeasurementDataType { get; set; }
    }
}
