// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Mvvm.IListCollectionViewModel<T>: the view model that
// decides how the items of an editable list are made, added and removed.
namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public interface IListCollectionViewModel<T>
	{
		/// <summary>Makes a new item for the user to fill in.</summary>
		T GenerateItem();

		bool CanAddItem(T item);

		void OnItemAdded(T item, int index);

		bool CanRemoveItem(T item);

		void OnItemRemoved(T item, int index);
	}
}
