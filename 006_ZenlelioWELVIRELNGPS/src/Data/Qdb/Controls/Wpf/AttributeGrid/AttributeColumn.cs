/*
 * Supplies a DataGrid text column that shows one attribute per row. GenerateElement builds an
 * AttributeTableTextBlock for the column's attribute and extractor and styles it, and GetElement
 * exposes that same element outside a cell. The extractor, when given, maps each row item to the
 * value provider the attribute is read from; without one, the row item itself must be that
 * provider. Default display and editing styles are built once, cached in static fields, and
 * installed as metadata defaults by the static constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeColumn : DataGridTextColumn, IDataGridTypedColumn, IAttributeColumn
    {
        private static Style _DefaultElementStyle;
        private static Style _DefaultEditingElementStyle;
        /// <summary>
        /// The constructor sets this to string, and ColumnType reports it.
        /// </summary>
        protected Type Type;

        /// <summary>
        /// Static field initializers run before the static constructor body, so this dictionary
        /// already exists when DefaultElementStyle reads from it during the metadata override.
        /// </summary>
        protected static readonly ResourceDictionary Resources = new ResourceDictionary { Source = new Uri("pack://application:,,,/Report.Framework;component/Zenlelio/WELVIREL/NGPS/Data/Qdb/Controls/Wpf/AttributeGrid/AttributeTableTemplates.xaml") };

        public AttributeColumn(AbstractAttributeDefinition attribute, Func<object, IAttributeValueProviderViewModel> extractor = null)
        {
            this.Attribute = attribute;
            this.Extractor = extractor;
            this.Type = typeof(string);
        }

        public AbstractAttributeDefinition Attribute { get; }
        public Func<object, IAttributeValueProviderViewModel> Extractor { get; }

        public Type ColumnType => this.Type;

        /// <summary>
        /// Hands values through unchanged, so the string-typed column does no conversion.
        /// </summary>
        public object Convert(object value)
        {
            return value;
        }

        /// <summary>
        /// Reading both default-style properties here builds and caches the styles, so every
        /// AttributeColumn starts with them unless its own ElementStyle or EditingElementStyle is
        /// set.
        /// </summary>
        static AttributeColumn()
        {
            EditingElementStyleProperty.OverrideMetadata(typeof(AttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
            ElementStyleProperty.OverrideMetadata(typeof(AttributeColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
        }

        public static Style DefaultElementStyle
        {
            get
            {
                // Looks the style up by key once; if the key is missing or its value is not a
                // Style, the result is null and the lookup repeats on the next read.
                return _DefaultElementStyle ?? (_DefaultElementStyle = Resources["TableTextBlockStyle"] as Style);
            }
        }

        public static Style DefaultEditingElementStyle
        {
            get
            {
                // Built in code rather than taken from the dictionary, then sealed so the single
                // shared instance cannot be changed after it is cached.
                if (_DefaultEditingElementStyle == null)
                {
                    Style style = new Style(typeof(TextBox))
                    {
                        Setters =
                                        {
                                            new Setter(Control.BorderThicknessProperty, new Thickness(0.0)),
                                            new Setter(Control.PaddingProperty, new Thickness(2, 0, 2, 0)),
                                            new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left),
                                            new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                                            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                                            new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                                        }
                    };
                    style.Seal();
                    _DefaultEditingElementStyle = style;
                }

                return _DefaultEditingElementStyle;
            }
        }

        /// <summary>
        /// A null binding removes any existing binding from the property instead of leaving the old
        /// one in place.
        /// </summary>
        protected void ApplyBinding(BindingBase binding, DependencyObject target, DependencyProperty property)
        {
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }

        /// <summary>
        /// When no style is picked, the element keeps whatever style it already has.
        /// </summary>
        protected void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            Style newStyle = this.PickStyle(isEditing, defaultToElementStyle);
            if (newStyle != null)
            {
                element.Style = newStyle;
            }
        }

        /// <summary>
        /// A missing editing style falls back to the display style only in editing mode with
        /// defaultToElementStyle set. GenerateElement passes false for both, so it gets
        /// ElementStyle or nothing.
        /// </summary>
        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            Style style = isEditing ? this.EditingElementStyle : this.ElementStyle;
            if ((isEditing && defaultToElementStyle) && (style == null))
            {
                style = this.ElementStyle;
            }
            return style;
        }

        /// <summary>
        /// Passes no cell and no item, which GenerateElement ignores, so the element can measure
        /// text outside the grid, as AttributeTable.AutoSizeAllColumns does.
        /// </summary>
        public AttributeTableTextBlock GetElement()
        {
            return this.GenerateElement(null, null) as AttributeTableTextBlock;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            AttributeTableTextBlock element = new AttributeTableTextBlock(this.Attribute, Extractor);

            this.ApplyStyle(false, false, element);
            return element;
        }

        /// <summary>
        /// Resolves the row item to a value provider the same way the display element is given it,
        /// then looks the value up by attribute key. A missing provider, a missing value, null or
        /// DBNull all copy as null rather than as text.
        /// </summary>
        public override object OnCopyingCellClipboardContent(object obj)
        {
            IAttributeValueProviderViewModel dataContext;
            if (this.Extractor != null)
            {
                dataContext = this.Extractor(obj);
            }
            else
            {
                dataContext = obj as IAttributeValueProviderViewModel;
            }

            AttributeValueViewModel valueViewModel = dataContext?[this.Attribute.Key];
            if (valueViewModel?.Value == null || valueViewModel.Value == DBNull.Value)
            {
                return null;
            }
            return valueViewModel.Value;
        }
    }
}
