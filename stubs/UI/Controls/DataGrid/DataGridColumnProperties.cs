// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridColumnProperties: attached
// properties that data grid columns carry (their layout key, whether the user may hide them).
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public static class DataGridColumnProperties
	{
		public static readonly DependencyProperty NameProperty =
			DependencyProperty.RegisterAttached("Name", typeof(string), typeof(DataGridColumnProperties), new PropertyMetadata(null));

		public static readonly DependencyProperty CanToggleVisibilityProperty =
			DependencyProperty.RegisterAttached("CanToggleVisibility", typeof(bool), typeof(DataGridColumnProperties), new PropertyMetadata(true));

		public static string GetName(DependencyObject element) => (string)element.GetValue(NameProperty);

		public static void SetName(DependencyObject element, string value) => element.SetValue(NameProperty, value);

		public static bool GetCanToggleVisibility(DependencyObject element) => (bool)element.GetValue(CanToggleVisibilityProperty);

		public static void SetCanToggleVisibility(DependencyObject element, bool value) => element.SetValue(CanToggleVisibilityProperty, value);
	}
}
