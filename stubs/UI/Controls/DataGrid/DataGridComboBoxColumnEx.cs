// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridComboBoxColumnEx: a combo box
// column that can mark modified cells.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public class DataGridComboBoxColumnEx : DataGridComboBoxColumn
	{
		/// <summary>Tells whether the cell's value is modified; the cell shows it through the attached IsModified property.</summary>
		public BindingBase IsModifiedBinding { get; set; }

		public static readonly DependencyProperty IsModifiedProperty =
			DependencyProperty.RegisterAttached("IsModified", typeof(bool), typeof(DataGridComboBoxColumnEx), new PropertyMetadata(false));

		public static bool GetIsModified(DependencyObject element) => (bool)element.GetValue(IsModifiedProperty);

		public static void SetIsModified(DependencyObject element, bool value) => element.SetValue(IsModifiedProperty, value);

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			var element = base.GenerateElement(cell, dataItem);
			if (IsModifiedBinding != null)
				BindingOperations.SetBinding(cell, IsModifiedProperty, IsModifiedBinding);
			return element;
		}
	}
}
