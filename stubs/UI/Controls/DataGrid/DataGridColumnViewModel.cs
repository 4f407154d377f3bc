// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid.DataGridColumnViewModel: describes one
// column of a data grid; a DataGridColumnsBehavior builds the column from it.
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid
{
	public class DataGridColumnViewModel : ViewModelBase
	{
		#region members

		private object _Header;
		private string _Name;
		private string _Description;
		private DataGridLength _Width = DataGridLength.Auto;
		private Visibility _Visibility = Visibility.Visible;

		#endregion

		#region constructors

		public DataGridColumnViewModel(object header, bool isReadOnly = false, string groupName = null)
		{
			_Header = header;
			IsReadOnly = isReadOnly;
			GroupName = groupName;
		}

		#endregion

		#region events

		public event EventHandler VisibilityChanged;

		#endregion

		#region properties

		public object Header
		{
			get => _Header;
			set => Set(ref _Header, value);
		}

		/// <summary>The key under which the column's layout is stored.</summary>
		public string Name
		{
			get => _Name;
			set => Set(ref _Name, value);
		}

		/// <summary>The tooltip of the column header.</summary>
		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		public bool IsReadOnly { get; set; }

		public string GroupName { get; }

		public DataGridLength Width
		{
			get => _Width;
			set => Set(ref _Width, value);
		}

		public Visibility Visibility
		{
			get => _Visibility;
			set
			{
				if (Set(ref _Visibility, value))
					VisibilityChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool CanUserSort { get; set; } = true;

		public bool CanUserReorder { get; set; } = true;

		public bool CanUserResize { get; set; } = true;

		public bool CanToggleVisibility { get; set; } = true;

		#endregion
	}
}
