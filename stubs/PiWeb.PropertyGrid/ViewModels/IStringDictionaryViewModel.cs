// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IStringDictionaryViewModel: an
// editor of key and value pairs.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IStringDictionaryViewModel
	{
		ObservableCollection<StringPairViewModel> Items { get; }

		ICommand InsertCommand { get; }

		/// <summary>Removes the <see cref="StringPairViewModel"/> given as parameter.</summary>
		ICommand RemoveCommand { get; }
	}
}
