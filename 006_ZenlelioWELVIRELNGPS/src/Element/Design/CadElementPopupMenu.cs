/*
 * Builds a popup menu with one item that removes the CAD data from every selected element. The
 * item's enabled state is worked out again on each selection change: it is enabled when at least
 * one selected element has CAD data. A click runs the removal between NotifyPreAction and
 * NotifyPostAction, using the item's header text as the action name.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class CadElementPopupMenu : PopupMenu
    {
        private readonly MenuItem _RemoveCadDataBarItem;
        public CadElementPopupMenu()
        {
            var openCadFileDialog = new System.Windows.Forms.OpenFileDialog();

            Name = ResourceHelper.Get<CadElementPopupMenu>("CadElementPopupMenu.Menu.Text"); ;
            _RemoveCadDataBarItem = new MenuItem() { Header = ResourceHelper.Get<CadElementPopupMenu>("RemoveCadModel.Text") };
            _RemoveCadDataBarItem.Click += RemoveCadDataBarItem_Click;
            AutomationProperties.SetAutomationId(_RemoveCadDataBarItem, "RemoveCadModel");
            MenuItems.Add(_RemoveCadDataBarItem);

            openCadFileDialog.Title = ResourceHelper.Get(typeof(ImageElement), "OpenCadFile");
            openCadFileDialog.Filter = ModelLoader.SupportedFilesFilter;
            openCadFileDialog.Multiselect = true;
        }

        protected ICadElement[] CadElements
        {
            get
            {
                // A new array is built on every access. Array.Copy throws an InvalidCastException
                // if any selected object does not implement ICadElement.
                var cadElements = new ICadElement[EditObjects.Length];
                System.Array.Copy(EditObjects, cadElements, EditObjects.Length);
                return cadElements;
            }
        }

        public override System.Windows.Controls.Image Image => ImageHelper.GetIcon(Icons16.picture_attach);

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Starts false and ORs in each element's HasCadData, so one element with data is
            // enough. For example, three selected elements with only the second holding data gives
            // true. An empty selection leaves the item disabled.
            _RemoveCadDataBarItem.IsEnabled = false;
            foreach (var cadElement in CadElements)
            {
                _RemoveCadDataBarItem.IsEnabled |= cadElement.CadData.HasCadData;
            }
        }

        private void RemoveCadDataBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_RemoveCadDataBarItem.Header as string, UndoRedoHint.SingleElements);

            foreach (var cadElement in CadElements)
                cadElement.SetCadData(null);            

            NotifyPostAction(_RemoveCadDataBarItem.Header as string, true);

            // Marks the routed click as handled so it stops bubbling to parent menu items.
            e.Handled = true;
        }
    }
}
