// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ISelectableContainerViewModel: an
// item with a check box (null when the edited objects differ) beside its content.
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface ISelectableContainerViewModel : INotifyPropertyChanged
	{
		object Content { get; }

		string Description { get; }

		bool? IsSelected { get; set; }

		bool IsContentSelectable { get; }
	}
}
