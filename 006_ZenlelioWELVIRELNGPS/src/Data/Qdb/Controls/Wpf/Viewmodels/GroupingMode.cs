/*
 * Holds one selectable grouping option: a label, the converter that turns item values into group
 * names, a default flag and a selection flag that raises change notification.
 */
using System.Windows.Data;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class GroupingMode : ViewModelBase
	{
		private bool _IsSelected;

		public GroupingMode(string description, IValueConverter converter, bool isDefault = false)
		{
			Description = description;
			Converter = converter;
			IsDefault = isDefault;
		}

		public string Description { get; }
		public IValueConverter Converter { get; }

		public bool IsDefault { get; }

		public bool IsSelected
		{
			get => _IsSelected;
			// Set raises PropertyChanged only when the value differs;
			// NamedPropertyGroupDescription.SelectedGroupingMode sets this flag for the mode it
			// selects and clears it for the one it replaces.
			set => Set(ref _IsSelected, value);
		}
	}
}
