/*
 * Defines a data grid column for floating-point attributes. Its cells show read-only text blocks
 * that format the value with a characteristic's decimal count, and switch to a numeric text box
 * bound to the column's binding while editing. The static constructor installs the two shared
 * styles as this column type's default metadata. The properties build those styles once on first
 * access and seal them. The text block reads the decimal count from the row's characteristic, or
 * from the characteristic of the row's measurement value.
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
    public class DoubleAttributeColumn : AttributeColumn
    {
        public DoubleAttributeColumn(AbstractAttributeDefinition attribute, Func<object, IAttributeValueProviderViewModel> extractor = null)
            : base(attribute, extractor)
        {
            Type = typeof(double);
        }

        private static Style _DefaultEditingElementStyle;
        private static Style _DefaultElementStyle;

        static DoubleAttributeColumn()
        {
            // Reading DefaultEditingElementStyle here creates and caches the style, so the
            // overrides get the same sealed instances the properties later return.
            EditingElementStyleProperty.OverrideMetadata(typeof(DoubleAttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
            ElementStyleProperty.OverrideMetadata(typeof(DoubleAttributeColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
        }

        /// <summary>
        /// Hides the inherited static member of the same name. The style targets DoubleTextBox,
        /// removes the border, right-aligns the text and stretches vertically.
        /// </summary>
        public new static Style DefaultEditingElementStyle => _DefaultEditingElementStyle ?? (_DefaultEditingElementStyle = new Style(typeof(DoubleTextBox))
        {
            Setters =
            {
                new Setter(BorderThicknessProperty, new Thickness(0)),
                new Setter(PaddingProperty, new Thickness(2.0, 1.0, 2.0, 1.0)),
                new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right),
                new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch)
            }
        }.Also(it => it.Seal()));

        /// <summary>
        /// Based on whatever Resources holds under TableTextBlockStyle. The as cast yields null if
        /// that entry is missing or is not a Style, and the new style then has no base.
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
            var textBox = new DoubleAttributeTextBlock(Attribute, Extractor);
            ApplyStyle(isEditing: false, defaultToElementStyle: false, element: textBox);

            return textBox;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new DoubleTextBox();
            // Editing goes through the column's Binding on the Value property, while the display
            // element built in GenerateElement uses the attribute and extractor instead.
            textBox.SetBinding(DoubleTextBox.ValueProperty, Binding);

            ApplyStyle(isEditing: true, defaultToElementStyle: false, element: textBox);

            return textBox;
        }
    }

    public class DoubleAttributeTextBlock : AttributeTableTextBlock
    {
        public DoubleAttributeTextBlock(AbstractAttributeDefinition definition, Func<object, IAttributeValueProviderViewModel> extractor)
            : base(definition, extractor)
        {
        }

        protected override string GetCellValue(object cellContext)
        {
            // A row that is neither view model type, or that has no characteristic, leaves
            // decimals null.
            var decimals = (RowContext as CharacteristicViewModel ?? (RowContext as MeasurementValueViewModel)?.Characteristic)?.GetDecimals();
            // The count is clamped to 1..31, with 13 used when no count is known. Example: 3
            // decimals give "0.###", so 2.5 prints as "2.5". A count of 0 becomes 1, giving "0.#",
            // and 40 becomes 31.
            var decimalsCount = Math.Min(31, Math.Max(decimals ?? 13, 1));

            var format = "0." + new string('#', decimalsCount);
            // Only boxed doubles pass this cast. Any other type, such as a boxed int, or a missing
            // view model makes the method return null.
            var value = (cellContext as AttributeValueViewModel)?.Value as double?;
            return value?.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
