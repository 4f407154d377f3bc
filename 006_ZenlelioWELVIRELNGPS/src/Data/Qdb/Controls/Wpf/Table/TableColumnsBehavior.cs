/*
 * Turns column view models into WPF DataGrid columns. A TableColumnViewModel gets a text, double
 * or date column built from its extractors and trimming direction, is bound to its path, and is
 * then passed to PrepareColumn. Any other model is left to the base behavior. Columns is the XAML
 * content property, so column models can be listed directly inside the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
	/// <summary>
	///     Helper DataGrid Columns Behavior to bind to.
	/// </summary>
	[ContentProperty(nameof(Columns))]
	public class TableColumnsBehavior : DataGridColumnsBehavior
	{
		protected override DataGridColumn CreateColumn(DataGridColumnViewModel columnViewModel)
		{
			// Plain DataGridColumnViewModel instances take the base path, so mixed column lists
			// still work.
			if (!(columnViewModel is TableColumnViewModel tableColumnViewModel))
			{
				return base.CreateColumn(columnViewModel);
			}

			DataGridBoundColumn column = null;

			switch (tableColumnViewModel.Type)
			{
				case TableColumnType.Text:
					column = new TableTextColumn(tableColumnViewModel.RowContextExtractor,
						tableColumnViewModel.CellContextExtractor,
						tableColumnViewModel.ValueExtractor,
						tableColumnViewModel.StyleExtractor,
						tableColumnViewModel.TextTrimmingDirection);
					break;

				case TableColumnType.Double:
					column = new TableDoubleColumn(tableColumnViewModel.RowContextExtractor,
						tableColumnViewModel.CellContextExtractor,
						tableColumnViewModel.ValueExtractor,
						tableColumnViewModel.StyleExtractor,
						tableColumnViewModel.TextTrimmingDirection);
					break;

				// Integer columns reuse the text column, while Double and Date get their own
				// column types.
				case TableColumnType.Integer:
					column = new TableTextColumn(tableColumnViewModel.RowContextExtractor,
						tableColumnViewModel.CellContextExtractor,
						tableColumnViewModel.ValueExtractor,
						tableColumnViewModel.StyleExtractor,
						tableColumnViewModel.TextTrimmingDirection);
					break;

				case TableColumnType.Date:
					column = new TableDateColumn(tableColumnViewModel.RowContextExtractor,
						tableColumnViewModel.CellContextExtractor,
						tableColumnViewModel.ValueExtractor,
						tableColumnViewModel.StyleExtractor,
						tableColumnViewModel.TextTrimmingDirection);
					break;

				default:
					// Any type value outside the four handled cases, such as an undefined cast
					// enum, stops column creation here.
					throw new InvalidOperationException(string.Format("Unknown table column type: {0}", tableColumnViewModel.Type));
			}

			// Edits are written back on each property change and converted with the current UI
			// culture.
			column.Binding = new System.Windows.Data.Binding(tableColumnViewModel.Path)
			{
				Mode = System.Windows.Data.BindingMode.TwoWay,
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
				ConverterCulture = System.Globalization.CultureInfo.CurrentUICulture
			};

			// The binding is assigned before PrepareColumn, so that call receives the finished
			// column.
			PrepareColumn(column, tableColumnViewModel);

			return column;
		}
	}
}
