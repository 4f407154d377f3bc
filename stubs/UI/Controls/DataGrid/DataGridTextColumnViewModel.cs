// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridTextColumnViewModel: a text column bound to a path of the row.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public class DataGridTextColumnViewModel : DataGridColumnViewModel
	{
		public DataGridTextColumnViewModel(string path, object header, bool isReadOnly = false, string groupName = null)
			: base(header, isReadOnly, groupName)
		{
			Path = path;
		}

		/// <summary>The binding path into the row.</summary>
		public string Path { get; }
	}
}
