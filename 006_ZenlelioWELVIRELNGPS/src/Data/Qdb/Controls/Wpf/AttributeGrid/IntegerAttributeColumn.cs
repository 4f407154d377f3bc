/*
 * Defines a data grid column for integer attributes that displays values as culture-formatted text
 * and edits them in an integer text box bound to the column's binding. As in the floating-point
 * column, a static constructor registers lazily built, sealed element and editing styles as this
 * type's default metadata. Display text comes straight from the attribute value, with no decimal
 * handling, and null or database null produce no text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using static System.Windows.Controls.Control;
using static System.Windows.FrameworkElement;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class IntegerAttributeColumn : AttributeColumn
    {
        public IntegerAttributeColumn(AbstractAttributeDefinition attribute, Func<object, IAttributeValueProviderViewModel> extractor = null)
            : base(attribute, extractor)
        {
            Type = typeof(int);
        }

        private static Style _DefaultEditingElementStyle;

        private static Style _DefaultElementStyle;

        static IntegerAttributeColumn()
        {
            // These overrides apply only to IntegerAttributeColumn, and the first access to each
            // property constructs and stores its style.
            EditingElementStyleProperty.OverrideMetadata(typeof(IntegerAttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
            ElementStyleProperty.OverrideMetadata(typeof(IntegerAttributeColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
        }

        /// <summary>
        /// Uses the same setters as the double column's editing style except for the vertical
        /// padding, which is zero here.
        /// </summary>
        public new static Style DefaultEditingElementStyle => _DefaultEditingElementStyle ?? (_DefaultEditingElementStyle = new Style(typeof(IntegerTextBox))
        {
            Setters =
            {
                new Setter(BorderThicknessProperty, new Thickness(0)),
                new Setter(PaddingProperty, new Thickness(2.0, 0.0, 2.0, 0.0)),
                new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right),
                new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch)
            }
        }.Also(it => it.Seal()));

        /// <summary>
        /// Shares the TableTextBlockStyle base and right-aligns the content horizontally.
        /// </summary>
        public new static Style DefaultElementStyle => _DefaultElementStyle ?? (_DefaultElementStyle = new Style(typeof(AttributeTableTextBlock), Resources["TableTextBlockStyle"] as Style)
        {
            Setters =
            {
                new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Right)
            }
        }.Also(it => it.Seal()));

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBox = new IntegerAttributeTextBlock(Attribute, Extractor);
            ApplyStyle(isEditing: false, defaultToElementStyle: false, element: textBox);

            return textBox;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new IntegerTextBox();
            // The edited value travels through IntegerTextBox.Value and the column's Binding, not
            // through the extractor used for display.
            textBox.SetBinding(IntegerTextBox.ValueProperty, Binding);

            ApplyStyle(isEditing: true, defaultToElementStyle: false, element: textBox);

            return textBox;
        }
    }

    public class IntegerAttributeTextBlock : AttributeTableTextBlock
    {

        public IntegerAttributeTextBlock(AbstractAttributeDefinition definition, Func<object, IAttributeValueProviderViewModel> extractor)
            : base(definition, extractor)
        {
        }

        protected override string GetCellValue(object cellContext)
        {
            var value = (cellContext as AttributeValueViewModel)?.Value;
            // Both null and DBNull.Value yield null rather than text.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            // Any other value is converted by Convert.ToString with the UI culture. For example,
            // 1234 gives "1234", because no format string adds grouping.
            return Convert.ToString(value, CultureInfo.CurrentUICulture);
        }
    }
}
