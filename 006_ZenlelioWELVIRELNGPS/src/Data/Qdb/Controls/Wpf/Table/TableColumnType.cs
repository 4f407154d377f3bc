/*
 * Data types a table column can hold: text, double, integer or date.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table {
	public enum TableColumnType {
		Text,
		Double,
		Integer,
		Date
	}
}
