using System;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
  /// <summary>
  /// Describes a layout definition which can be used to create a layout handler.
  /// </summary>
  public interface ILayoutDefinition
  {
    /// <summary>
    /// The event which is invoked when a property is changed (Shall be connected to properties which can change the layout in projects).
    /// The LayoutProvider is connected to this event.
    /// </summary>
    event PropertyChangedEventHandler Changed;

    /// <summary>
    /// Provides the <see cref="Type"/> if the <see cref="LayoutHandler"/> instance.
    /// </summary>
    Type LayoutType { get; }

    /// <summary>
    /// Provides a displayname for this kind of layout.
    /// Shall be referenced in ressource files.
    /// </summary>
    string DisplayName { get; }
  }
}
