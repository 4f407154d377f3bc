using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    /// <summary>
    /// Popup menu of elements that write a system variable: it lists the writable variables of the
    /// report and connects the chosen one to the selected elements as their primary variable.
    /// </summary>
    public class WritableSystemVarConnectedElementPopupMenu : PopupMenu
    {
        private readonly ISystemVarCollection _SystemVarCollection;
        private readonly MenuItem _VariableBarItem;

        public WritableSystemVarConnectedElementPopupMenu(ISystemVarCollection systemVarCollection)
        {
            _SystemVarCollection = systemVarCollection ?? throw new ArgumentNullException(nameof(systemVarCollection));
            Name = ResourceHelper.Get<WritableSystemVarConnectedElementPopupMenu>("Menu.Text");
            _VariableBarItem = new MenuItem() { Header = ResourceHelper.Get<WritableSystemVarConnectedElementPopupMenu>("_VariableBarItem.Text") };
            System.Windows.Automation.AutomationProperties.SetAutomationId(_VariableBarItem, "_VariableBarItem");
            MenuItems.Add(_VariableBarItem);
        }

        /// <summary>
        /// The variable list is built again for every selection; it is empty without writable
        /// variables.
        /// </summary>
        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            _VariableBarItem.Items.Clear();
            var variables = _SystemVarCollection.DefaultVariables
                .Where(variable => !variable.Internal && variable is IWritableSystemVar)
                .OrderBy(variable => variable.Name, StringComparer.CurrentCultureIgnoreCase);

            foreach (var variable in variables)
            {
                var item = new MenuItem() { Header = variable.Name, Tag = variable };
                item.Click += ConnectVariable_Click;
                _VariableBarItem.Items.Add(item);
            }

            _VariableBarItem.IsEnabled = !_VariableBarItem.Items.IsEmpty;
        }

        private void ConnectVariable_Click(object sender, RoutedEventArgs e)
        {
            var variable = (SystemVar)((MenuItem)sender).Tag;
            var expression = SystemExpressionEngine.GenerateCall(variable);

            // Only the selected elements change, so they alone make up the undo step.
            NotifyPreAction(_VariableBarItem.Header as string, UndoRedoHint.SingleElements);
            foreach (var element in EditObjects.OfType<IWritableSystemVarConnectedElement>())
            {
                element.PrimaryVariable = expression;
            }
            NotifyPostAction(_VariableBarItem.Header as string, true);

            e.Handled = true;
        }
    }
}
