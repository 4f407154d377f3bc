using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
  /// <summary>
  /// Describes an object providing a custom layout for a container element.
  /// </summary>
  public interface ILayoutProvider
  {
    /// <summary>
    /// Provides a custom layout for the specified ILayoutContainer.
    /// </summary>
    LayoutHandler CreateLayout(ILayoutContainer container, ILayoutDefinition layoutDefinition);
  }
}
