/*
 * Defines a DataGrid text column whose display cells are TableTextBlock instances built from the
 * row, cell, value and style delegates it holds, so a cell's text and its clipboard content come
 * from one extraction chain. Static, sealed default styles replace the inherited ElementStyle and
 * EditingElementStyle defaults for this type. ApplyStyle uses PickStyle to choose which of the two
 * an element receives. The column reports string as its type and passes values through Convert
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Setter = System.Windows.Setter;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table
{
    public class TableTextColumn : DataGridTextColumn, IDataGridTypedColumn, ITableColumn
    {
        /// <summary>
        /// Built on first access and shared by every instance of the column.
        /// </summary>
        private static Style _DefaultElementStyle;
        private static Style _DefaultEditingElementStyle;

        static TableTextColumn()
        {
            // These only override default values, so a style assigned explicitly to a column still
            // takes effect.
            EditingElementStyleProperty.OverrideMetadata(typeof(TableTextColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
            ElementStyleProperty.OverrideMetadata(typeof(TableTextColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
        }

        public TableTextColumn(Func<object, object> rowContextExtractor, Func<object, object> cellContextExtractor, Func<object, string> valueExtractor, Func<object, TableCellStyle> styleExtractor, TextTrimmingDirection textTrimmingDirection = TextTrimmingDirection.None)
        {
            // The style delegate and trimming direction are optional; the three extractors are
            // required because display and copying call them.
            if (rowContextExtractor == null)
                throw new ArgumentNullException(nameof(rowContextExtractor));
            if (cellContextExtractor == null)
                throw new ArgumentNullException(nameof(cellContextExtractor));
            if (valueExtractor == null)
                throw new ArgumentNullException(nameof(valueExtractor));

            RowContextExtractor = rowContextExtractor;
            CellContextExtractor = cellContextExtractor;
            ValueExtractor = valueExtractor;
            StyleExtractor = styleExtractor;
            TextTrimmingDirection = textTrimmingDirection;
            // Exposed through ColumnType; the field is protected, so derived columns can assign
            // another type.
            Type = typeof(string);
        }

        #region PROPERTIES

        public Func<object, object> RowContextExtractor { get; }
        public Func<object, object> CellContextExtractor { get; }
        public Func<object, string> ValueExtractor { get; }
        public Func<object, TableCellStyle> StyleExtractor { get; }
        public TextTrimmingDirection TextTrimmingDirection { get; }

        #endregion

        #region DEFAULT APPEARENCCE

        public static Style DefaultElementStyle
        {
            get
            {
                if (_DefaultElementStyle == null)
                {
                    // A margin of 4 on each side keeps the text off the cell borders.
                    Style style = new Style(typeof(TableTextBlock))
                    {
                        Setters =
                        {
                            new Setter(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0)),
                            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center)
                        }
                    };
                    style.Seal();
                    _DefaultElementStyle = style;
                }

                return _DefaultElementStyle;
            }
        }

        public static Style DefaultEditingElementStyle
        {
            get
            {
                if (_DefaultEditingElementStyle == null)
                {
                    // Applies to the TextBox that DataGridTextColumn creates when a cell enters
                    // edit mode.
                    Style style = new Style(typeof(TextBox))
                    {
                        Setters =
                        {
                            new Setter(TextBox.BorderThicknessProperty, new Thickness(0)),
                            new Setter(TextBox.PaddingProperty, new Thickness(2, 0, 2, 0)),
                            new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left),
                            new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch)
                        }
                    };
                    style.Seal();
                    _DefaultEditingElementStyle = style;
                }

                return _DefaultEditingElementStyle;
            }
        }

        protected void ApplyBinding(BindingBase binding, DependencyObject target, DependencyProperty property)
        {
            // A null binding clears any existing one, so a reused target keeps no stale binding.
            if (binding != null)
                BindingOperations.SetBinding(target, property, binding);
            else
                BindingOperations.ClearBinding(target, property);
        }

        protected void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            Style style = PickStyle(isEditing, defaultToElementStyle);

            // When no style is picked, the element keeps its current style.
            if (style != null)
                element.Style = style;
        }

        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            Style style = isEditing ? EditingElementStyle : ElementStyle;

            // A missing EditingElementStyle falls back to ElementStyle only when both flags are
            // set: (true, true) returns ElementStyle, while (true, false) returns null.
            if (isEditing && defaultToElementStyle && style == null)
                style = ElementStyle;
            return style;
        }

        #endregion

        public TableTextBlock GetElement()
        {
            // Hands over the column's own delegates and trimming direction, so the block shows
            // what the clipboard chain produces.
            var block = new TableTextBlock(RowContextExtractor, CellContextExtractor, ValueExtractor, StyleExtractor)
            {
                TextTrimmingDirection = TextTrimmingDirection
            };

            // Display elements receive ElementStyle only.
            ApplyStyle(false, false, block);

            return block;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return GetElement();
        }

        /// <summary>
        /// Returns the value, that should be placed into the clipboard.
        /// </summary>
        public override object OnCopyingCellClipboardContent(object obj)
        {
            // Runs the chain directly on the row item without the null checks the text block
            // makes, so each extractor here may receive null.
            var rowContext = RowContextExtractor(obj);
            var cellContext = CellContextExtractor(rowContext);
            return ValueExtractor(cellContext);
        }

        #region PROTECTED

        protected Type Type;

        #endregion

        #region Implementation of ITableColumn

        /// <summary>
        /// Exposes the protected Type field for ITableColumn.
        /// </summary>
        public Type ColumnType => Type;

        /// <summary>
        /// Identity conversion: the value is returned as given.
        /// </summary>
        public object Convert(object value)
        {
            return value;
        }

        #endregion
    }
}
