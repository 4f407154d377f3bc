/*
 * A combo box whose drop-down, through the PART_Table data grid in its template, lists catalog
 * entries in columns built from the catalog's valid attributes. Setting Catalog or Configuration
 * rebuilds Columns; setting Filter installs a substring filter on the default collection view of
 * ItemsSource, and closing the drop-down clears it again. When the item list changes, the earlier
 * selection is kept if still present, otherwise the first remaining entry is chosen while a filter
 * is typed. Choosing a row in the drop-down table sets SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public class CatalogComboBox : ComboBox
	{
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns), typeof(ICollection<DataGridColumnViewModel>), typeof(CatalogComboBox));
		public static readonly DependencyProperty CatalogProperty = DependencyProperty.Register(nameof(Catalog), typeof(Catalog), typeof(CatalogComboBox), new PropertyMetadata(null, OnChanged));
		public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register(nameof(Configuration), typeof(Configuration), typeof(CatalogComboBox), new PropertyMetadata(null, OnChanged));
		/// <summary>
		/// Filter changes go through OnFilterChanged, which installs the predicate on the items'
		/// collection view again.
		/// </summary>
		public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(nameof(Filter), typeof(string), typeof(CatalogComboBox), new PropertyMetadata(null, OnFilterChanged));

		static CatalogComboBox()
		{
			// Makes WPF look up the theme style keyed by CatalogComboBox instead of the plain
			// ComboBox style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CatalogComboBox), new FrameworkPropertyMetadata(typeof(CatalogComboBox)));
		}

		public string Filter
		{
			get => (string) GetValue(FilterProperty);
			set => SetCurrentValue(FilterProperty, value);
		}

		public CatalogComboBox()
		{
		}

		/// <summary>
		/// Setting Catalog first runs CreateColumns while Configuration is still null, giving an
		/// empty list; setting Configuration then runs it again and builds the full set.
		/// </summary>
		public CatalogComboBox(Catalog catalog, Configuration configuration)
		{
			Catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
			Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public Catalog Catalog
		{
			get => (Catalog) GetValue(CatalogProperty);
			set => SetCurrentValue(CatalogProperty, value);
		}

		public Configuration Configuration
		{
			get => (Configuration) GetValue(ConfigurationProperty);
			set => SetCurrentValue(ConfigurationProperty, value);
		}

		public ICollection<DataGridColumnViewModel> Columns
		{
			get => (ICollection<DataGridColumnViewModel>) GetValue(ColumnsProperty);
			set => SetCurrentValue(ColumnsProperty, value);
		}

		private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as CatalogComboBox)?.RefreshFiltering();
		}

		private void RefreshFiltering()
		{
			var source = ItemsSource;
			if (source == null) return;

			// There is one default view per source collection, so this filter also applies to
			// every other control showing that collection through its default view, such as other
			// combos sharing a column's ItemsSource.
			var collectionView = CollectionViewSource.GetDefaultView(source);
			if (collectionView == null) return;

			collectionView.Filter = item =>
			{
				// The filter is read each time an item is tested, so the predicate follows the
				// current value. Empty or blank text shows everything; otherwise a
				// case-insensitive substring match decides, so "ab" keeps "xABy", and items with
				// null text are hidden.
				var filter = GetValue(FilterProperty) as string;

				if (string.IsNullOrWhiteSpace(filter))
					return true;

				var content = item?.ToString();

				if (content == null)
					return false;

				return CultureInfo.CurrentUICulture.CompareInfo.IndexOf(content, filter, CompareOptions.OrdinalIgnoreCase) >= 0;
			};
		}

		private DataGrid _Table;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Without a PART_Table data grid in the template, choosing in the table cannot change
			// SelectedItem.
			_Table = GetTemplateChild("PART_Table") as DataGrid;

			if (_Table != null)
			{
				_Table.SelectionChanged += OnTableSelectionChanged;
			}
		}

		protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// The selection is captured before the base handler runs because the base handling of
			// item changes may reset it.
			CoerceValue(SelectedItemProperty);
			var selectedItem = SelectedItem;
			base.OnItemsChanged(e);

			// Before the control is loaded, whatever selection the base handling left stays as it
			// is.
			if (!IsLoaded) return;

			var itemEntries = Items
				.OfType<EquatableCatalogEntryViewModel>()
				.AllowNull()
				.ToArray();

			var containsSelectedItem = itemEntries.Contains(selectedItem);

			// Example: the filter narrows the list to X1 and X2 while Y was selected; Y is gone
			// and a filter is set, so X1 becomes selected. If Y is still listed, it is set back
			// instead.
			if (selectedItem != null && containsSelectedItem)
			{
				SetCurrentValue(SelectedItemProperty, selectedItem);
			}
			else if (itemEntries.Any() && !containsSelectedItem && !string.IsNullOrEmpty(Filter))
			{
				SetCurrentValue(SelectedItemProperty, itemEntries.First());
			}
		}

		private void OnTableSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded) return;

			// A cleared table selection leaves SelectedItem unchanged.
			if (_Table.SelectedItem != null)
			{
				SetCurrentValue(SelectedItemProperty, _Table.SelectedItem);
			}
		}

		private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is CatalogComboBox combo)
			{
				combo.CreateColumns();
			}
		}


		private void CreateColumns()
		{
			// Without both objects there is nothing to describe, so Columns becomes an empty list
			// rather than null.
			if (Catalog is null || Configuration is null)
			{
				Columns = new List<DataGridColumnViewModel>();
				return;
			}

			var columns = new List<DataGridColumnViewModel>
						  {
							  new DataGridTextColumnViewModel("Key", ResourceHelper.Get<CatalogComboBox>("Entry"))
							  {
								  Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto),
								  CanToggleVisibility = false,
								  CanUserReorder = false,
								  CanUserResize = false,
								  CanUserSort = true
							  }
						  };

			// Each valid attribute that has a definition adds a column bound to the indexer path
			// of its key, so key 1001 gives path ".[1001]" and description "K1001"; keys without a
			// definition get no column.
			foreach (var key in Catalog.ValidAttributes)
			{
				var definition = Configuration.GetDefinition(key);
				if (definition != null)
				{
					columns.Add(new DataGridTextColumnViewModel(String.Format(".[{0}]", key), definition.Description)
								{
									Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto),
									Description = String.Format("K{0}", key),
									CanToggleVisibility = false,
									CanUserReorder = false,
									CanUserResize = false,
									CanUserSort = true
								});
				}
			}

			Columns = columns;
		}

		protected override void OnDropDownClosed(EventArgs e)
		{
			base.OnDropDownClosed(e);
			// Clearing the filter runs OnFilterChanged, so the next opening shows all entries
			// again.
			SetCurrentValue(FilterProperty, null);
		}
	}
}
