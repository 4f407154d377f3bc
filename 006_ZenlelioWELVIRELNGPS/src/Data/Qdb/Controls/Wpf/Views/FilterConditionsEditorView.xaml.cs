using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views
{
	/// <summary>
	/// View of a <see cref="FilterConditionEditorViewModel"/>, which its host sets as the data context: the list of
	/// its conditions, with add and remove.
	/// </summary>
	public partial class FilterConditionsEditorView
	{
		public FilterConditionsEditorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A condition's operation is chosen only through its select command, as its setter is private.
		/// </summary>
		private void OperationComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var comboBox = (ComboBox)sender;
			if (comboBox.DataContext is FilterConditionViewModel condition && comboBox.SelectedItem is Operation operation && operation != condition.SelectedOperation)
				condition.SelectOperationCommand.Execute(operation);
		}
	}
}
