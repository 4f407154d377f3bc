using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using DateTimePicker = Zenlelio.WELVIREL.PiWeb.UI.Controls.DateTimePicker;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
	/// <summary>
	///     A PiWeb <see cref="TableTextColumn">PiWeb TableTextColumn</see> with all elements formatted to match the
	///     datetype of the material.
	/// </summary>
	public class TableDateColumn : TableTextColumn
	{
		#region members

		private static Style _DefaultEditingElementStyle;

		/// <summary>
		/// Loaded once per type from the application's packaged resources; the style key used below
		/// must exist there, or the base style becomes null.
		/// </summary>
		private static readonly ResourceDictionary LightThemeDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/UI;component/Styles/Light.xaml") };

		#endregion members

		static TableDateColumn()
		{
			// Registered once per type, so every date column gets the shared editing style unless
			// one is set explicitly.
			EditingElementStyleProperty.OverrideMetadata(typeof(TableDateColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
		}

		/// <inheritdoc cref="TableTextColumn(Func{object,object},Func{object,object},Func{object,string},Func{object,TableCellStyle},TextTrimmingDirection)" />
		public TableDateColumn(Func<object, object> rowContextExtractor,
			Func<object, object> cellContextExtractor,
			Func<object, string> valueExtractor,
			Func<object, TableCellStyle> styleExtractor,
			TextTrimmingDirection textTrimmingDirection = TextTrimmingDirection.None) : base(rowContextExtractor,
			cellContextExtractor,
			valueExtractor,
			styleExtractor,
			textTrimmingDirection)
		{
			Type = typeof(DateTime);
		}

		/// <summary>
		///     The default style for the editing elements of date columns.
		/// </summary>
		public static Style DefaultEditingElementStyle
		{
			get
			{
				// Built once and cached; sealing makes the shared instance read-only so it can be
				// reused by every column.
				if (_DefaultEditingElementStyle != null)
				{
					return _DefaultEditingElementStyle;
				}

				var style = new Style(typeof(DateTimePicker), LightThemeDictionary["LightDateTimePickerStyle"] as Style)
				{
					Setters =
					{
						new Setter(DateTimeUpDown.AllowSpinProperty, false),
						new Setter(DateTimeUpDown.FormatProperty, DateTimeFormat.Custom),
						new Setter(DateTimeUpDown.FormatStringProperty, "G"),
						new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
						new Setter(DateTimeUpDown.TextAlignmentProperty, TextAlignment.Left),
						new Setter(DateTimeUpDown.CultureInfoProperty, System.Globalization.CultureInfo.CurrentCulture),
						new Setter(DateTimeUpDown.ShowButtonSpinnerProperty, false),
						new Setter(Control.BorderThicknessProperty, new Thickness(0)),
						new Setter(Control.PaddingProperty, new Thickness(0)),
						new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center),
						new Setter(DateTimeUpDown.TextAlignmentProperty, TextAlignment.Right),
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
		/// <param name="cell">The DataGrid cell.</param>
		/// <param name="dataItem">The data item</param>
		/// <returns>Returns the controls for editing elements</returns>
		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			// The picker is bound with the column's own binding, so edits go through the same
			// two-way path as display.
			var editingElement = new DateTimePicker();
			BindingOperations.SetBinding(editingElement, DateTimePicker.ValueProperty, Binding);
			ApplyStyle(true, false, editingElement);
			return editingElement;
		}

		/// <summary>
		///     Called when a copy event has been requested.
		/// </summary>
		/// <param name="obj">The thing to copy.</param>
		/// <returns>Returns he thing to store in the clipboard.</returns>
		public override object OnCopyingCellClipboardContent(object obj)
		{
			// The clipboard receives the raw cell context, not the formatted string from
			// ValueExtractor.
			var rowContext = RowContextExtractor(obj);
			return CellContextExtractor(rowContext);
		}
	}
}
