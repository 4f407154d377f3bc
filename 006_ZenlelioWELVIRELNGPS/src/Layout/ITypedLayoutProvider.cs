namespace Zenlelio.WELVIREL.NGPS.Layout
{
  /// <summary>
  /// Describes an object providing a layout of concrete type for a container element.
  /// </summary>
  public interface ITypedLayoutProvider
  {
    /// <summary>
    /// Provides a layout of the specified type for the specified ILayoutContainer.
    /// </summary>
    TLayout CreateLayout<TLayout>(ILayoutContainer container, LayoutDefinition<TLayout> layoutDefinition)
      where TLayout : LayoutHandler;
  }
}
