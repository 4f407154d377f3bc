using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
	/// <summary>
	///     A PiWeb <see cref="TableTextColumn">PiWeb TableTextColumn</see> with all elements formatted to match the
	///     datetype of the material.
	/// </summary>
	public class TableDoubleColumn : TableTextColumn
	{
		#region members

		private static Style _DefaultElementStyle;
		private static Style _DefaultEditingElementStyle;

		#endregion members

		/// <summary>
		/// Both display and editing styles are registered as type defaults at first use of the
		/// class, overriding the text column's.
		/// </summary>
		static TableDoubleColumn()
		{
			ElementStyleProperty.OverrideMetadata(typeof(TableDoubleColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
			EditingElementStyleProperty.OverrideMetadata(typeof(TableDoubleColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
		}

		/// <inheritdoc cref="TableTextColumn(System.Func{object,object},System.Func{object,object},System.Func{object,string},System.Func{object,TableCellStyle},PiWeb.UI.Controls.TextTrimmingDirection)" />
		public TableDoubleColumn(
			System.Func<object, object> rowContextExtractor,
			System.Func<object, object> cellContextExtractor,
			System.Func<object, string> valueExtractor,
			System.Func<object, TableCellStyle> styleExtractor,
			TextTrimmingDirection textTrimmingDirection = TextTrimmingDirection.None) : base(rowContextExtractor,
			cellContextExtractor,
			valueExtractor,
			styleExtractor,
			textTrimmingDirection)
		{
			Type = typeof(double);
		}

		/// <summary>
		///     The default style for the display elements of double columns.
		/// </summary>
		public static Style DefaultElementStyle
		{
			get
			{
				// Built once and cached; sealed so the single shared instance cannot be changed by
				// any column using it.
				if (_DefaultElementStyle != null)
				{
					return _DefaultElementStyle;
				}

				// Numbers are right-aligned with a small side margin so decimal columns line up.
				var style = new Style(typeof(TableTextBlock))
				{
					Setters =
					{
						new Setter(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0)),
						new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center),
						new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right)
					}
				};

				style.Seal();

				_DefaultElementStyle = style;

				return _DefaultElementStyle;
			}
		}

		/// <summary>
		///     The default style for the editing elements of double columns.
		/// </summary>
		public static Style DefaultEditingElementStyle
		{
			get
			{
				if (_DefaultEditingElementStyle != null)
				{
					return _DefaultEditingElementStyle;
				}

				var style = new Style(typeof(DoubleTextBox))
				{
					Setters =
					{
						new Setter(Control.BorderThicknessProperty, new Thickness(0)),
						new Setter(Control.PaddingProperty, new Thickness(2, 0, 2, 0)),
						new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right),
						new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center),
						new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch)
					}
				};

				style.Seal();

				_DefaultEditingElementStyle = style;

				return _DefaultEditingElementStyle;
			}
		}

		/// <summary>
		///     Generates the elements for the column
		/// </summary>
		/// <param name="cell">The cell</param>
		/// <param name="dataItem">The data item</param>
		/// <returns>Returns the new element</returns>
		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			// The display element comes from the base column, so only its style differs from text
			// columns.
			var element = GetElement();

			ApplyStyle(false, false, element);

			return element;
		}

		/// <summary>
		///     Generates the elements for the column
		/// </summary>
		/// <param name="cell">The cell</param>
		/// <param name="dataItem">The data item</param>
		/// <returns>Returns the controls for editing elements</returns>
		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			// A numeric editor replaces the text editor; it uses the column's binding so its value
			// goes to the model.
			var editingElement = new DoubleTextBox();
			BindingOperations.SetBinding(editingElement, DoubleTextBox.ValueProperty, Binding);
			ApplyStyle(true, false, editingElement);
			return editingElement;
		}
	}
}
