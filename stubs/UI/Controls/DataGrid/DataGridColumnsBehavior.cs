// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridColumnsBehavior: keeps the
// columns of a data grid in line with a collection of column view models.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	[ContentProperty(nameof(Columns))]
	public class DataGridColumnsBehavior : DependencyObject
	{
		#region dependency properties

		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register(nameof(Columns), typeof(ICollection<DataGridColumnViewModel>), typeof(DataGridColumnsBehavior), new PropertyMetadata(null, OnColumnsChanged));

		/// <summary>The column view model a column was built from.</summary>
		public static readonly DependencyProperty DataContextProperty =
			DependencyProperty.RegisterAttached("DataContext", typeof(DataGridColumnViewModel), typeof(DataGridColumnsBehavior), new PropertyMetadata(null));

		#endregion

		#region properties

		public ICollection<DataGridColumnViewModel> Columns
		{
			get => (ICollection<DataGridColumnViewModel>)GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}

		/// <summary>The data grid whose columns this behavior builds.</summary>
		public System.Windows.Controls.DataGrid AssociatedObject { get; private set; }

		#endregion

		#region methods

		public static DataGridColumnViewModel GetDataContext(DependencyObject column) => (DataGridColumnViewModel)column.GetValue(DataContextProperty);

		public static void SetDataContext(DependencyObject column, DataGridColumnViewModel value) => column.SetValue(DataContextProperty, value);

		/// <summary>Starts building the columns of the data grid.</summary>
		public void Attach(System.Windows.Controls.DataGrid dataGrid)
		{
			AssociatedObject = dataGrid;
			UpdateColumns(null);
		}

		public void Detach()
		{
			RemoveColumns(Columns);
			AssociatedObject = null;
		}

		private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = (DataGridColumnsBehavior)d;
			if (e.OldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= behavior.Columns_CollectionChanged;
			if (e.NewValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += behavior.Columns_CollectionChanged;

			behavior.UpdateColumns((ICollection<DataGridColumnViewModel>)e.OldValue);
		}

		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (AssociatedObject == null)
				return;

			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				foreach (var column in AssociatedObject.Columns.Where(c => GetDataContext(c) != null).ToArray())
					AssociatedObject.Columns.Remove(column);
				AddColumns(Columns);
				return;
			}

			RemoveColumns(e.OldItems?.Cast<DataGridColumnViewModel>());
			AddColumns(e.NewItems?.Cast<DataGridColumnViewModel>());
		}

		/// <summary>Replaces the columns built for <paramref name="old"/> by those for <see cref="Columns"/>.</summary>
		protected virtual void UpdateColumns(ICollection<DataGridColumnViewModel> old)
		{
			RemoveColumns(old);
			AddColumns(Columns);
		}

		protected void RemoveColumns(IEnumerable<DataGridColumnViewModel> viewModels)
		{
			if (AssociatedObject == null || viewModels == null)
				return;

			foreach (var viewModel in viewModels)
			{
				var column = GetColumn(viewModel);
				if (column != null)
					AssociatedObject.Columns.Remove(column);
			}
		}

		protected void AddColumns(IEnumerable<DataGridColumnViewModel> viewModels)
		{
			if (AssociatedObject == null || viewModels == null)
				return;

			foreach (var viewModel in viewModels)
			{
				var column = CreateColumn(viewModel);
				if (column != null)
					AssociatedObject.Columns.Add(column);
			}
		}

		/// <summary>The column built for the view model, or null.</summary>
		protected virtual DataGridColumn GetColumn(DataGridColumnViewModel viewModel)
		{
			return AssociatedObject?.Columns.FirstOrDefault(c => GetDataContext(c) == viewModel);
		}

		/// <summary>Builds the column for a view model; text and template column view models are known here.</summary>
		protected virtual DataGridColumn CreateColumn(DataGridColumnViewModel viewModel)
		{
			DataGridColumn column;
			switch (viewModel)
			{
				case DataGridTextColumnViewModel text:
					column = new DataGridTextColumn { Binding = new Binding(text.Path) };
					break;
				case DataGridTemplateColumnViewModel template:
					column = new DataGridTemplateColumn { CellTemplate = template.CellTemplate };
					break;
				default:
					return null;
			}

			PrepareColumn(column, viewModel);
			return column;
		}

		/// <summary>Applies the settings of the view model that all kinds of columns share.</summary>
		protected void PrepareColumn(DataGridColumn column, DataGridColumnViewModel viewModel)
		{
			SetDataContext(column, viewModel);
			DataGridColumnProperties.SetName(column, viewModel.Name);
			DataGridColumnProperties.SetCanToggleVisibility(column, viewModel.CanToggleVisibility);

			column.Header = viewModel.Header;
			column.IsReadOnly = viewModel.IsReadOnly;
			column.CanUserSort = viewModel.CanUserSort;
			column.CanUserReorder = viewModel.CanUserReorder;
			column.CanUserResize = viewModel.CanUserResize;
			BindingOperations.SetBinding(column, DataGridColumn.WidthProperty, new Binding(nameof(DataGridColumnViewModel.Width)) { Source = viewModel, Mode = BindingMode.TwoWay });
			BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, new Binding(nameof(DataGridColumnViewModel.Visibility)) { Source = viewModel, Mode = BindingMode.TwoWay });
		}

		#endregion
	}
}
