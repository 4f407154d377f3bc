// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.SelectableContainerViewModel: an item
// with a check box beside its content.
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class SelectableContainerViewModel : ViewModelBase, ISelectableContainerViewModel
	{
		private object _Content;
		private bool? _IsSelected;
		private string _Description;
		private bool _IsContentSelectable;

		public SelectableContainerViewModel(object content, bool? isSelected, string description, bool isContentSelectable)
		{
			_Content = content;
			_IsSelected = isSelected;
			_Description = description;
			_IsContentSelectable = isContentSelectable;
		}

		public object Content
		{
			get => _Content;
			set => Set(ref _Content, value);
		}

		public bool? IsSelected
		{
			get => _IsSelected;
			set => Set(ref _IsSelected, value);
		}

		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		public bool IsContentSelectable
		{
			get => _IsContentSelectable;
			set => Set(ref _IsContentSelectable, value);
		}
	}
}
