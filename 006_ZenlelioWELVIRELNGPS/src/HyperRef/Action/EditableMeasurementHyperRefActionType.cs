namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  /// <summary>
  /// Available types for editing a measurement.
  /// </summary>
  public enum EditableMeasurementHyperRefActionType
  {
    /// <summary>
    /// Edit actions, first to create a new measurement, then to revert or commit and to move
    /// between measurements.
    /// </summary>
    CreateNewMeasurement,
    /// <summary>
    /// Creates a new measurement and combines it with the current value of the selected measurement attribute and working configuration.
    /// </summary>
    CreateNewMeasurementWithInitalAttributes,
    RevertChanges,
    Commit,
    NextMeasurement,
    PreviousMeasurement,
    FirstMeasurement,
    LastMeasurement
  }
}
