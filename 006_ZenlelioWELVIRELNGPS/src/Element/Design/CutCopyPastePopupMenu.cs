/*
 * Builds a popup menu with cut, copy and paste in an edit submenu, plus delete at the top level.
 * The menu only controls enabled states and wraps each click between NotifyPreAction and
 * NotifyPostAction. The actual work is done by handler delegates assigned from outside through the
 * public fields; if a handler is unassigned, the click only raises the two notifications. Each
 * selection change sets cut and delete from IsDeletable, copy from IsCopyable, and always enables
 * paste.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class CutCopyPastePopupMenu : PopupMenu
    {
        /// <summary>
        /// Public fields that callers assign. Each one may stay null, because the click handlers
        /// invoke it with ?. and skip it when null.
        /// </summary>
        public CutCopyPasteDeleteHandler CutHandler;

        public CutCopyPasteDeleteHandler CopyHandler;

        public CutCopyPasteDeleteHandler PasteHandler;

        public CutCopyPasteDeleteHandler DeleteHandler;

        public CutCopyPastePopupMenu()
        {
            Name = ResourceHelper.Get<CutCopyPastePopupMenu>("CutCopyPastePopupMenu.Menu.Text");
            CutItem = new MenuItem() { Header = ResourceHelper.Get<CutCopyPastePopupMenu>("_CutToolStripMenuItem.Text"), Icon = ImageHelper.GetIcon(Icons16.clipboard_cut) };
            CutItem.Click += CutToolStripMenuItem_Click;
            AutomationProperties.SetAutomationId(CutItem, "_CutToolStripMenuItem");
            CopyItem = new MenuItem() { Header = ResourceHelper.Get<CutCopyPastePopupMenu>("_CopyToolStripMenuItem.Text"), Icon = ImageHelper.GetIcon(Icons16.clipboard_copy) };
            CopyItem.Click += CopyToolStripMenuItem_Click;
            AutomationProperties.SetAutomationId(CopyItem, "_CopyToolStripMenuItem");
            PasteItem = new MenuItem() { Header = ResourceHelper.Get<CutCopyPastePopupMenu>("_PasteToolStripMenuItem.Text"), Icon = ImageHelper.GetIcon(Icons16.clipboard_paste) };
            PasteItem.Click += PasteToolStripMenuItem_Click;
            AutomationProperties.SetAutomationId(PasteItem, "_PasteToolStripMenuItem");
            var editMenu = new MenuItem() { Header = ResourceHelper.Get<CutCopyPastePopupMenu>("_EditToolStripMenuItem.Text") };
            editMenu.Items.Add(CutItem);
            editMenu.Items.Add(CopyItem);
            editMenu.Items.Add(PasteItem);
            DeleteItem = new MenuItem() { Header = ResourceHelper.Get<CutCopyPastePopupMenu>("_DeleteToolStripMenuItem.Text"), Icon = ImageHelper.GetIcon(Icons16.delete) };
            DeleteItem.Click += DeleteToolStripMenuItem_Click;
            MenuItems.Add(editMenu);
            MenuItems.Add(DeleteItem);

            // All items start disabled until the first EditObjectsChanged sets them from the
            // selection.
            CutItem.IsEnabled = false;
            CopyItem.IsEnabled = false;
            PasteItem.IsEnabled = false;
            DeleteItem.IsEnabled = false;
            // WPF shows InputGestureText only as a label next to the item; it does not bind the
            // keys.
            CutItem.InputGestureText = ResourceHelper.Get<QdbResources>("ShortCutCut");
            CopyItem.InputGestureText = ResourceHelper.Get<QdbResources>("ShortCutCopy");
            PasteItem.InputGestureText = ResourceHelper.Get<QdbResources>("ShortCutPaste");
            DeleteItem.InputGestureText = ResourceHelper.Get<QdbResources>("ShortCutDelete");
        }

        public MenuItem CutItem { get; private set; }
        
        public MenuItem CopyItem { get; private set; }
        
        public MenuItem PasteItem { get; private set; }
        
        public MenuItem DeleteItem { get; private set; }

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            CutItem.IsEnabled = DeleteItem.IsEnabled = IsDeletable(EditObjects);

            // Paste is enabled whatever the selection is; this menu does not check clipboard
            // contents.
            PasteItem.IsEnabled = true;

            CopyItem.IsEnabled = IsCopyable(EditObjects);
        }

        /// <summary>
        /// Returns false for a null or empty selection. It also returns false if any element is a
        /// PagePart or an ISpecialContainerChildElement. For example, a selection holding one plain
        /// element and one PagePart cannot be copied.
        /// </summary>
        public bool IsCopyable(Element[] editObjects)
        {
            var result = editObjects != null && editObjects.Length > 0;
            if (result)
            {
                if (editObjects.OfType<PagePart>().Any() ||
                    editObjects.OfType<ISpecialContainerChildElement>().Any())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the parent of the first element only: it must be a Container. After that, every
        /// element must be neither a PagePart nor matched by DeletableAttribute.No. A null or empty
        /// selection, or a first element whose parent is not a Container, gives false.
        /// </summary>
        public bool IsDeletable(Element[] editObjects)
        {
            var result = editObjects != null && editObjects.Length > 0;
            if (result)
            {
                if (editObjects[0].Parent is Container)
                {
                    if (editObjects.Any(elem => elem is PagePart || DeletableAttribute.No.Match(elem)))
                        result = false;
                }
                else
                    result = false;
            }
            return result;
        }

        private void CutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the CAD and layout menus, all four actions here pass UndoRedoHint.None and
            // false to the notifications.
            NotifyPreAction(CutItem.Header as string, UndoRedoHint.None);

            CutHandler?.Invoke();

            NotifyPostAction(CutItem.Header as string, false);

            e.Handled = true;
        }

        private void CopyToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(CopyItem.Header as string, UndoRedoHint.None);

            CopyHandler?.Invoke();

            NotifyPostAction(CopyItem.Header as string, false);

            e.Handled = true;
        }

        private void PasteToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(PasteItem.Header as string, UndoRedoHint.None);

            PasteHandler?.Invoke();

            NotifyPostAction(PasteItem.Header as string, false);

            e.Handled = true;
        }

        private void DeleteToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(DeleteItem.Header as string, UndoRedoHint.None);

            DeleteHandler?.Invoke();
            
            NotifyPostAction(DeleteItem.Header as string, false);

            e.Handled = true;
        }

        /// <summary>
        /// Takes no parameters and returns nothing, so handlers must get the selection and
        /// clipboard state on their own.
        /// </summary>
        public delegate void CutCopyPasteDeleteHandler();
    }
}
