namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  /// <summary>
  /// All is 0 and the default filter for tooltip shapes.
  /// </summary>
  public enum ToolTipShapesFilterType
  {
    All,
    OnlyMeasurementID,
    /// <summary>Only the shapes of the segment nearest to the pointer.</summary>
    NearestSegment
  }
}
