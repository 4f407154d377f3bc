using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Pen = System.Windows.Media.Pen;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     The rows, columns and cells of a <see cref="MiniTable" />. Columns and rows are addressed by their
	///     index or by the key they were created with. The bounds of columns and cells are those of the last
	///     layout by the table, in the coordinates of its element.
	/// </summary>
	public sealed class MiniTableData : IEnumerable<MiniTableDataItem>
	{
		private readonly List<MiniTableColumn> _Columns = new List<MiniTableColumn>();
		private readonly List<MiniTableRow> _Rows = new List<MiniTableRow>();
		private readonly Dictionary<(MiniTableColumn Column, int Row), MiniTableDataItem> _Cells = new Dictionary<(MiniTableColumn Column, int Row), MiniTableDataItem>();

		private Point _Origin;
		private Size _Size;

		public MiniTableData()
			: this(0)
		{
		}

		/// <param name="rowCount">The number of plain rows the table starts with.</param>
		public MiniTableData(int rowCount)
		{
			for (var i = 0; i < rowCount; i++)
				CreateRow();
		}

		public IReadOnlyList<MiniTableColumn> Columns => _Columns;

		public int ColumnCount => _Columns.Count;

		/// <summary>
		///     Whether no cell has been filled.
		/// </summary>
		public bool IsEmpty => _Cells.Count == 0;

		/// <summary>
		///     The cell of <paramref name="column" /> in row <paramref name="row" />; <see langword="null" /> for an
		///     empty cell. Setting a cell below the last row adds plain rows up to it.
		/// </summary>
		public MiniTableDataItem this[MiniTableColumn column, int row]
		{
			get => column != null && _Cells.TryGetValue((column, row), out var item) ? item : null;
			set
			{
				if (column == null)
					throw new ArgumentNullException(nameof(column));

				while (_Rows.Count <= row)
					CreateRow();

				if (value == null)
					_Cells.Remove((column, row));
				else
					_Cells[(column, row)] = value;
			}
		}

		/// <summary>
		///     The cell of the column with <paramref name="columnKey" /> in row <paramref name="row" />.
		/// </summary>
		public MiniTableDataItem this[string columnKey, int row]
		{
			get => this[GetColumn(columnKey), row];
			set => this[GetColumn(columnKey) ?? throw new KeyNotFoundException(columnKey), row] = value;
		}

		/// <summary>
		///     Adds a row and returns its index.
		/// </summary>
		/// <param name="beforeDivider">The line above the row.</param>
		/// <param name="afterDivider">The line below the row.</param>
		/// <param name="visible">Whether the row is drawn; a hidden row keeps its index.</param>
		/// <param name="key">The key to find the row by (<see cref="GetRow" />).</param>
		public int CreateRow(MiniTableDivider beforeDivider = null, MiniTableDivider afterDivider = null, bool visible = true, string key = null)
		{
			var row = new MiniTableRow(_Rows.Count, beforeDivider, afterDivider, visible, key);
			_Rows.Add(row);
			return row.Index;
		}

		/// <summary>
		///     Adds a column.
		/// </summary>
		/// <param name="sizeBehavior">How the width of the column is found.</param>
		/// <param name="columnProxy">The name the column stands for.</param>
		/// <param name="key">The key to find the column by (<see cref="GetColumn" />).</param>
		/// <param name="visible">Whether the column is drawn; a hidden column keeps its index.</param>
		/// <param name="beforeDivider">The line left of the column.</param>
		/// <param name="afterDivider">The line right of the column.</param>
		/// <param name="keepAsStaticColumnWhenZeroWidth">Whether the column stays when it comes out 0 wide.</param>
		/// <param name="width">The width of a fixed column, the least width of a <see cref="MiniTableColumnSizeBehavior.Min" /> column.</param>
		public MiniTableColumn CreateColumn(MiniTableColumnSizeBehavior sizeBehavior = MiniTableColumnSizeBehavior.Default, string columnProxy = "", string key = null,
			bool visible = true, MiniTableDivider beforeDivider = null, MiniTableDivider afterDivider = null, bool keepAsStaticColumnWhenZeroWidth = false,
			UnitValue? width = null)
		{
			var column = new MiniTableColumn(_Columns.Count, sizeBehavior, columnProxy, key, visible, beforeDivider, afterDivider, keepAsStaticColumnWhenZeroWidth, width);
			_Columns.Add(column);
			return column;
		}

		/// <summary>
		///     The column with <paramref name="key" />; <see langword="null" /> when there is none.
		/// </summary>
		public MiniTableColumn GetColumn(string key)
		{
			return key == null ? null : _Columns.FirstOrDefault(column => column.Key == key);
		}

		/// <summary>
		///     The row with <paramref name="key" />; <see langword="null" /> when there is none.
		/// </summary>
		public MiniTableRow GetRow(string key)
		{
			return key == null ? null : _Rows.FirstOrDefault(row => row.Key == key);
		}

		/// <summary>
		///     The width of the column at <paramref name="index" /> as laid out last.
		/// </summary>
		public UnitValue GetWidth(int index)
		{
			return index >= 0 && index < _Columns.Count ? new UnitValue(_Columns[index].ActualWidth, PageUnit.Mm) : UnitValue.Zero;
		}

		/// <summary>
		///     The width of the column with <paramref name="key" /> as laid out last.
		/// </summary>
		public UnitValue GetWidth(string key)
		{
			var column = GetColumn(key);
			return column != null ? new UnitValue(column.ActualWidth, PageUnit.Mm) : UnitValue.Zero;
		}

		/// <summary>
		///     The area of the column at <paramref name="index" /> over the full table height.
		/// </summary>
		public Rect GetColumnBounds(int index)
		{
			if (index < 0 || index >= _Columns.Count)
				return Rect.Empty;

			var column = _Columns[index];
			return new Rect(_Origin.X + column.Offset, _Origin.Y, column.ActualWidth, _Size.Height);
		}

		/// <summary>
		///     The area of the cell that holds <paramref name="item" />; empty when the table does not hold it.
		/// </summary>
		public Rect GetCellBounds(MiniTableDataItem item)
		{
			foreach (var cell in _Cells)
			{
				if (!ReferenceEquals(cell.Value, item))
					continue;

				var row = _Rows[cell.Key.Row];
				return new Rect(_Origin.X + cell.Key.Column.Offset, _Origin.Y + row.Offset, cell.Key.Column.ActualWidth, row.Height);
			}

			return Rect.Empty;
		}

		public IEnumerator<MiniTableDataItem> GetEnumerator()
		{
			return _Cells.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region Layout and drawing

		/// <summary>
		///     Finds the widths of the columns and the heights of the rows and returns the size of the table.
		/// </summary>
		/// <param name="font">The font of cells without one of their own.</param>
		/// <param name="padding">The horizontal and vertical space around the text of cells without padding of their own, both sides together.</param>
		/// <param name="maximumWidth">The width that fill columns share; <see langword="null" /> lets them take the width of their cells.</param>
		internal Size Layout(FontStyle font, UnitSize padding, double? maximumWidth)
		{
			var contentWidths = new double[_Columns.Count];
			foreach (var row in _Rows)
				row.Height = 0;

			var lineHeight = font.CreateFormattedText("X").Height;
			foreach (var row in _Rows.Where(row => row.Visible))
			{
				var height = lineHeight + padding.Height.AsMm;
				foreach (var column in _Columns.Where(column => column.Visible))
				{
					var item = this[column, row.Index];
					if (item == null)
						continue;

					var size = Measure(item, font, padding);
					contentWidths[column.Index] = Math.Max(contentWidths[column.Index], size.Width);
					height = Math.Max(height, size.Height);
				}

				row.Height = height;
			}

			var commonWidth = _Columns.Where(column => column.Visible && column.SizeBehavior == MiniTableColumnSizeBehavior.CommonSize)
				.Select(column => contentWidths[column.Index])
				.DefaultIfEmpty(0)
				.Max();

			foreach (var column in _Columns)
			{
				var content = contentWidths[column.Index];
				double width;
				switch (column.SizeBehavior)
				{
					case MiniTableColumnSizeBehavior.Fixed:
						width = column.Width?.AsMm ?? content;
						break;
					case MiniTableColumnSizeBehavior.Min:
						width = Math.Max(content, column.Width?.AsMm ?? 0);
						break;
					case MiniTableColumnSizeBehavior.CommonSize:
						width = commonWidth;
						break;
					default:
						width = content;
						break;
				}

				column.ActualWidth = IsDrawn(column, width) ? width : 0;
			}

			if (maximumWidth.HasValue)
				ShareRemainingWidth(maximumWidth.Value);

			var x = 0.0;
			foreach (var column in _Columns)
			{
				column.Offset = x;
				x += column.ActualWidth;
			}

			var y = 0.0;
			foreach (var row in _Rows)
			{
				row.Offset = y;
				y += row.Height;
			}

			_Size = new Size(x, y);
			return _Size;
		}

		/// <summary>
		///     Gives the width that the other columns leave of <paramref name="maximumWidth" /> to the fill and
		///     percent columns.
		/// </summary>
		private void ShareRemainingWidth(double maximumWidth)
		{
			var sharing = _Columns.Where(column => column.Visible
				&& (column.SizeBehavior == MiniTableColumnSizeBehavior.Fill || column.SizeBehavior == MiniTableColumnSizeBehavior.Percent)).ToList();
			if (sharing.Count == 0)
				return;

			var remaining = maximumWidth - _Columns.Except(sharing).Sum(column => column.ActualWidth);
			var contentSum = sharing.Sum(column => column.ActualWidth);
			if (remaining <= contentSum)
				return;

			foreach (var column in sharing)
			{
				var share = column.SizeBehavior == MiniTableColumnSizeBehavior.Percent && contentSum > 0
					? remaining * column.ActualWidth / contentSum
					: remaining / sharing.Count;
				column.ActualWidth = Math.Max(column.ActualWidth, share);
			}
		}

		private static bool IsDrawn(MiniTableColumn column, double width)
		{
			return column.Visible && (width > 0 || column.KeepAsStaticColumnWhenZeroWidth);
		}

		/// <summary>
		///     Draws the table with its top left corner at <paramref name="origin" />, which is also the origin
		///     of the bounds read later.
		/// </summary>
		internal void Render(DrawingContext dc, Point origin, FontStyle font, UnitSize padding, Pen border, bool borderIgnoresDivider)
		{
			_Origin = origin;
			var tableRect = new Rect(origin, _Size);

			// Backgrounds first, so the dividers and texts are drawn over them.
			foreach (var cell in _Cells)
			{
				var background = cell.Value.Style?.BackgroundColor;
				var bounds = GetBounds(cell.Key.Column, _Rows[cell.Key.Row]);
				if (background.HasValue && !bounds.IsEmpty)
					dc.DrawRectangle(new SolidColorBrush(background.Value), null, bounds);
			}

			foreach (var cell in _Cells)
			{
				var bounds = GetBounds(cell.Key.Column, _Rows[cell.Key.Row]);
				if (!bounds.IsEmpty && !string.IsNullOrEmpty(cell.Value.Text))
					DrawText(dc, cell.Value, bounds, font, padding);
			}

			foreach (var row in _Rows.Where(row => row.Visible))
			{
				DrawDivider(dc, row.BeforeDivider, new Point(tableRect.Left, origin.Y + row.Offset), new Point(tableRect.Right, origin.Y + row.Offset), tableRect, border != null && borderIgnoresDivider);
				DrawDivider(dc, row.AfterDivider, new Point(tableRect.Left, origin.Y + row.Offset + row.Height), new Point(tableRect.Right, origin.Y + row.Offset + row.Height), tableRect, border != null && borderIgnoresDivider);
			}

			foreach (var column in _Columns.Where(column => IsDrawn(column, column.ActualWidth)))
			{
				DrawDivider(dc, column.BeforeDivider, new Point(origin.X + column.Offset, tableRect.Top), new Point(origin.X + column.Offset, tableRect.Bottom), tableRect, border != null && borderIgnoresDivider);
				DrawDivider(dc, column.AfterDivider, new Point(origin.X + column.Offset + column.ActualWidth, tableRect.Top), new Point(origin.X + column.Offset + column.ActualWidth, tableRect.Bottom), tableRect, border != null && borderIgnoresDivider);
			}

			if (border != null)
				dc.DrawRectangle(null, border, tableRect);
		}

		private Rect GetBounds(MiniTableColumn column, MiniTableRow row)
		{
			if (!row.Visible || !IsDrawn(column, column.ActualWidth) || column.ActualWidth <= 0)
				return Rect.Empty;

			return new Rect(_Origin.X + column.Offset, _Origin.Y + row.Offset, column.ActualWidth, row.Height);
		}

		/// <summary>
		///     Draws a divider; with <paramref name="skipEdges" /> a divider on the edge of the table is left to the border.
		/// </summary>
		private static void DrawDivider(DrawingContext dc, MiniTableDivider divider, Point start, Point end, Rect table, bool skipEdges)
		{
			if (divider == null)
				return;

			if (skipEdges && (IsEdge(start.X, end.X, table.Left) || IsEdge(start.X, end.X, table.Right) || IsEdge(start.Y, end.Y, table.Top) || IsEdge(start.Y, end.Y, table.Bottom)))
				return;

			dc.DrawLine(divider.CreatePen(), start, end);
		}

		private static bool IsEdge(double start, double end, double edge)
		{
			return Math.Abs(start - edge) < 1e-9 && Math.Abs(end - edge) < 1e-9;
		}

		private static void DrawText(DrawingContext dc, MiniTableDataItem item, Rect bounds, FontStyle font, UnitSize padding)
		{
			GetPadding(item, padding, out var left, out var top, out var right, out var bottom);
			var text = CreateText(item, font);
			var alignment = item.Style?.HorizontalAlignment ?? ContentAlignment.MiddleLeft;

			text.MaxTextWidth = Math.Max(bounds.Width - left - right, 0.01);
			text.TextAlignment = IsIn(alignment, ContentAlignment.TopCenter, ContentAlignment.MiddleCenter, ContentAlignment.BottomCenter) ? TextAlignment.Center
				: IsIn(alignment, ContentAlignment.TopRight, ContentAlignment.MiddleRight, ContentAlignment.BottomRight) ? TextAlignment.Right
				: TextAlignment.Left;

			var y = IsIn(alignment, ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight) ? bounds.Top + top
				: IsIn(alignment, ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight) ? bounds.Bottom - bottom - text.Height
				: bounds.Top + top + (bounds.Height - top - bottom - text.Height) / 2;

			dc.DrawText(text, new Point(bounds.Left + left, y));
		}

		private static bool IsIn(ContentAlignment alignment, params ContentAlignment[] alignments)
		{
			return alignments.Contains(alignment);
		}

		private static Size Measure(MiniTableDataItem item, FontStyle font, UnitSize padding)
		{
			GetPadding(item, padding, out var left, out var top, out var right, out var bottom);
			var text = CreateText(item, font);
			return new Size(text.WidthIncludingTrailingWhitespace + left + right, text.Height + top + bottom);
		}

		private static FormattedText CreateText(MiniTableDataItem item, FontStyle font)
		{
			var style = item.Style;
			var text = (style?.Font ?? font).CreateFormattedText(item.Text);
			if (style?.FontWeight != null)
				text.SetFontWeight(style.FontWeight.Value);
			if (style?.TextColor != null)
				text.SetForegroundBrush(new SolidColorBrush(style.TextColor.Value));

			return text;
		}

		/// <summary>
		///     The padding of the cell's own style, or half of the table's padding on each side.
		/// </summary>
		private static void GetPadding(MiniTableDataItem item, UnitSize padding, out double left, out double top, out double right, out double bottom)
		{
			var own = item.Style?.Padding;
			if (own != null)
			{
				left = own.Left.AsMm;
				top = own.Top.AsMm;
				right = own.Right.AsMm;
				bottom = own.Bottom.AsMm;
				return;
			}

			left = right = padding.Width.AsMm / 2;
			top = bottom = padding.Height.AsMm / 2;
		}

		#endregion
	}
}
