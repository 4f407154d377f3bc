/*
 * Offers a single pin toggle for the selected elements. On selection change, the entry is hidden
 * for page parts. It is checked when any selected element is pinned and enabled when any is
 * pinnable. A click flips the check and writes it to every selected element inside undo
 * notifications.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
  public class ElementAppearancePopupMenu : PopupMenu
  {
    public ElementAppearancePopupMenu()
    {
      _PinnedBarItem = new MenuItem
      {
        Header = ResourceHelper.Get<ElementAppearancePopupMenu>("_PinnedBarItem.Text"),
        Icon = ImageHelper.GetIcon(Icons16.pin_blue)
      };
      _PinnedBarItem.Click += PinnedBarItem_Click;

      MenuItems.Add(_PinnedBarItem);
    }

    protected override void EditObjectsChanged()
    {
      base.EditObjectsChanged();

      // With no element selected, the entry keeps its state from the previous selection.
      if (EditObject != null)
      {
        _PinnedBarItem.Visibility = Visibility.Visible;
        if (EditObject is PagePart)
        {
          // Page parts hide the entry; it is shown again for the next other selection.
          _PinnedBarItem.Visibility = Visibility.Collapsed;
        }

        // Example: with two selected elements of which one is pinned, the entry is checked; a
        // click then unpins both.
        _PinnedBarItem.IsChecked = EditObjects.Any(element => element.Pinned);
        _PinnedBarItem.IsEnabled = EditObjects.Any(element => element.IsPinnable);
      }
    }

    protected void PinnedBarItem_Click(object sender, RoutedEventArgs e)
    {
      NotifyPreAction(_PinnedBarItem.Header as string, UndoRedoHint.SingleElements);

      _PinnedBarItem.IsChecked = !_PinnedBarItem.IsChecked;
      // The new value is assigned to every selected element, not only the pinnable ones.
      foreach (var element in EditObjects)
      {
        element.Pinned = _PinnedBarItem.IsChecked;
      }

      NotifyPostAction(_PinnedBarItem.Header as string, true);

      e.Handled = true;
    }

    private MenuItem _PinnedBarItem;
  }
}
