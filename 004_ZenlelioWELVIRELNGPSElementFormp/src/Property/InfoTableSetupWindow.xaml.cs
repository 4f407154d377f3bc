using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property
{
	/// <summary>
	/// The window that the info table setup property redirects to (its RedirectingViewType), shown
	/// with an <see cref="InfoTableSetupViewModel"/> as data context. Each cell of the setup is a text
	/// box that writes into the setup; the property takes the setup back when the window returns true.
	/// </summary>
	public partial class InfoTableSetupWindow
	{
		public InfoTableSetupWindow()
		{
			DataContextChanged += OnDataContextChanged;

			InitializeComponent();
			Title = ResourceHelper.Get<InfoTableSetupWindow>("Title.Text");
			OkButton.Content = ResourceHelper.Get<InfoTableSetupWindow>("OkButton.Text");
			CancelButton.Content = ResourceHelper.Get<InfoTableSetupWindow>("CancelButton.Text");
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			CellsGrid.Children.Clear();
			CellsGrid.ColumnDefinitions.Clear();
			CellsGrid.RowDefinitions.Clear();

			var setup = (e.NewValue as InfoTableSetupViewModel)?.Setup;
			if (setup == null)
				return;

			for (var column = 0; column < setup.ColumnCount; column++)
				CellsGrid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 100 });
			for (var row = 0; row < setup.RowCount; row++)
				CellsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			for (var column = 0; column < setup.ColumnCount; column++)
			{
				for (var row = 0; row < setup.RowCount; row++)
				{
					var cellColumn = column;
					var cellRow = row;
					var textBox = new TextBox { Text = setup.GetItem(column, row), Margin = new Thickness(0, 0, 4, 4) };
					textBox.TextChanged += (s, args) => setup.SetItem(cellColumn, cellRow, textBox.Text);
					Grid.SetColumn(textBox, column);
					Grid.SetRow(textBox, row);
					CellsGrid.Children.Add(textBox);
				}
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
