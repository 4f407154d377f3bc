using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
	/// <summary>
	///     View model /model to describe DataGrid columns.
	/// </summary>
	public class TableColumnViewModel : DataGridColumnViewModel
	{
		#region members

		/// <summary>
		/// Identity extractor for callers whose row or cell context is the item itself.
		/// </summary>
		[NotNull]
		public static readonly Func<object, object> DefaultExtractor = o => o;

		/// <summary>
		/// Yields null for a null input instead of throwing.
		/// </summary>
		[NotNull]
		public static readonly Func<object, string> DefaultStringExtractor = o => o?.ToString();

		#endregion members

		/// <summary>
		///     Creates a new instance.
		/// </summary>
		/// <param name="path">The binding path into the models.</param>
		/// <param name="header">The header text of the column.</param>
		/// <param name="type">The type of the column.</param>
		/// <param name="rowContextExtractor">An method describing how to extract the row context from the models.</param>
		/// <param name="cellContextExtractor">An method describing how to extract the cell context from the row context.</param>
		/// <param name="valueExtractor">An method describing how to extract the string value from the cell context.</param>
		/// <param name="styleExtractor">An method describing how to extract the cell style info from the cell context.</param>
		/// <param name="isReadOnly">Indicates if the column is read only or editable</param>
		/// <param name="groupName">A group name to send along when selecting a value.</param>
		/// <param name="textTrimmingDirection">Describes where to cut off a text if it is too long.</param>
		public TableColumnViewModel([NotNull] string path,
			[NotNull] string header,
			TableColumnType type,
			[NotNull] Func<object, object> rowContextExtractor,
			[NotNull] Func<object, object> cellContextExtractor,
			[NotNull] Func<object, string> valueExtractor,
			[CanBeNull] Func<object, TableCellStyle> styleExtractor = null,
			bool isReadOnly = false,
			string groupName = null,
			TextTrimmingDirection textTrimmingDirection = TextTrimmingDirection.None) : base(header, isReadOnly, groupName)
		{
			// Path and header are not checked here, unlike the three required extractors; only
			// StyleExtractor may stay null.
			if (rowContextExtractor == null)
			{
				throw new ArgumentNullException(nameof(rowContextExtractor));
			}

			if (cellContextExtractor == null)
			{
				throw new ArgumentNullException(nameof(cellContextExtractor));
			}

			if (valueExtractor == null)
			{
				throw new ArgumentNullException(nameof(valueExtractor));
			}

			Path = path;
			Type = type;

			RowContextExtractor = rowContextExtractor;
			CellContextExtractor = cellContextExtractor;
			ValueExtractor = valueExtractor;

			StyleExtractor = styleExtractor;

			TextTrimmingDirection = textTrimmingDirection;
		}

		/// <summary>
		///     Creates a new instance whose cells show the cell context as text.
		/// </summary>
		public TableColumnViewModel([NotNull] string path,
			[NotNull] string header,
			TableColumnType type,
			[NotNull] Func<object, object> rowContextExtractor,
			[NotNull] Func<object, object> cellContextExtractor)
			: this(path, header, type, rowContextExtractor, cellContextExtractor, DefaultStringExtractor)
		{
		}

		/// <summary>
		///     Creates a new instance with a cell template, and with the sorting and the width sizing of the column
		///     set; a null <paramref name="resizeMode"/> keeps the default width.
		/// </summary>
		public TableColumnViewModel([NotNull] string path,
			[NotNull] string header,
			TableColumnType type,
			[NotNull] Func<object, object> rowContextExtractor,
			[NotNull] Func<object, object> cellContextExtractor,
			[NotNull] Func<object, string> valueExtractor,
			[CanBeNull] DataTemplate template,
			bool canUserSort,
			DataGridLengthUnitType? resizeMode,
			TextTrimmingDirection textTrimming)
			: this(path, header, type, rowContextExtractor, cellContextExtractor, valueExtractor, textTrimmingDirection: textTrimming)
		{
			Template = template;
			CanUserSort = canUserSort;
			if (resizeMode.HasValue)
			{
				Width = new DataGridLength(1.0, resizeMode.Value);
			}
		}

		/// <summary>
		///     A method describing how to extract the row context from the models.
		/// </summary>
		[NotNull]
		public Func<object, object> RowContextExtractor { get; }

		/// <summary>
		///     A method describing how to extract the cell context from the row context.
		/// </summary>
		[NotNull]
		public Func<object, object> CellContextExtractor { get; }

		/// <summary>
		///     The binding path into the models.
		/// </summary>
		[NotNull]
		public string Path { get; }

		/// <summary>
		///     The type of the column.
		/// </summary>
		public TableColumnType Type { get; }

		/// <summary>
		///     An method describing how to extract the string value from the cell context.
		/// </summary>
		[NotNull]
		public Func<object, string> ValueExtractor { get; }

		/// <summary>
		///     An method describing how to extract the cell style info from the cell context.
		/// </summary>
		[CanBeNull]
		public Func<object, TableCellStyle> StyleExtractor { get; }

		/// <summary>
		///     Describes where to cut off a text if it is too long.
		/// </summary>
		public TextTrimmingDirection TextTrimmingDirection { get; }

		/// <summary>
		///     The template of the cells, if they show one instead of text.
		/// </summary>
		[CanBeNull]
		public DataTemplate Template { get; }
	}
}
