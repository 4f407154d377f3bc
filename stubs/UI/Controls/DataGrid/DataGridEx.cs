// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridEx: a data grid that tells
// derived grids when a column changes its width and sizes its columns to their content when new items come.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public class DataGridEx : System.Windows.Controls.DataGrid
	{
		#region members

		private static readonly DependencyPropertyDescriptor _ActualWidthDescriptor =
			DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));

		#endregion

		#region constructors

		public DataGridEx()
		{
			Columns.CollectionChanged += Columns_CollectionChanged;
		}

		#endregion

		#region methods

		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (DataGridColumn column in e.OldItems ?? new DataGridColumn[0])
				_ActualWidthDescriptor.RemoveValueChanged(column, Column_ActualWidthChanged);

			foreach (DataGridColumn column in e.NewItems ?? new DataGridColumn[0])
				_ActualWidthDescriptor.AddValueChanged(column, Column_ActualWidthChanged);
		}

		private void Column_ActualWidthChanged(object sender, EventArgs e)
		{
			OnColumnSizeChanged(sender, new SizeChangedInfo(this, RenderSize, true, false));
		}

		/// <summary>Called when a column (the sender) has changed its width.</summary>
		protected virtual void OnColumnSizeChanged(object sender, SizeChangedInfo e)
		{
		}

		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			base.OnItemsSourceChanged(oldValue, newValue);
			AutoSizeAllColumns();
		}

		/// <summary>Sizes the resizable columns to their content.</summary>
		protected virtual void AutoSizeAllColumns()
		{
			foreach (var column in Columns)
			{
				if (column.CanUserResize)
					column.Width = DataGridLength.Auto;
			}
		}

		#endregion
	}
}
