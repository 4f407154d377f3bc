// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.CollectionPickerViewModel<T>: a view model over a
// collection to pick items from; derived pickers sort or filter its view.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public abstract class CollectionPickerViewModel<T> : ViewModelBase<ObservableCollection<T>>
	{
		/// <summary>The view of the collection that the picker shows.</summary>
		protected readonly ICollectionView _CollectionView;

		protected CollectionPickerViewModel(ObservableCollection<T> model)
			: base(model)
		{
			_CollectionView = new System.Windows.Data.ListCollectionView(model);
		}
	}
}
