namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  /// <summary>
  /// This hyper-ref action type is related to measurements.
  /// </summary>
  public enum EditMeasurementHyperRefActionType
  {
    /// <summary>
    /// Blocking, approving and deleting act on the last measurement only.
    /// </summary>
    BlockLastMeasurement,
    ApproveLastMeasurement,
    DeleteLastMeasurement,
    EditMeasurements
  }
}
