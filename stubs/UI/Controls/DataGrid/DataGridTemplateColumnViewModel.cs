// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridTemplateColumnViewModel: a column whose cells show a template.
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public class DataGridTemplateColumnViewModel : DataGridColumnViewModel
	{
		public DataGridTemplateColumnViewModel(DataTemplate cellTemplate, object header = null, bool isReadOnly = false, string groupName = null)
			: base(header, isReadOnly, groupName)
		{
			CellTemplate = cellTemplate;
		}

		public DataTemplate CellTemplate { get; }
	}
}
