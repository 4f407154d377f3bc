using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Controls.Views
{
	/// <summary>
	/// Lets the user order the tab stops of a page by dragging them (<see cref="ViewModels.TabOrderEditorViewModel"/>).
	/// </summary>
	public partial class TabOrderEditorWindow
	{
		public TabOrderEditorWindow()
		{
			InitializeComponent();
			Closed += (sender, e) => (DataContext as ViewModels.TabOrderEditorViewModel)?.OnCloseCommand.Execute(null);
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
