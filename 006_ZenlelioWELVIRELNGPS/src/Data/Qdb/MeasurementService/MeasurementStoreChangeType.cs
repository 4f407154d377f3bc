/*
 * Kinds of change to a measurement store: created, removed, changed, reverted and committed.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    public enum MeasurementStoreChangeType
    {
        MeasurementCreated,
        MeasurementRemoved,
        MeasurementChanged,
        Reverted,
        Committed
    }
}
