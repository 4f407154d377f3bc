namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Collects all available image extensions.
  /// </summary>
  public enum ImageFileFormat
  {
    /// <summary>
    /// Unknown is last here, unlike in SelritraImageType, so the two enums cannot be cast into each
    /// other.
    /// </summary>
    Png,
    Jpeg,
    Unknown
  }
}
