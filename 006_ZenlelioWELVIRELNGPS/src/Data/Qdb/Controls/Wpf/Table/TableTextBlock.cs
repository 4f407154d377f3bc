/*
 * Adapts four delegates to the hooks of TableTextBlockBase. A data context maps to a row context,
 * the row context to a cell context, and the cell context to the displayed text and an optional
 * style. The base class calls them in that order when the data context changes or an observable
 * row or cell context signals, so each delegate receives the previous one's output.
 */
using System;
using System.Reactive.Linq;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
    public class TableTextBlock : TableTextBlockBase
    {
        private readonly Func<object, object> _RowContextExtractor;
        private readonly Func<object, object> _CellContextExtractor;
        private readonly Func<object, string> _ValueExtractor;
        private readonly Func<object, TableCellStyle> _StyleExtractor;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableTextBlock" /> class.
        /// </summary>
        public TableTextBlock(Func<object, object> rowContextExtractor, Func<object, object> cellContextExtractor, Func<object, string> valueExtractor, Func<object, TableCellStyle> styleExtractor)
        {
            // Only the style delegate may be null; the other three are called during every
            // data-context and render pass.
            if (rowContextExtractor == null)
                throw new ArgumentNullException(nameof(rowContextExtractor));
            if (cellContextExtractor == null)
                throw new ArgumentNullException(nameof(cellContextExtractor));
            if (valueExtractor == null)
                throw new ArgumentNullException(nameof(valueExtractor));

            _RowContextExtractor = rowContextExtractor;
            _CellContextExtractor = cellContextExtractor;
            _ValueExtractor = valueExtractor;
            _StyleExtractor = styleExtractor;
        }

        /// <summary>
        /// Gets the row context.
        /// </summary>
        protected override object GetRowContext(object dataContext)
        {
            // The base calls this only for a non-null data context; a null one sets the row
            // context to null without calling it.
            return _RowContextExtractor(dataContext);
        }

        /// <summary>
        /// Gets the cell context.
        /// </summary>
        protected override object GetCellContext(object rowContext)
        {
            // Can receive null, because the base calls it after every row-context change,
            // including a change to null.
            return _CellContextExtractor(rowContext);
        }

        /// <summary>
        /// Gets the cell value.
        /// </summary>
        protected override string GetCellValue(object cellContext)
        {
            // Reached only for a non-null cell context, since GetText returns null before calling
            // it.
            return _ValueExtractor(cellContext);
        }

        /// <summary>
        /// Gets the style of the cell.
        /// </summary>
        protected override TableCellStyle GetCellStyle(object cellContext)
        {
            // Null means no style; ApplyCellStyle then leaves the foreground, font weight and
            // background as they are.
            return _StyleExtractor == null ? null : _StyleExtractor(cellContext);
        }
    }
}
