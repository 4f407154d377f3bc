// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.INumericValueViewModel: an editor
// of one number; null when the edited objects differ.
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface INumericValueViewModel : INotifyPropertyChanged
	{
		double? Value { get; set; }
	}
}
