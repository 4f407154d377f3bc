using System.Windows;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
	/// <summary>
	/// Describes an object managing the sizes of child elements.
	/// </summary>
	public interface ILayout
	{
    /// <summary>
    /// Provides the exact size an layout container besed rectangle.
    /// </summary>
	  UnitRect LayoutRect { get; }

    /// <summary>
    /// Invalidates the layout, updating the layout rect and causing <see cref="PerformLayout"/> to be called next time
    /// performing a measure.
    /// </summary>
    void InvalidateLayout();

    /// <summary>
    /// Invoked to update the layout sizes burden on this instance. Reset all actions in <see cref="InvalidateLayout"/>
    /// method.
    /// </summary>
    void PerformLayout();
	}

  /// <summary>
  /// Describes a container element performing custom layouting on its child elements.
  /// </summary>
  public interface ILayoutContainer : IElementCollection
  {
    /// <summary>
    /// Calculates the resulting layout rect.
    /// </summary>
    /// <returns>The new layout rect</returns>
    Rect CalculateLayoutRect();

    /// <summary>
    /// Invoked just before performing the layout (<see cref="ILayout.PerformLayout"/>).
    /// </summary>
    void PrePerformLayout();

    /// <summary>
    /// Invoked just after performing the layout (<see cref="ILayout.PerformLayout"/>).
    /// </summary>
    void PostPerformLayout();
  }
}
