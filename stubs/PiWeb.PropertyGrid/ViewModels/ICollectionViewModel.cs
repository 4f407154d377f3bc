// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ICollectionViewModel: an editor
// that shows its value as a list of items, which can be added, removed and reordered.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface ICollectionViewModel
	{
		ObservableCollection<object> Items { get; }

		/// <summary>The editor of the item to be added by <see cref="InsertCommand"/>; null for none.</summary>
		object ItemToAdd { get; }

		ICommand InsertCommand { get; }

		ICommand RemoveCommand { get; }

		bool SupportsSelection { get; }

		object SelectedItem { get; set; }

		/// <summary>Called with the old and the new index of a moved item; null when items cannot be moved.</summary>
		Action<int, int> ReorderingCallback { get; }
	}
}
