using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views.Connection
{
	/// <summary>
	/// Dialog window for a <see cref="Viewmodels.Connection.ConnectionEditorViewModel"/>, which the
	/// caller sets as the data context. The caller takes the edited connection back when the dialog
	/// returns true.
	/// </summary>
	public partial class ConnectionEditorWindow
	{
		public ConnectionEditorWindow()
		{
			InitializeComponent();
			Title = ResourceHelper.Get<ConnectionEditorWindow>("Title.Text");
			NameLabel.Text = ResourceHelper.Get<ConnectionEditorWindow>("NameLabel.Text");
			UrlLabel.Text = ResourceHelper.Get<ConnectionEditorWindow>("UrlLabel.Text");
			OkButton.Content = ResourceHelper.Get<ConnectionEditorWindow>("OkButton.Text");
			CancelButton.Content = ResourceHelper.Get<ConnectionEditorWindow>("CancelButton.Text");
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
