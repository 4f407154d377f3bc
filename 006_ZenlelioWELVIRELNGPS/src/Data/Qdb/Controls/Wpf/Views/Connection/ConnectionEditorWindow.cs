using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views.Connection
{
	/// <summary>
	/// Dialog window for a <see cref="Viewmodels.Connection.ConnectionEditorViewModel"/>, which the
	/// caller sets as the data context. The first commit holds no layout for it, so it stays blank.
	/// </summary>
	public class ConnectionEditorWindow : Window
	{
	}
}
