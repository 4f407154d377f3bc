/*
 * Builds WPF DataGrid columns for attribute column view models and rebuilds them whenever the
 * Catalogs or Configuration dependency property changes. UpdateColumns removes the old columns,
 * then adds the current set, but only once both Configuration and Catalogs are set, or straight
 * away when catalog columns are disallowed. CreateColumn sends attribute view models to a private
 * overload and all other view models to the base class. The overload picks a column kind from the
 * attribute definition: command columns, the special keys 12005 and 1, the attribute's value type,
 * or a catalog column. Each kind binds the cell to the row's indexed attribute value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Api = Zenlelio.WELVIREL.PiWeb.Api;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    /// <summary>
    /// ContentProperty makes child elements written inside this behavior in XAML go into Columns.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class AttributeTableColumnsBehavior : TableColumnsBehavior
    {
        public static readonly DependencyProperty CatalogsProperty =
            DependencyProperty.Register(nameof(Catalogs), typeof(CatalogCollection), typeof(AttributeTableColumnsBehavior), new PropertyMetadata(null, OnCatalogsChanged));

        public static readonly DependencyProperty ConfigurationProperty =
            DependencyProperty.Register(nameof(Configuration), typeof(Api.DataService.Rest.Configuration), typeof(AttributeTableColumnsBehavior), new PropertyMetadata(null, OnConfigurationChanged));

        /// <summary>
        /// Defaults to true. When false, the catalog-specific branches in CreateColumn are skipped,
        /// and UpdateColumns adds columns without waiting for Configuration and Catalogs.
        /// </summary>
        public static readonly DependencyProperty AllowCatalogColumnsProperty =
            DependencyProperty.Register(nameof(AllowCatalogColumns), typeof(bool), typeof(AttributeTableColumnsBehavior), new PropertyMetadata(true));

        public bool AllowCatalogColumns
        {
            get => (bool)GetValue(AllowCatalogColumnsProperty);
            set => SetValue(AllowCatalogColumnsProperty, value);
        }

        public CatalogCollection Catalogs
        {
            get => (CatalogCollection)GetValue(CatalogsProperty);
            set => SetValue(CatalogsProperty, value);
        }

        public Api.DataService.Rest.Configuration Configuration
        {
            get => (Api.DataService.Rest.Configuration)GetValue(ConfigurationProperty);
            set => SetValue(ConfigurationProperty, value);
        }

        /// <summary>
        /// Passes the current Columns as the "old" set, so the existing grid columns are removed
        /// and the same view models are rebuilt against the new catalogs.
        /// </summary>
        private static void OnCatalogsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (AttributeTableColumnsBehavior)d;

            behavior.UpdateColumns(behavior.Columns);
        }

        /// <summary>
        /// Rebuilds in the same way as OnCatalogsChanged, because the column kinds and their entry
        /// view models depend on Configuration.
        /// </summary>
        private static void OnConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (AttributeTableColumnsBehavior)d;

            behavior.UpdateColumns(behavior.Columns);
        }

        /// <summary>
        /// Finds the grid column whose attached data context is this view model. It returns null
        /// for a null view model or when no column matches.
        /// </summary>
        protected override DataGridColumn GetColumn(DataGridColumnViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            return AssociatedObject.Columns.FirstOrDefault(c => DataGridColumnsBehavior.GetDataContext(c) == viewModel);
        }

        protected override DataGridColumn CreateColumn(DataGridColumnViewModel viewModel)
        {
            var attributeColumnViewModel = viewModel as AttributeColumnViewModel;

            if (attributeColumnViewModel != null)
            {
                return CreateColumn(attributeColumnViewModel);
            }

            return base.CreateColumn(viewModel);
        }

        /// <summary>
        /// Returns null when the definition is neither kind handled below, or when the catalog
        /// conditions are not met. In that case the column is not prepared and is left out of the
        /// grid.
        /// </summary>
        private DataGridColumn CreateColumn(AttributeColumnViewModel viewModel)
        {
            DataGridColumn column = null;
            var attributeDefinition = viewModel.AttributeDefinition;

            // Only a concrete AttributeDefinition enters this chain. A CatalogAttributeDefinition
            // is handled by the separate block further down.
            if (attributeDefinition is AttributeDefinition definition)
            {
                // "(0)" is replaced by the key passed as a path parameter, so a Path of "Values"
                // with key 4 binds Values[4].Value. Passing the key as a parameter lets WPF
                // resolve the indexer with the key's own type rather than a string.
                var binding = new Binding
                {
                    Path = new PropertyPath(viewModel.Path + "[(0)].Value", attributeDefinition.Key),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    ConverterCulture = CultureInfo.CurrentUICulture
                };

                // A command or command extractor takes precedence over every key and type rule
                // below.
                if (viewModel.Command != null || viewModel.CommandExtractor != null)
                {
                    column = new CommandAttributeColumn(definition, viewModel.Extractor)
                    {
                        Binding = binding,
                        CommandExtractor = viewModel.CommandExtractor,
                        Command = viewModel.Command
                    };
                }
                else if (definition.Key == 12005 && AllowCatalogColumns)
                {
                    // Used for key 12005 when catalog columns are allowed.
                    var comboBoxColumn = new DataGridComboBoxColumnEx();

                    // If Catalogs is null, the combo box column is still returned, but with no
                    // items, no selection binding and no modified-state binding.
                    if (Catalogs != null)
                    {
                        comboBoxColumn.ItemsSource = Catalogs;
                        // This one-way binding reads the value's SyncState through
                        // DataChangeToBoolConverter, so the column can show whether the value was
                        // modified.
                        comboBoxColumn.IsModifiedBinding = new Binding
                        {
                            Path = new PropertyPath(viewModel.Path + "[(0)].SyncState", attributeDefinition.Key),
                            Converter = new DataChangeToBoolConverter(),
                            Mode = BindingMode.OneWay,
                            ConverterCulture = CultureInfo.CurrentUICulture
                        };
                        // The stored value is converted to a Guid in both directions so that it
                        // matches the Uuid of a catalog item, named by SelectedValuePath; each
                        // item is displayed by its Name.
                        comboBoxColumn.SelectedValueBinding = new Binding
                        {
                            Path = new PropertyPath(viewModel.Path + "[(0)].Value", attributeDefinition.Key),
                            Mode = BindingMode.TwoWay,
                            Converter = new StringToGuidConverter(),
                            ConverterCulture = CultureInfo.CurrentUICulture,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        };
                        comboBoxColumn.DisplayMemberPath = "Name";
                        comboBoxColumn.SelectedValuePath = "Uuid";
                    }

                    column = comboBoxColumn;
                }
                else if (definition.Key == 1 && AllowCatalogColumns)
                {
                    // Used for key 1 when catalog columns are allowed. The selected item binds to
                    // ValueViewModel rather than Value.
                    var selectedItemBinding = new Binding
                    {
                        Path = new PropertyPath(viewModel.Path + "[(0)].ValueViewModel", attributeDefinition.Key),
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Mode = BindingMode.TwoWay,
                        ConverterCulture = CultureInfo.CurrentUICulture
                    };

                    // Catalogs and Configuration are passed as they stand; this branch does not
                    // check either for null.
                    column = new AdaptiveAttributeColumn(definition, Catalogs, Configuration, viewModel.Extractor)
                    {
                        Binding = binding,
                        SelectedItemBinding = selectedItemBinding
                    };
                }
                else
                {
                    // SortMemberPath formats the key directly into the string, so a Path of
                    // "Values" with key 7 sorts on "Values[7].Value". An attribute type not listed
                    // here throws.
                    switch (definition.Type)
                    {
                        case AttributeType.Text:
                            column = new AttributeColumn(definition, viewModel.Extractor)
                            {
                                SortMemberPath = $"{viewModel.Path}[{attributeDefinition.Key}].Value",
                                Binding = binding
                            };
                            break;
                        case AttributeType.Integer:
                            column = new IntegerAttributeColumn(definition, viewModel.Extractor)
                            {
                                SortMemberPath = $"{viewModel.Path}[{attributeDefinition.Key}].Value",
                                Binding = binding
                            };
                            break;
                        case AttributeType.Double:
                            column = new DoubleAttributeColumn(definition, viewModel.Extractor)
                            {
                                SortMemberPath = $"{viewModel.Path}[{attributeDefinition.Key}].Value",
                                Binding = binding
                            };
                            break;
                        case AttributeType.DateTime:
                            column = new DateTimeAttributeColumn(definition, viewModel.Extractor)
                            {
                                SortMemberPath = $"{viewModel.Path}[{attributeDefinition.Key}].Value",
                                Binding = binding
                            };
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown attribute type: {definition.Type}");
                    }
                }
            }

            // A catalog definition becomes a column only when catalog columns are allowed and
            // Configuration is set; otherwise column stays null.
            if (attributeDefinition is CatalogAttributeDefinition catalogAttributeDefinition && AllowCatalogColumns && Configuration != null)
            {
                var attributeCatalog = Catalogs[catalogAttributeDefinition.Catalog];

                // If the referenced catalog is not in Catalogs, the method returns before
                // PrepareColumn runs, so no column is created.
                if (attributeCatalog == null)
                    return null;

                // Each catalog entry is wrapped together with Configuration. When CatalogEntries
                // is null, an empty list is passed to the column instead.
                var catalog = attributeCatalog.CatalogEntries?.Select(e => new EquatableCatalogEntryViewModel(e, Configuration));
                var selectedItemBinding = new Binding
                {
                    Path = new PropertyPath(viewModel.Path + "[(0)].ValueViewModel", attributeDefinition.Key),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay,
                    ConverterCulture = CultureInfo.CurrentUICulture
                };

                column = new CatalogAttributeColumn(catalogAttributeDefinition, attributeCatalog, Configuration, catalog?.ToList() ?? new List<EquatableCatalogEntryViewModel>(), viewModel.Extractor)
                {
                    SelectedItemBinding = selectedItemBinding
                };
            }

            if (column == null)
                return null;

            // The base-class preparation runs only for columns that were actually created.
            PrepareColumn(column, viewModel);
            return column;
        }

        protected override void UpdateColumns(ICollection<DataGridColumnViewModel> old)
        {
            // Only an AttributeTable supports deferring layout; for any other grid, deferring and
            // resuming are both skipped.
            var table = AssociatedObject as AttributeTable;
            var columns = Columns;

            // Layout is deferred so that removing and re-adding every column is applied as one
            // layout change, which is resumed at the end.
            table?.DeferTableLayoutChanges();

            RemoveColumns(old);

            // If catalog columns are allowed but Configuration or Catalogs is still null, the grid
            // is left without columns until a later property change triggers a rebuild.
            if ((Configuration != null && Catalogs != null) || !AllowCatalogColumns)
                AddColumns(columns);

            if (table == null)
                return;

            table.ResumeTableLayoutChanges();
        }
    }
}
