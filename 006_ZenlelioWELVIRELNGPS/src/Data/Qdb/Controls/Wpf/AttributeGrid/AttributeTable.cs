/*
 * Extends the data grid with a column layout (order, visibility and width) stored in
 * TableColumnSettings under TableName. ApplyTableLayout reads the stored layout when the template,
 * the columns or TableName change. SaveTableLayout writes the layout back after resizes, reorders,
 * visibility toggles and auto-sizing. _IsApplyingTableLayout blocks re-entry and suppresses
 * display-index saves while a layout is applied or deferred, and _AppliedTableLayout keeps saving
 * off until a layout has been applied. The grid also routes header sorting to the view model's
 * comparers and refuses edits on cells that have no value source.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using GalaSoft.MvvmLight.CommandWpf;

using Xceed.Wpf.Toolkit.Core.Utilities;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeTable : DataGridEx
    {
        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(AttributeTable), new PropertyMetadata(null, OnTableSettingsChanged));
        public static readonly DependencyProperty ColumnHeaderContextMenuProperty = DependencyProperty.Register("ColumnHeaderContextMenu", typeof(ContextMenu), typeof(AttributeTable), new PropertyMetadata(null));
        public static readonly DependencyProperty UseBuiltInSortingProperty = DependencyProperty.Register("UseBuiltInSorting", typeof(bool), typeof(AttributeTable), new PropertyMetadata(false));
        /// <summary>
        /// Set while a layout is being applied, or between DeferTableLayoutChanges and
        /// ResumeTableLayoutChanges. While set, ApplyTableLayout returns at once and
        /// OnColumnDisplayIndexChanged skips saving.
        /// </summary>
        private bool _IsApplyingTableLayout;
        /// <summary>
        /// Becomes true the first time a layout is applied and is never reset; until then,
        /// SaveTableLayout does nothing, so default column settings cannot replace the stored ones
        /// before they have been read.
        /// </summary>
        private bool _AppliedTableLayout;

        public AttributeTable()
        {
            this.Columns.CollectionChanged += this.OnColumnsCollectionChanged;
        }

        public ICommand SaveTableLayoutCommand => new RelayCommand(this.SaveTableLayout);

        /// <summary>
        /// The can-execute check reads CanToggleVisibility from the column passed as the command
        /// parameter.
        /// </summary>
        public RelayCommand<DataGridColumn> ToggleColumnVisibilityCommand => new RelayCommand<DataGridColumn>(this.ToggleColumnVisibility, c => (bool)c.GetValue(DataGridColumnProperties.CanToggleVisibilityProperty));

        public string TableName
        {
            get => (string)this.GetValue(TableNameProperty);
            set => this.SetValue(TableNameProperty, value);
        }

        public ContextMenu ColumnHeaderContextMenu
        {
            get => (ContextMenu)this.GetValue(ColumnHeaderContextMenuProperty);
            set => this.SetValue(ColumnHeaderContextMenuProperty, value);
        }

        public bool UseBuiltInSorting
        {
            get => (bool)this.GetValue(UseBuiltInSortingProperty);
            set => this.SetValue(UseBuiltInSortingProperty, value);
        }

        /// <summary>
        /// Changing TableName re-applies the layout stored under the new name.
        /// </summary>
        private static void OnTableSettingsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((AttributeTable)sender).ApplyTableLayout();
        }

        /// <summary>
        /// Every column resize is written to the stored layout.
        /// </summary>
        protected override void OnColumnSizeChanged(object sender, SizeChangedInfo e)
        {
            base.OnColumnSizeChanged(sender, e);
            this.SaveTableLayout();
        }

        /// <summary>
        /// Sets each resizable column to the widest of its header and, for ITableColumn or
        /// IAttributeColumn columns, the text of every item; other resizable columns get Auto. For
        /// example, a header width of 60 gives 62, and an item text of 80 in a block with margins
        /// 2+2 and padding 3+3 gives 90, so the column is 90 wide.
        /// </summary>
        protected override void AutoSizeAllColumns()
        {
            foreach (DataGridColumn column in this.Columns)
            {
                if (!column.CanUserResize)
                {
                    continue;
                }

                double width = 0;

                // A detached header, built from the column's template, content and style, is
                // measured with unlimited space to find its natural width; an infinite or NaN
                // result leaves the width at 0.
                DataGridColumnHeader header = new DataGridColumnHeader()
                {
                    ContentTemplate = column.HeaderTemplate,
                    Content = column.Header,
                    Style = column.HeaderStyle,
                };

                header.ApplyTemplate();
                header.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (!double.IsInfinity(header.DesiredSize.Width) && !double.IsNaN(header.DesiredSize.Width))
                {
                    width = header.DesiredSize.Width + 2;
                }

                bool isDynamic = false;
                if (column is ITableColumn tableColumn)
                {
                    isDynamic = true;

                    // One element is reused for every item by switching its DataContext, and the
                    // element's horizontal margin and padding are added on top of each measured
                    // text width.
                    TableTextBlock textBlock = tableColumn.GetElement();
                    double horizontalPadding = textBlock.Margin.Left + textBlock.Margin.Right + textBlock.Padding.Left + textBlock.Padding.Right;

                    foreach (object item in this.Items)
                    {
                        textBlock.DataContext = item;
                        width = Math.Max((textBlock.MeasureText() + horizontalPadding), width);
                    }
                }

                // A column that implements both interfaces is measured twice and keeps the larger
                // width.
                if (column is IAttributeColumn attributeColumn)
                {
                    isDynamic = true;

                    AttributeTableTextBlock textBlock = attributeColumn.GetElement();
                    double horizontalPadding = textBlock.Margin.Left + textBlock.Margin.Right + textBlock.Padding.Left + textBlock.Padding.Right;

                    foreach (object item in this.Items)
                    {
                        textBlock.DataContext = item;
                        width = Math.Max((textBlock.MeasureText() + horizontalPadding), width);
                    }
                }

                column.Width = isDynamic ? new DataGridLength(width) : DataGridLength.Auto;
            }

            // Stores the new widths; they are absolute, so they are saved as pixels.
            SaveTableLayout();
        }

        /// <summary>
        /// While a layout is applied or deferred, both the base handling and saving are skipped, so
        /// DisplayIndex assignments from ApplyTableLayout are not written back part-way through.
        /// </summary>
        protected override void OnColumnDisplayIndexChanged(DataGridColumnEventArgs e)
        {
            if (this._IsApplyingTableLayout)
            {
                return;
            }

            base.OnColumnDisplayIndexChanged(e);
            this.SaveTableLayout();
        }

        /// <summary>
        /// A right-click on a column header opens ColumnHeaderContextMenu instead of the default
        /// menu, with the header in Tag so menu items can reach its column. Elsewhere, or when no
        /// menu is set, the base behavior runs.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            ContextMenu menu = this.ColumnHeaderContextMenu;
            DataGridColumnHeader header = VisualTreeHelperEx.FindAncestorByType<DataGridColumnHeader>(e.OriginalSource as Visual);

            if (menu != null && header != null)
            {
                menu.Tag = header;
                menu.PlacementTarget = this;

                this.ToggleColumnVisibilityCommand.RaiseCanExecuteChanged();

                menu.IsOpen = true;
                e.Handled = true;
            }
            else
            {
                base.OnContextMenuOpening(e);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ApplyTableLayout();
        }

        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ApplyTableLayout();
        }

        /// <summary>
        /// Needs columns, loaded settings and a non-blank TableName. Stored entries are matched to
        /// columns by the Name attached property. Reorderable columns take display indices in
        /// stored order, counting up from the number of non-reorderable columns; reorderable
        /// columns absent from the settings then follow in collection order. For example, one fixed
        /// column, stored order C, A and an unsaved B give C 1, A 2, B 3. Stored entries with no
        /// matching column are ignored.
        /// </summary>
        private void ApplyTableLayout()
        {
            if (!this.Columns.Any() || TableColumnSettings.Settings == null || string.IsNullOrWhiteSpace(this.TableName) || this._IsApplyingTableLayout)
            {
                return;
            }

            this._IsApplyingTableLayout = true;
            this._AppliedTableLayout = true;

            var tableDefinition = TableColumnSettings.Settings[this.TableName];
            int reorderableStartIndex = this.Columns.Count(c => !c.CanUserReorder);
            var usedColumns = new System.Collections.Generic.List<DataGridColumn>(this.Columns.Where(c => c.CanUserReorder));

            foreach (var columnDefinition in tableDefinition)
            {
                var column = this.Columns.FirstOrDefault(c => (c.GetValue(DataGridColumnProperties.NameProperty) as string) == columnDefinition.Key);
                if (column != null)
                {
                    // Visibility is restored only for columns whose visibility the user may
                    // toggle, and stored widths only for resizable columns.
                    if ((bool)column.GetValue(DataGridColumnProperties.CanToggleVisibilityProperty))
                    {
                        column.Visibility = columnDefinition.Visible ? Visibility.Visible : Visibility.Collapsed;
                    }

                    if (column.CanUserReorder)
                    {
                        column.DisplayIndex = reorderableStartIndex++;
                    }
                    usedColumns.Remove(column);

                    if (columnDefinition.Width != null && column.CanUserResize)
                    {
                        column.Width = (DataGridLength)columnDefinition.Width;
                    }
                }
            }

            foreach (var remainingColumn in usedColumns)
            {
                if (remainingColumn.CanUserReorder)
                {
                    remainingColumn.DisplayIndex = reorderableStartIndex++;
                }
            }

            this._IsApplyingTableLayout = false;
        }

        /// <summary>
        /// Rebuilds the table's settings in current display order. Columns without a Name are
        /// skipped. A column keeps its stored width unless it now has an absolute width, which is
        /// truncated to whole pixels (123.7 becomes 123). Columns that cannot be toggled are always
        /// saved as visible. Stored entries for columns not in the grid are appended unchanged, so
        /// their settings survive.
        /// </summary>
        private void SaveTableLayout()
        {
            if (TableColumnSettings.Settings == null || string.IsNullOrWhiteSpace(this.TableName) || !this._AppliedTableLayout)
            {
                return;
            }
            // Duplicate keys in the stored table collapse to one entry, so ToDictionary does not
            // throw.
            var oldColumns = TableColumnSettings.Settings[this.TableName]
                .Distinct(c => c.Key)
                .ToDictionary(c => c.Key, c => c);

            var newTable = new System.Collections.Generic.List<TableColumnSettings.Column>();

            foreach (var column in this.Columns.OrderBy(c => c.DisplayIndex))
            {
                string key = column.GetValue(DataGridColumnProperties.NameProperty) as string;
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                int? width = null;
                if (oldColumns.ContainsKey(key))
                {
                    width = oldColumns[key].Width;
                }
                if (column.Width.IsAbsolute)
                {
                    width = (int)column.Width.DisplayValue;
                }

                bool canToggleVisibility = (bool)column.GetValue(DataGridColumnProperties.CanToggleVisibilityProperty);

                newTable.Add(new TableColumnSettings.Column
                {
                    Key = key,
                    Visible = column.Visibility == Visibility.Visible || !canToggleVisibility,
                    Width = width
                });
                // Removing each matched key leaves, at the end, only entries for columns that are
                // not in the grid.
                oldColumns.Remove(key);
            }

            newTable.AddRange(oldColumns.Values);

            // Clearing first makes the new list replace the stored one instead of adding to it.
            TableColumnSettings.Settings.ClearTable(this.TableName);
            TableColumnSettings.Settings.AddColumns(this.TableName, newTable);
        }

        /// <summary>
        /// Must be paired with ResumeTableLayoutChanges; until then no layout is applied and
        /// display-index changes are not saved.
        /// </summary>
        public void DeferTableLayoutChanges()
        {
            this._IsApplyingTableLayout = true;
        }

        /// <summary>
        /// Clears the flag and applies the stored layout once for all the changes made in between.
        /// </summary>
        public void ResumeTableLayoutChanges()
        {
            this._IsApplyingTableLayout = false;
            this.ApplyTableLayout();
        }

        /// <summary>
        /// Saves immediately, so the toggled state is stored.
        /// </summary>
        private void ToggleColumnVisibility(DataGridColumn column)
        {
            column.Visibility = column.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;

            this.SaveTableLayout();
        }

        /// <summary>
        /// The base sort runs first, and with UseBuiltInSorting that is all. Otherwise, with an
        /// IAttributeItemProviderViewModel as DataContext, the clicked column replaces all sort
        /// descriptions with one, so any earlier sort column is dropped. Attribute columns compare
        /// by attribute key through their extractor. Other columns ask the view model for a
        /// comparer by Name and leave sorting unchanged when none is returned. A column with no
        /// SortDirection sorts ascending.
        /// </summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            if (this.UseBuiltInSorting)
            {
                return;
            }

            IAttributeItemProviderViewModel viewModel = this.DataContext as IAttributeItemProviderViewModel;

            if (viewModel == null)
            {
                return;
            }

            if (eventArgs.Column is IAttributeColumn attributeColumn)
            {
                viewModel.SortingViewModel.SortDescriptions.SetItems(new[]
                {
                    new AttributeItemSortDescription(new AttributeValueProviderComparer(attributeColumn.Attribute.Key, attributeColumn.Extractor), eventArgs.Column.SortDirection ?? ListSortDirection.Ascending)
                });

                return;
            }

            string columnName = eventArgs.Column.GetValue(DataGridColumnProperties.NameProperty) as string;
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }

            var comparer = viewModel.GetComparer(columnName);
            if (comparer != null)
            {
                viewModel.SortingViewModel.SortDescriptions.SetItems(new[]
                {
                    new AttributeItemSortDescription(comparer, eventArgs.Column.SortDirection ?? ListSortDirection.Ascending)
                });
            }
        }

        /// <summary>
        /// Only narrows what the base allows. A cell cannot be edited when its attribute column's
        /// extractor returns nothing for the row, or when a table column finds no row context or no
        /// cell context.
        /// </summary>
        protected override void OnCanExecuteBeginEdit(CanExecuteRoutedEventArgs e)
        {
            base.OnCanExecuteBeginEdit(e);
            if (!e.CanExecute)
            {
                return;
            }

            if (e.OriginalSource is UIElement original && original != this && original != null)
            {
                DataGridCell cell = VisualTreeHelperEx.FindAncestorByType<DataGridCell>(original);

                if (cell?.Column is IAttributeColumn attributeColumn && attributeColumn.Extractor != null && attributeColumn.Extractor(cell.DataContext) == null)
                {
                    e.CanExecute = false;
                    e.Handled = true;
                    return;
                }

                if (cell?.Column is ITableColumn tableColumn)
                {
                    object rowContext = tableColumn.RowContextExtractor(cell.DataContext);
                    if (rowContext == null)
                    {
                        e.CanExecute = false;
                        e.Handled = true;
                        return;
                    }

                    if (tableColumn.CellContextExtractor(rowContext) == null)
                    {
                        e.CanExecute = false;
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
