// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.IDataGridTypedColumn: a column that
// knows the type of its values (for sorting and export).
using System;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public interface IDataGridTypedColumn
	{
		Type ColumnType { get; }

		/// <summary>Turns a cell value into a value of <see cref="ColumnType"/>.</summary>
		object Convert(object value);
	}
}
