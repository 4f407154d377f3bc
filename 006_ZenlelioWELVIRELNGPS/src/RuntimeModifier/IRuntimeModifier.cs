using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.RuntimeModifier
{
  /// <summary>
  /// Describes an object implementing the service to e.g. apply runtime modifiers.
  /// </summary>
  public interface IRuntimeModifier
  {
    /// <summary>
    /// Applies the runtime modifier to the specified element.
    /// </summary>
    /// <param name="element">Provides the element to apply to.</param>
    /// <param name="messenger">Provides the messenger for the current element.</param>
    void ApplyContext(Element.Element element,IMessenger messenger);
  }

  /// <summary>
  /// Describes a provider for e.g. runtime modifier.
  /// </summary>
  public interface IRuntimeModifierProvider
  {
    /// <summary>
    /// Creates/Provides the <see cref="IRuntimeModifier"/> service instance from the specified <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Provides the element from which the service shall be returned.</param>
    /// <param name="messenger">Provides the Messenger which the runtime modifier shall use to show messages.</param>
    INotifyPropertyChanged GetRuntimeModifier(Element.Element element, PiWeb.UI.Messaging.IMessenger messenger);
  }
}
