/*
 * Code-behind for the sort-order window. When a view model arrives as DataContext, it hands that
 * view model's CAD editor to the embedded CadView. It also forwards every list box selection
 * change to the view model's select command, so the highlighted points in the CAD view follow the
 * list.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
  public partial class CustomCharacteristicSortOrderDialog : Window
  {
    public CustomCharacteristicSortOrderDialog()
    {
      this.InitializeComponent();
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
    }

    private void ListBox_OnSelectionChanged(
      object sender,
      SelectionChangedEventArgs e)
    {
      CustomCharacteristicSortOrderViewModel dataContext = this.DataContext as CustomCharacteristicSortOrderViewModel;
      if (dataContext == null)
        return;
      dataContext.ListBoxSelectCommand.Execute((object) null);
    }

    private void OnDataContextChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      CustomCharacteristicSortOrderViewModel newValue = e.NewValue as CustomCharacteristicSortOrderViewModel;
      if (newValue == null)
        return;
      // CadView needs its own context because it binds to the CAD editor view model, not the
      // dialog's. A DataContext of any other type leaves CadView unchanged.
      this.CadView.DataContext = newValue.CadEditorViewModel;
    }
  }
}
