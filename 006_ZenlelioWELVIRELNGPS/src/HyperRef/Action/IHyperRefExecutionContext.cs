using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  /// <summary>
  /// Describes an execution context providing common resources for <see cref="HyperRefAction"/>s.
  /// </summary>
  public interface IHyperRefExecutionContext
  {
    /// <summary>
    /// Provides the element, from which execution has been triggered.
    /// </summary>
    Zenlelio.WELVIREL.NGPS.Element.Element OwnerElement { get; }

    /// <summary>
    /// Provides whole <see cref="Page"/> object, where <see cref="OwnerElement"/> resides.
    /// </summary>
    Page Page { get; }
    /// <summary>
    /// Provides whole <see cref="Report"/> object, which the <see cref="OwnerElement"/> is a part of.
    /// </summary>
    Report Report { get; }
    /// <summary>
    /// Provides messenger required for localized messages sending.
    /// </summary>
    IMessenger Messenger { get; }
    /// <summary>
    /// Provides selection highlighter (like who is currently selected).
    /// </summary>
    SelectionHighlighter SelectionHighlighter { get; }
  }
}
