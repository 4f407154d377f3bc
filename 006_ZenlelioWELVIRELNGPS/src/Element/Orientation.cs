using System;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Defines whether an item should display the data vertically or horizontally.
  /// </summary>
  [Serializable]
  public enum Orientation
  {
    /// <summary>
    /// Horizontal is 0 and the default for an uninitialized value.
    /// </summary>
    Horizontal,
    Vertical
  }
}
