/*
 * Popup menu offering four z-order moves and a tab-order editor for the elements being edited. On
 * every change of the edited objects it enables the z-order items from the single edit object's
 * position among its container's children, hides all of them when any selected element is a page
 * part, and shows the tab-order item only for a tab-stop interactive element on a page. Each
 * z-order click moves every selected element between a pre-action and a post-action notification
 * that carry the parent container undo hint. The tab-order item opens a modal editor under a
 * whole-page hint and reports success only when the dialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{

    public class ZOrderPopupMenu : Controls.PopupMenu
    {

        #region Constructor

        public ZOrderPopupMenu()
        {
            // The menu's Name comes from localized resources, like every item header.
            Name  = ResourceHelper.Get<ZOrderPopupMenu>("ZOrderPopupMenu.Menu.Text");

            // create elements
            _BringToFrontBarItem = new MenuItem()
            {
                Header = ResourceHelper.Get<ZOrderPopupMenu>("_BringToFrontBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.object_position_bring_front),
            };
            _BringToFrontBarItem.Click += BringToFrontBarItem_Click;
            // Automation ids give UI automation a fixed handle on each item, whatever the
            // localized header text is.
            AutomationProperties.SetAutomationId(_BringToFrontBarItem, "_BringToFrontBarItem");

            _SendToBackBarItem = new MenuItem()
            {
                Header = ResourceHelper.Get<ZOrderPopupMenu>("_SendToBackBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.object_position_send_back),
            };
            _SendToBackBarItem.Click += SendToBackBarItem_Click;
            AutomationProperties.SetAutomationId(_SendToBackBarItem, "_SendToBackBarItem");

            _EditTabOrderMenuItem = new MenuItem()
            {
                Header = ResourceHelper.Get<ZOrderPopupMenu>("_EditTabOrderMenuItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.form_items),
            };
            _EditTabOrderMenuItem.Click += EditTabOrderMenuItem_Click;
            AutomationProperties.SetAutomationId(_EditTabOrderMenuItem, "_EditTabOrderMenuItem");

            _SendBackwardToolStripMenuItem = new MenuItem()
            {
                Header = ResourceHelper.Get<ZOrderPopupMenu>("_SendBackwardToolStripMenuItem.Text"),
            };
            _SendBackwardToolStripMenuItem.Click += SendBackwardToolStripMenuItem_Click;
            AutomationProperties.SetAutomationId(_SendBackwardToolStripMenuItem, "_SendBackwardToolStripMenuItem");

            _BringForwardToolStripMenuItem = new MenuItem()
            {
                Header = ResourceHelper.Get<ZOrderPopupMenu>("_BringForwardToolStripMenuItem.Text"),
            };
            _BringForwardToolStripMenuItem.Click += BringForwardToolStripMenuItem_Click;
            AutomationProperties.SetAutomationId(_BringForwardToolStripMenuItem, "_BringForwardToolStripMenuItem");

            // Display order is front, forward, backward, back, then tab order, which differs from
            // creation order.
            MenuItems.Add(_BringToFrontBarItem);
            MenuItems.Add(_BringForwardToolStripMenuItem);
            MenuItems.Add(_SendBackwardToolStripMenuItem);
            MenuItems.Add(_SendToBackBarItem);
            MenuItems.Add(_EditTabOrderMenuItem);
        }

        #endregion

        #region Overrides Zenlelio.WELVIREL.NGPS.Controls.PopupMenu

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // The tab-order item is collapsed on every change and shown again only when the check
            // further down passes.
            _EditTabOrderMenuItem.Visibility = Visibility.Collapsed;
            if (EditObject != null)
            {
                // Reordering needs a Container parent; any other parent disables all four z-order
                // items.
                if (EditObject.Parent is Container container)
                {
                    // Enablement is decided from EditObject alone, even when several elements are
                    // selected. For children [A, B, C], A at index 0 cannot go back, C at index 2
                    // cannot come forward, and a single child disables all four.
                    _SendToBackBarItem.IsEnabled = _SendBackwardToolStripMenuItem.IsEnabled = EditObject.ParentContainer.Children.Count > 1 &&
                        EditObject.ParentContainer.Children.IndexOf(EditObject) > 0;
                    _BringToFrontBarItem.IsEnabled = _BringForwardToolStripMenuItem.IsEnabled = EditObject.ParentContainer.Children.Count > 1 &&
                        EditObject.ParentContainer.Children.IndexOf(EditObject) < EditObject.ParentContainer.Children.Count - 1;
                }
                else
                {
                    _BringToFrontBarItem.IsEnabled = _SendToBackBarItem.IsEnabled =
                        _BringForwardToolStripMenuItem.IsEnabled = _SendBackwardToolStripMenuItem.IsEnabled = false;
                }

                // Eventuell Eintrag "Tab-Order" sichtbar machen
                if (EditObject is InteractiveElement iElement && iElement.TabStopEnabled && EditObject.Page != null)
                {
                    _EditTabOrderMenuItem.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // With no edit object, all four z-order items are disabled.
                _BringToFrontBarItem.IsEnabled = _SendToBackBarItem.IsEnabled =
                    _BringForwardToolStripMenuItem.IsEnabled = _SendBackwardToolStripMenuItem.IsEnabled = false;
            }

            // Visibility is reset on each change, so a page part in an earlier selection does not
            // keep the items hidden.
            _BringToFrontBarItem.Visibility = _SendToBackBarItem.Visibility = _BringForwardToolStripMenuItem.Visibility = _SendBackwardToolStripMenuItem.Visibility = Visibility.Visible;

            // When a PagePart is located on the page, than prohibit Z-Reordering, because PageParts are always drawn at the front and can not overlayed
            foreach (Element item in EditObjects)
            {
                // A single page part anywhere in the selection is enough to collapse all four
                // z-order items.
                if (item is PagePart)
                {
                    _BringToFrontBarItem.Visibility = _SendToBackBarItem.Visibility = _BringForwardToolStripMenuItem.Visibility = _SendBackwardToolStripMenuItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Events

        private void BringToFrontBarItem_Click(object sender, RoutedEventArgs e)
        {
            // The pre-action comes before any element moves and the post-action after all of them,
            // with success always true.
            NotifyPreAction(_BringToFrontBarItem.Header as string, UndoRedoHint.ParentContainer);

            foreach (Element element in EditObjects)
            {
                // Elements are moved one after another in selection order.
                element.BringToFront();
            }

            NotifyPostAction(_BringToFrontBarItem.Header as string, true);
            e.Handled = true;
        }

        private void SendToBackBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_SendToBackBarItem.Header as string, UndoRedoHint.ParentContainer);

            foreach (Element element in EditObjects)
            {
                element.SendToBack();
            }

            NotifyPostAction(_SendToBackBarItem.Header as string, true);
            e.Handled = true;
        }

        private void SendBackwardToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_SendBackwardToolStripMenuItem.Header as string, UndoRedoHint.ParentContainer);

            foreach (Element element in EditObjects)
            {
                element.SendOneLevelToBack();
            }

            NotifyPostAction(_SendBackwardToolStripMenuItem.Header as string, true);
            e.Handled = true;
        }

        private void BringForwardToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_BringForwardToolStripMenuItem.Header as string, UndoRedoHint.ParentContainer);

            foreach (Element element in EditObjects)
            {
                element.BringOneLevelToFront();
            }

            NotifyPostAction(_BringForwardToolStripMenuItem.Header as string, true);
            e.Handled = true;
        }

        private void EditTabOrderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The conditions are checked again at click time, because the selection may have
            // changed since the menu was updated.
            if (EditObject?.Page != null && EditObject is InteractiveElement iElement && iElement.TabStopEnabled)
            {
                // The undo hint covers the whole page, because tab order spans every element on
                // it.
                NotifyPreAction(_EditTabOrderMenuItem.Header as string, UndoRedoHint.WholePage);

                // The modal editor is owned by the clicked menu item and shares this menu's
                // selection highlighter.
                bool? result =
                    new Controls.Views.TabOrderEditorWindow
                    {
                        DataContext = new Controls.ViewModels.TabOrderEditorViewModel(EditObject.Page, EditObject)
                        {
                            SelectionHighlighter = SelectionHighlighter,
                        },
                    }.ShowDialogInterop((System.Windows.Media.Visual)(sender as MenuItem));

                // Success is reported only when the dialog returned true; closing or canceling
                // gives false.
                NotifyPostAction(_EditTabOrderMenuItem.Header as string, result == true);
            }
            // The click is marked handled even when the conditions fail and no editor opens.
            e.Handled = true;
        }

        #endregion

        #region Private members

        /// <summary>
        /// Item fields are set once in the constructor and read by the enablement logic and the
        /// click handlers.
        /// </summary>
        private readonly MenuItem _BringToFrontBarItem;
        private readonly MenuItem _SendToBackBarItem;
        private readonly MenuItem _EditTabOrderMenuItem;
        private readonly MenuItem _SendBackwardToolStripMenuItem;
        private readonly MenuItem _BringForwardToolStripMenuItem;

        #endregion
    }
}
