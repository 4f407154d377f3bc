using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
	/// <summary>
	///     Style information describing cells in a DataGrid
	/// </summary>
	public class TableCellStyle
	{
		/// <summary>
		///     The foreground color / brush.
		/// </summary>
		public Brush Foreground { get; set; }

		/// <summary>
		///     The background color / brush.
		/// </summary>
		public Brush Background { get; set; }

		/// <summary>
		///     The font-weight placholder.
		/// </summary>
		public System.Windows.FontWeight FontWeight { get; set; }
	}
}
