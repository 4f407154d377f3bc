/*
 * Defines a data grid column for catalog attributes that shows each cell as an
 * AttributeTableTextBlock and edits it with a CatalogComboBox offering the entries of the shared
 * ItemsSource. The catalog and configuration given to the constructor go into every editing combo
 * box, where they decide the columns of its drop-down table. Copying turns a row's catalog value
 * into its model's text, while paste and Convert go the other way by finding the first ItemsSource
 * entry whose ToString equals the text. Default styles come from a packed XAML dictionary and are
 * built on first use, then sealed so that one instance serves every column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public class CatalogAttributeColumn : DataGridComboBoxColumn, IDataGridTypedColumn, IAttributeColumn
	{
		/// <summary>
		/// Static field initializers run before the static constructor, so this dictionary is
		/// already loaded when the static constructor asks DefaultElementStyle and
		/// DefaultEditingElementStyle for styles taken from it.
		/// </summary>
		private static readonly ResourceDictionary Resources = new ResourceDictionary {Source = new Uri("pack://application:,,,/Report.Framework;component/Zenlelio/WELVIREL/NGPS/Data/Qdb/Controls/Wpf/AttributeGrid/AttributeTableTemplates.xaml")};

		public override BindingBase ClipboardContentBinding
		{
			get => null;
			set => base.ClipboardContentBinding = value;
		}

		private readonly Catalog _Catalog;
		private readonly Configuration _Configuration;

		/// <summary>
		/// Attribute, catalog, configuration and itemsSource are all required; extractor may be
		/// null and is handed unchanged to every display text block.
		/// </summary>
		public CatalogAttributeColumn(AbstractAttributeDefinition attribute, Catalog catalog, Configuration configuration, IEnumerable itemsSource, Func<object, IAttributeValueProviderViewModel> extractor = null)
		{
			if (attribute == null) throw new ArgumentNullException(nameof(attribute));
			if (catalog == null) throw new ArgumentNullException(nameof(catalog));
			if (configuration == null) throw new ArgumentNullException(nameof(configuration));
			if (itemsSource == null) throw new ArgumentNullException(nameof(itemsSource));

			_Catalog = catalog;
			_Configuration = configuration;
			ItemsSource = itemsSource;
			Attribute = attribute;
			Extractor = extractor;
		}

		static CatalogAttributeColumn()
		{
			// Making the shared styles the type's metadata default means a column gets them unless
			// ElementStyle or EditingElementStyle is set on it directly.
			EditingElementStyleProperty.OverrideMetadata(typeof(CatalogAttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
			ElementStyleProperty.OverrideMetadata(typeof(CatalogAttributeColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
		}

		private static Style _DefaultEditingElementStyle;

		public static Style DefaultElementStyle
		{
			get
			{
				if (_DefaultElementStyle is null)
				{
					var localStyle = new Style(typeof(AttributeTableTextBlock), Resources["TableTextBlockStyle"] as Style);
					localStyle.Seal();
					_DefaultElementStyle = localStyle;
				}

				return _DefaultElementStyle;
			}
		}

		public static Style DefaultEditingElementStyle
		{
			get
			{
				if (_DefaultEditingElementStyle is null)
				{
					var localStyle = new Style(typeof(CatalogComboBox), Resources["CatalogComboBoxStyle"] as Style);
					localStyle.Seal();
					_DefaultEditingElementStyle = localStyle;
				}

				return _DefaultEditingElementStyle;
			}
		}

		private static Style _DefaultElementStyle;

		private void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
		{
			var style = PickStyle(isEditing, defaultToElementStyle);
			if (style != null)
			{
				element.Style = style;
			}
		}

		/// <summary>
		/// In editing mode with defaultToElementStyle set and no EditingElementStyle, the display
		/// style is used instead; a null result leaves the element's own style in place.
		/// </summary>
		private Style PickStyle(bool isEditing, bool defaultToElementStyle)
		{
			var style = isEditing ? EditingElementStyle : ElementStyle;
			if (isEditing && defaultToElementStyle && style == null)
			{
				style = ElementStyle;
			}

			return style;
		}

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			var elt = new AttributeTableTextBlock(Attribute, Extractor);
			ApplyStyle(false, false, elt);
			return elt;
		}

		/// <summary>
		/// A null binding clears any existing binding on the property rather than leaving an
		/// earlier one in effect.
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
		/// A new combo box is made for every edit; SelectedItemBinding carries the choice into the
		/// row, and every combo receives the same ItemsSource instance as the column.
		/// </summary>
		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			var combo = new CatalogComboBox(_Catalog, _Configuration);

			ApplyBinding(SelectedItemBinding, combo, Selector.SelectedItemProperty);
			combo.ItemsSource = ItemsSource;

			ApplyStyle(true, false, combo);

			return combo;
		}

		public override void OnPastingCellClipboardContent(object item, object cellContent)
		{
			// Matches the pasted text against each entry's ToString with ordinal comparison, so
			// pasting "A1" picks the first entry that prints as "A1"; text with no match, or null
			// content, hands null to the base.
			var content = ItemsSource.Cast<object>().FirstOrDefault(selection => string.Equals(selection.ToString(), cellContent?.ToString()));
			base.OnPastingCellClipboardContent(item, content);
		}

		public override object OnCopyingCellClipboardContent(object item)
		{
			// Reads the row item itself as the value provider, not through Extractor; any other
			// row type, a non-catalog value under this key, or a missing ValueViewModel copies
			// null.
			if (item is IAttributeValueProviderViewModel provider
			    && provider[Attribute.Key] is CatalogAttributeValueViewModel catalogProvider)
			{
				return catalogProvider.ValueViewModel?.Model.ToString();
			}

			return null;
		}

		public AbstractAttributeDefinition Attribute { get; }
		public Func<object, IAttributeValueProviderViewModel> Extractor { get; }

		/// <summary>
		/// GenerateElement ignores its cell and data item, so passing null for both still yields a
		/// working text block.
		/// </summary>
		public AttributeTableTextBlock GetElement()
		{
			return GenerateElement(null, null) as AttributeTableTextBlock;
		}

		public Type ColumnType => typeof(string);

		/// <summary>
		/// Non-string values pass through unchanged; a string becomes the first entry whose text
		/// equals it, or null. Every ItemsSource item must be an EquatableCatalogEntryViewModel
		/// here, or Cast throws when it reaches one.
		/// </summary>
		public object Convert(object value)
		{
			if (!(value is string content)) return value;

			return ItemsSource
				.Cast<EquatableCatalogEntryViewModel>()
				.FirstOrDefault(e => string.Equals(e.ToString(), content));
		}
	}
}
