/*
 * Provides the data-binding context menu for the current element selection. The constructor builds
 * three fixed entries. On every selection change, `EditObjectsChanged` rebuilds the "visualize"
 * submenu from the report's map of named element-status handlers. Ticking a submenu entry adds its
 * delegate to the report's active handler list, and unticking removes it. The "no info" entry
 * clears that list. Each such toggle is wrapped in `NotifyPreAction`/`NotifyPostAction` and
 * followed by `OnChildChanged` on the page. The remove entry only forwards the selection to the
 * `RemoveDataBinding` callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Controls.Views;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
  public class DatabindingPopupMenu : PopupMenu
  {
    #region Construction

    public DatabindingPopupMenu()
    {
      _VisualizeDatabindingBarItem = new MenuItem
                                       {
                                         Header = ResourceHelper.Get<DatabindingPopupMenu>("_VisualizeDatabindingBarItem.Text"),
                                         Icon = ImageHelper.GetIcon(Icons16.eye)
                                       };
      // Keeps the menu open when this entry is clicked, so the handler submenu beneath it stays
      // usable.
      _VisualizeDatabindingBarItem.StaysOpenOnClick = true;
      System.Windows.Automation.AutomationProperties.SetAutomationId(_VisualizeDatabindingBarItem, "_VisualizeDatabindingBarItem");

      _RemoveDataBindingBarItem = new MenuItem()
                                  {
                                    Header = ResourceHelper.Get<DatabindingPopupMenu>("_RemoveDataBindingBarItem.Text"),
                                    Icon = ImageHelper.GetIcon(Icons16.delete),
                                  };
      _RemoveDataBindingBarItem.Click += RemoveDataBindingBarItem_Click;
      System.Windows.Automation.AutomationProperties.SetAutomationId(_RemoveDataBindingBarItem, "_RemoveDataBindingBarItem");

      _DataBindingInfoBarItem = new MenuItem
                                  {
                                    Header = ResourceHelper.Get<DatabindingPopupMenu>("_DataBindingInfoBarItem.Text")
                                  };
      _DataBindingInfoBarItem.Click += DataBindingInfoBarItem_Click;
      System.Windows.Automation.AutomationProperties.SetAutomationId(_DataBindingInfoBarItem, "_DataBindingInfoBarItem");

      MenuItems.Add(_VisualizeDatabindingBarItem);
      MenuItems.Add(_RemoveDataBindingBarItem);
      MenuItems.Add(new Separator());
      MenuItems.Add(_DataBindingInfoBarItem);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Is called when the selection is changed.
    /// </summary>
    protected override void EditObjectsChanged()
    {
      base.EditObjectsChanged();

      // The info dialog is built for `EditObject` alone, so it is only offered when exactly one
      // element is selected.
      _DataBindingInfoBarItem.IsEnabled = (EditObjects.Length == 1);
      // The submenu is rebuilt on each selection change, so its check marks always reflect the
      // active handler list of the newly selected element's report.
      AddElementStatusHandlerItems();
    }

    #endregion

    #region ContextMenu Bar Item Event Handlers

    private void RemoveDataBindingBarItem_Click(object sender, RoutedEventArgs e)
    {
      // Without a callback the click does nothing, but it is still marked handled.
      if (RemoveDataBinding != null)
      {
        RemoveDataBinding(EditObjects);
      }
      e.Handled = true;
    }

    private void SetElementStatusHandler_Click(object sender, RoutedEventArgs e)
    {
      NotifyPreAction(_VisualizeDatabindingBarItem.Header as string, Globals.UndoRedoHint.None);

      var menu = (MenuItem)sender;
      // The check state is toggled here by hand; `Tag` holds the delegate stored in
      // `AddElementStatusHandlerItems`, which is added to or removed from the active list to
      // match.
      menu.IsChecked = !menu.IsChecked;

      if (menu.IsChecked)
      {
        EditObject.Page.Report.ActiveElementStatusInfoHandler.Add((ElementStatusInfoDelegate)menu.Tag);
      }
      else
      {
        EditObject.Page.Report.ActiveElementStatusInfoHandler.Remove((ElementStatusInfoDelegate)menu.Tag);
      }
      // An empty property name in `PropertyChangedEventArgs` conventionally signals that all
      // properties changed.
      EditObject.Page.OnChildChanged(EditObject, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));

      NotifyPostAction(_VisualizeDatabindingBarItem.Header as string, false);

      e.Handled = true;
    }

    private void RemoveInfoItem_Click(object sender, RoutedEventArgs e)
    {
      var header = ResourceHelper.Get(typeof(Report), "NoDatabindingInfo");
      NotifyPreAction(header, Globals.UndoRedoHint.None);

      EditObject.Page.Report.ActiveElementStatusInfoHandler.Clear();
      // `OfType` skips the `Separator` entries, which have no check state.
      foreach (var item in _VisualizeDatabindingBarItem.Items.OfType<MenuItem>())
      {
        item.IsChecked = false;
      }
      EditObject.Page.OnChildChanged(EditObject, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));

      NotifyPostAction(header, false);
      e.Handled = true;
    }

    private void DataBindingInfoBarItem_Click(object sender, RoutedEventArgs e)
    {
      var infoWindow = new DataBindingInfoWindow
                         {
                           DataContext = new DataBindingInfoViewModel(EditObject)
                         };

      ParentWindowHelper.ShowDialogInterop(infoWindow, (Visual)sender);
      e.Handled = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Add a menu entry for each registered element-status-handler.
    /// </summary>
    private void AddElementStatusHandlerItems()
    {
      // Without an element, page or report, the submenu ends up holding only the "no info" entry.
      _VisualizeDatabindingBarItem.Items.Clear();
      if ((EditObject != null) && (EditObject.Page != null) && (EditObject.Page.Report != null))
      {
        var idList = new List<String>(EditObject.Page.Report.ElementStatusInfoHandler.Keys);
        // Example: keys "B", "", "A" sort to "", "A", "B". The empty id is inserted first and
        // followed by a separator, then "A" and "B" are appended. After the "no info" entry is
        // inserted at the top, the order is: no info, default, separator, A, B.
        idList.Sort();
        foreach (var elementStatusID in idList)
        {
          var item = new MenuItem
          {
            Header = elementStatusID,
            Tag = EditObject.Page.Report.ElementStatusInfoHandler[elementStatusID],
            IsChecked = EditObject.Page.Report.ActiveElementStatusInfoHandler.Contains(EditObject.Page.Report.ElementStatusInfoHandler[elementStatusID])
          };
          item.Click += SetElementStatusHandler_Click;

          // An empty id marks the default handler, which goes to the top under a localized name
          // instead of its blank key.
          if (elementStatusID.Length > 0)
          {
            _VisualizeDatabindingBarItem.Items.Add(item);
          }
          else
          {
            _VisualizeDatabindingBarItem.Items.Insert(0, item);
            // The separator is only added when named handlers follow. Because an empty key sorts
            // first, it lands directly after the default entry.
            if (idList.Count > 1)
            {
              _VisualizeDatabindingBarItem.Items.Add(new Separator());
            }
            item.Header = ResourceHelper.Get(typeof(Report), "DatabindingName");
          }
        }
      }

      var removeInfoItem = new MenuItem();
      removeInfoItem.Header = ResourceHelper.Get(typeof(Report), "NoDatabindingInfo");
      removeInfoItem.Click += RemoveInfoItem_Click;
      _VisualizeDatabindingBarItem.Items.Insert(0, removeInfoItem);
      _VisualizeDatabindingBarItem.IsEnabled = _VisualizeDatabindingBarItem.Items.Count > 0;
    }

    #endregion

    #region Properties

    public bool AllowRemoveDataBinding
    {
      // Reads and writes the enabled state of the remove entry directly.
      get { return _RemoveDataBindingBarItem.IsEnabled; }
      set { _RemoveDataBindingBarItem.IsEnabled = value; }
    }

    /// <summary>
    /// Receives the whole selection when the remove entry is clicked.
    /// </summary>
    public System.Action<Element[]> RemoveDataBinding { get; set; }

    #endregion

    #region Fields

    private MenuItem _RemoveDataBindingBarItem;

    private MenuItem _VisualizeDatabindingBarItem;

    private MenuItem _DataBindingInfoBarItem;

    #endregion
  }
}
