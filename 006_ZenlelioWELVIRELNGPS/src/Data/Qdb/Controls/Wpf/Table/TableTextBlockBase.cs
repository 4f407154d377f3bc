using System;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
    /// <summary>
    /// Resolves data context to row context to cell context, and re-resolves or redraws when either
    /// context is an observable that emits.
    /// </summary>
    public abstract class TableTextBlockBase : LightTextBlock
    {
        private IDisposable _RowContextSubscription;
        private IDisposable _ValueChangedSubscription;
        private object _CellContext;
        private object _RowContext;

        /// <summary />
        protected TableTextBlockBase()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary />
        public object CellContext
        {
            get => _CellContext;
            set
            {
                // Equals instead of reference comparison means an equal new object keeps the old
                // subscription and causes no redraw.
                if (Equals(_CellContext, value))
                    return;

                _CellContext = value;
                OnCellContextChanged();
            }
        }

        /// <summary />
        public object RowContext
        {
            get => _RowContext;
            set
            {
                if (Equals(_RowContext, value))
                    return;

                _RowContext = value;
                OnRowContextChanged();
            }
        }

        /// <summary>
        /// Gets the row context.
        /// </summary>
        protected abstract object GetRowContext(object dataContext);

        /// <summary>
        /// Gets the cell context.
        /// </summary>
        protected abstract object GetCellContext(object rowContext);

        /// <summary>
        /// Gets the cell value.
        /// </summary>
        protected abstract string GetCellValue(object cellContext);

        /// <summary>
        /// Gets the style of the cell.
        /// </summary>
        protected abstract TableCellStyle GetCellStyle(object cellContext);

        /// <summary>
        /// Gets the text to display in this <see cref="LightTextBlock"/>.
        /// </summary>
        protected override string GetText()
        {
            // No cell context means no text, so GetCellValue never receives null from here.
            if (CellContext == null)
                return null;

            return GetCellValue(CellContext);
        }

        /// <summary>
        /// Creates a TableCellStyle depending on the state of given cellcontext.
        /// </summary>
        /// <param name="cellContext">The cell context to test.</param>
        /// <returns>A new TableCellStyle.</returns>
        public static TableCellStyle SyncStateToCellStyle(object cellContext)
        {
            var syncSource = cellContext as ISyncState;
            // Only cells whose sync state is Modified get a style; every other state returns null,
            // which keeps the default look.
            if (cellContext is ISyncState && syncSource.SyncState == DataChange.Modified)
                return new TableCellStyle
                {
                    Foreground = CommonColors.IconsRedHotBrush,
                    FontWeight = FontWeights.Normal,
                    Background = null
                };

            return null;
        }

        /// <summary>
        /// Applies the cell style.
        /// </summary>
        /// <param name="style">The style.</param>
        protected void ApplyCellStyle(TableCellStyle style)
        {
            if (style == null)
                return;

            InternalForeground = style.Foreground;
            InternalFontWeight = style.FontWeight;
            InternalBackground = style.Background;
        }

        /// <summary>
        /// Called before the text block is rendered.
        /// </summary>
        protected override void OnBeginRender()
        {
            // The style is set just for this render pass and cleared again in OnFinishedRendering,
            // so a reused block never keeps a stale style.
            ApplyCellStyle(GetCellStyle(CellContext));

            base.OnBeginRender();
        }

        /// <summary>
        /// Called after the text block has been rendered.
        /// </summary>
        protected override void OnFinishedRendering()
        {
            // Clearing all three overrides after each render means a style returned for one cell
            // context cannot stick when the context changes.
            base.InternalForeground = null;
            base.InternalBackground = null;
            base.InternalFontWeight = null;

            base.OnFinishedRendering();
        }

        /// <summary />
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context gives a null row context, which in turn gives a cell context
            // taken from null.
            RowContext = e.NewValue == null ? null : GetRowContext(e.NewValue);
        }

        /// <summary />
        private void OnRowContextChanged()
        {
            // Drop the old row subscription first, or a row that is no longer shown would keep
            // replacing the cell context.
            _RowContextSubscription?.Dispose();

            _RowContextSubscription = _RowContext is IObservable<object> observable
                ? observable.Subscribe(o => RowContextChanged())
                : null;

            // The cell context is rebuilt after subscribing, so the cell follows the new row even
            // when the row is not observable.
            CellContext = GetCellContext(_RowContext);
        }

        /// <summary />
        private void OnCellContextChanged()
        {
            // Same order as for the row: drop the old subscription, subscribe to the new value,
            // then redraw.
            _ValueChangedSubscription?.Dispose();

            _ValueChangedSubscription = _CellContext is IObservable<object> observable
                ? observable.Subscribe(o => ValueChanged())
                : null;

            InvalidateVisual();
        }

        /// <summary>
        /// Called when row context was changed.
        /// </summary>
        private void RowContextChanged()
        {
            // A row emission may swap the cell object itself, so the cell context is derived again
            // instead of only redrawing.
            CellContext = GetCellContext(RowContext);
        }

        /// <summary>
        /// Called when the value of the underlying object has been changed.
        /// </summary>
        private void ValueChanged()
        {
            InvalidateVisual();
        }
    }
}
