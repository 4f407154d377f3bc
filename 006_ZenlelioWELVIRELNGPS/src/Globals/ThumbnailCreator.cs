namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Describes an image creator requiring a thumbnail context.
  /// </summary>
  /// <typeparam name="T">Provides concrete thumbnail context used in concrete application.</typeparam>
  public delegate Element.MemoryEfficientImage ThumbnailCreator<in T>(
    T thumbnailContext);
}
