// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IEnumViewModel: an editor that
// offers a list of choices.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IEnumViewModel
	{
		IReadOnlyList<IEnumItemViewModel> Items { get; }

		IEnumItemViewModel SelectedItem { get; set; }
	}
}
