/*
 * Provides a DataGrid column for attribute values. Its display cells are
 * AdaptiveAttributeTextBlock instances, and its editor depends on the value's data type: a
 * DoubleTextBox bound through Binding for doubles, or an editable ComboBox of catalog entries
 * bound through SelectedItemBinding for catalog values. The row item becomes an
 * IAttributeValueProviderViewModel by a direct cast or, when an Extractor is set, by that
 * delegate, and is then indexed by the attribute key. Catalog entries are looked up in Catalogs by
 * the catalog's Uuid and wrapped together with Configuration. Copying writes a catalog value's
 * model text, and pasting maps text back onto a matching entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Setter = System.Windows.Setter;
using Style = System.Windows.Style;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AdaptiveAttributeColumn : AttributeColumn
    {
        /// <summary>
        /// Registered with a null default; GenerateEditingElement binds the combo box's
        /// SelectedItem through it, so it needs a binding before a catalog cell enters edit mode.
        /// </summary>
        public static readonly DependencyProperty SelectedItemBindingProperty = DependencyProperty.Register("SelectedItemBinding", typeof(BindingBase), typeof(AdaptiveAttributeColumn), new PropertyMetadata(null));

        /// <summary>
        /// Built on first access, sealed, and shared by every column instance.
        /// </summary>
        private static Style _DefaultComboBoxElementStyle;
        private static Style _DefaultDoubleTextBoxElementStyle;
        private static Style _DefaultElementStyle;

        static AdaptiveAttributeColumn()
        {
            // Gives this type DefaultElementStyle as the ElementStyle default, so every instance
            // starts with it unless one is assigned explicitly.
            ElementStyleProperty.OverrideMetadata(typeof(AdaptiveAttributeColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
        }

        public AdaptiveAttributeColumn(AbstractAttributeDefinition attribute, CatalogCollection catalogs, Configuration configuration, Func<object, IAttributeValueProviderViewModel> extractor = null)
                : base(attribute, extractor)
        {
            Catalogs = catalogs;
            Configuration = configuration;
        }

        public CatalogCollection Catalogs { get; }
        public Configuration Configuration { get; }

        public override BindingBase ClipboardContentBinding
        {
            // Reading always yields null, while an assigned binding still goes to the base
            // property.
            get => null;
            set => base.ClipboardContentBinding = value;
        }

        public static Style DefaultElementStyle
        {
            get
            {
                if (_DefaultElementStyle == null)
                {
                    // Based on the 'TableTextBlockStyle' resource when that lookup returns a
                    // Style; otherwise the new style has no base.
                    var style = new Style(typeof(AttributeTableTextBlock), Resources["TableTextBlockStyle"] as Style);

                    // Sealing makes the style immutable so one instance can be shared by all
                    // cells; changing its setters afterwards throws.
                    style.Seal();
                    _DefaultElementStyle = style;
                }

                return _DefaultElementStyle;
            }
        }

        public static Style DefaultComboBoxElementStyle
        {
            get
            {
                if (_DefaultComboBoxElementStyle == null)
                {
                    // Editable, so an entry can be typed as well as picked from the list.
                    var style = new Style(typeof(ComboBox))
                    {
                        Setters =
                        {
                            new Setter(ComboBox.IsEditableProperty, true),
                            new Setter(ComboBox.BorderThicknessProperty, new Thickness(0)),
                            new Setter(ComboBox.PaddingProperty, new Thickness(2, 0, 2, 0)),
                            new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left),
                            new Setter(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                            new Setter(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                        }
                    };
                    style.Seal();
                    _DefaultComboBoxElementStyle = style;
                }

                return _DefaultComboBoxElementStyle;
            }
        }

        public static Style DefaultDoubleTextBoxElementStyle
        {
            get
            {
                if (_DefaultDoubleTextBoxElementStyle == null)
                {
                    var style = new Style(typeof(DoubleTextBox))
                    {
                        Setters =
                        {
                            new Setter(TextBox.BorderThicknessProperty, new Thickness(0)),
                            new Setter(TextBox.PaddingProperty, new Thickness(2, 1, 2, 1)),
                            new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right),
                            new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                            new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch)
                        }
                    };
                    style.Seal();
                    _DefaultDoubleTextBoxElementStyle = style;
                }

                return _DefaultDoubleTextBoxElementStyle;
            }
        }

        public BindingBase SelectedItemBinding
        {
            get => (BindingBase)GetValue(SelectedItemBindingProperty);
            set => SetValue(SelectedItemBindingProperty, value);
        }

        #region Generate Elements

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Display uses the adaptive text block for every value type; the choice by type
            // happens only when editing.
            var block = new AdaptiveAttributeTextBlock(Attribute, Extractor);

            ApplyStyle(false, false, block);

            return block;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // A row that is itself the provider is used directly, but a configured Extractor takes
            // precedence and its result replaces the cast even when it is null.
            IAttributeValueProviderViewModel view = dataItem as IAttributeValueProviderViewModel;

            if (Extractor != null)
                view = Extractor(dataItem);
            // With no provider, or no value under this attribute key, editing is left to the base
            // column.
            if (view == null)
                return base.GenerateEditingElement(cell, dataItem);

            AttributeValueViewModel value = view[Attribute.Key];
            if (value == null)
                return base.GenerateEditingElement(cell, dataItem);

            // Doubles bind the column's Binding to DoubleTextBox.Value rather than to Text, so the
            // editor works on the numeric value.
            if (value.DataType == typeof(double))
            {
                var element = new DoubleTextBox();

                BindingOperations.SetBinding(element, DoubleTextBox.ValueProperty, Binding);
                element.Style = DefaultDoubleTextBoxElementStyle;

                return element;
            }

            // Both checks are needed, because the catalog view model supplies the Uuid that
            // selects the entry list.
            if (value.DataType == typeof(CatalogEntry) && value is CatalogAttributeValueViewModel catalogValue)
            {
                var catalog = Catalogs[catalogValue.Catalog.Uuid];
                // The ?. chain leaves options null when the catalog or its entries are missing,
                // which gives an empty combo box; Select is deferred, so wrappers are created anew
                // on each enumeration.
                var options = catalog?.CatalogEntries?.Select(e => new EquatableCatalogEntryViewModel(e, Configuration));
                var combobox = new ComboBox();

                BindingOperations.SetBinding(combobox, Selector.SelectedItemProperty, SelectedItemBinding);

                combobox.ItemsSource = options;
                combobox.Style = DefaultComboBoxElementStyle;

                return combobox;
            }

            // Every other data type is rejected here instead of falling back to the base editor.
            throw new NotSupportedException("AdaptiveAttributeColumn currently only supports double and catalog values (for attributive measurement value)");
        }

        #endregion

        public override void OnPastingCellClipboardContent(object item, object cellContent)
        {
            // Resolves the provider the same way as GenerateEditingElement, so pasting and editing
            // see the same value.
            IAttributeValueProviderViewModel view = item as IAttributeValueProviderViewModel;

            if (Extractor != null)
                view = Extractor(item);
            if (view == null)
            {
                base.OnPastingCellClipboardContent(item, cellContent);
                return;
            }

            AttributeValueViewModel value = view[Attribute.Key];
            // Non-catalog values pass the raw pasted content unchanged to the base column.
            if (!(value is CatalogAttributeValueViewModel catalogValue))
            {
                base.OnPastingCellClipboardContent(item, cellContent);
                return;
            }

            var catalog = Catalogs[catalogValue.Catalog.Uuid];
            var options = catalog?.CatalogEntries?.Select(e => new EquatableCatalogEntryViewModel(e, Configuration));
            // A missing catalog or entry list also pastes the raw content.
            if (options == null)
            {
                base.OnPastingCellClipboardContent(item, cellContent);
                return;
            }

            // Compares the pasted text with each entry's ToString ordinally and case-sensitively
            // and takes the first hit; with no match, null is pasted, so pasting 'ok' does not
            // select an entry whose text is 'OK'.
            var newValue = options.FirstOrDefault(selection => string.Equals(selection.ToString(), cellContent?.ToString()));
            base.OnPastingCellClipboardContent(item, newValue);
        }

        public override object OnCopyingCellClipboardContent(object item)
        {
            // Only a direct cast is used here; Extractor is not consulted when copying.
            var value  = item is IAttributeValueProviderViewModel view ? view[Attribute.Key] : null;
            // Falls back to the base column when the row is not a provider, or when the value is
            // not a catalog value or has no ValueViewModel.
            return (value as CatalogAttributeValueViewModel)?.ValueViewModel?.Model.ToString() ?? base.OnCopyingCellClipboardContent(item);
        }
    }
}
