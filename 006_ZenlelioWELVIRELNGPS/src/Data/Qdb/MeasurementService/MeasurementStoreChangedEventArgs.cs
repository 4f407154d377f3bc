using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// Arguments for measurement store changed event.
  /// </summary>
  public class MeasurementStoreChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementStoreChangedEventArgs"/> class.
    /// </summary>
    /// <param name="changeType">Change type.</param>
    public MeasurementStoreChangedEventArgs(MeasurementStoreChangeType changeType)
    {
      // Fixed at construction. The store raises one instance per operation, for example Reverted
      // or Committed.
      ChangeType = changeType;
    }

    /// <summary>
    /// Gets the change.
    /// </summary>
    public MeasurementStoreChangeType ChangeType { get; }
  }
}
