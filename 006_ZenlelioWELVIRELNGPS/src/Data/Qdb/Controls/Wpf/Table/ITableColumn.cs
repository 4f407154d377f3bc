/*
 * A table column built from three extractors, for row context, cell context and display string,
 * plus its text block element.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table {

	public interface ITableColumn {
		Func<object, object> RowContextExtractor { get; }

		Func<object, object> CellContextExtractor { get; }

		Func<object, string> ValueExtractor { get; }

		TableTextBlock GetElement();
	}
}
