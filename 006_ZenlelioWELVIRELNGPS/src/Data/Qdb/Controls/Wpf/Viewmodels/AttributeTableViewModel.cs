/*
 * Holds the columns of a data grid and exposes the user-toggleable ones sorted by header.
 * AllVisible reads and sets the visibility of that subset in one step. Assigning Columns rebuilds
 * the sorted subset and replaces one merged subscription to every column's VisibilityChanged
 * event. That subscription raises AllVisible again, so a bound check box follows changes made to
 * single columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributeTableViewModel : ViewModelBase
	{
		private IList<DataGridColumnViewModel> _Columns;

		private IEnumerable<DataGridColumnViewModel> _OrderedColumns;

		private IDisposable _VisibilityChangedSubscription;

		public IList<DataGridColumnViewModel> Columns
		{
			get
			{
				return _Columns;
			}
			set
			{
				if (!Equals(_Columns, value))
				{
					_Columns = value;
					// This is a deferred query over _Columns, evaluated again on each enumeration.
					// Columns whose CanToggleVisibility is false are left out, so AllVisible never
					// reads or changes them.
					OrderedColumns = from c in _Columns
					where c.CanToggleVisibility
					orderby c.Header
					select c;
					// The old subscription is disposed first so columns from the replaced list
					// stop raising AllVisible. Merge joins one event stream per column into a
					// single subscription.
					_VisibilityChangedSubscription?.Dispose();
					_VisibilityChangedSubscription = (from s in Columns.Select((DataGridColumnViewModel c) => Observable.FromEventPattern(c, "VisibilityChanged")).Merge()
						select s).Subscribe(delegate
						{
							RaisePropertyChanged("AllVisible");
						});
					RaisePropertyChanged("Columns");
				}
			}
		}

		public TableColumnSettings TableColumnSettings { get; }

		public IEnumerable<DataGridColumnViewModel> OrderedColumns
		{
			get
			{
				return _OrderedColumns;
			}
			set
			{
				Set(ref _OrderedColumns, value, false, "OrderedColumns");
			}
		}

		public string TableName { get; }

		public bool AllVisible
		{
			get
			{
				// With no toggleable columns, All returns true, so an empty grid reads as all
				// visible.
				return OrderedColumns.All((DataGridColumnViewModel c) => c.Visibility == Visibility.Visible);
			}
			set
			{
				// The setter acts only when the wanted value differs from the current aggregate.
				// With two of three columns visible the aggregate is false, so setting true shows
				// all three. Setting false in that same state changes nothing.
				if (OrderedColumns.All((DataGridColumnViewModel c) => c.Visibility == Visibility.Visible) != value)
				{
					OrderedColumns.ForEach(delegate(DataGridColumnViewModel c)
					{
						c.Visibility = ((!value) ? Visibility.Collapsed : Visibility.Visible);
					});
				}
			}
		}

		public AttributeTableViewModel(string tableName)
		{
			TableName = tableName;
			TableColumnSettings = TableColumnSettings.Settings;
			// Going through the setter rather than the field builds OrderedColumns and the
			// subscription, so AllVisible can be read right after construction.
			Columns = Enumerable.Empty<DataGridColumnViewModel>().ToList();
		}
	}
}
