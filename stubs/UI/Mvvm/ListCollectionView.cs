// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ListCollectionView<T>: an editable view of a list
// whose new items are made by its view model, which also decides whether an item may be added or removed.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public class ListCollectionView<T> : System.Windows.Data.ListCollectionView, IEditableCollectionView
	{
		#region members

		private readonly ObservableCollection<T> _Collection;
		private readonly IListCollectionViewModel<T> _ViewModel;
		private object _NewItem;

		#endregion

		#region constructors

		public ListCollectionView(ObservableCollection<T> collection, IListCollectionViewModel<T> viewModel) : base(collection)
		{
			_Collection = collection ?? throw new ArgumentNullException(nameof(collection));
			_ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		#endregion

		#region IEditableCollectionView

		bool IEditableCollectionView.CanAddNew => !IsEditingItem;

		bool IEditableCollectionView.IsAddingNew => _NewItem != null;

		object IEditableCollectionView.CurrentAddItem => _NewItem;

		/// <summary>Makes the new item through the view model; it joins the list when it is committed.</summary>
		object IEditableCollectionView.AddNew()
		{
			_NewItem = _ViewModel.GenerateItem();
			return _NewItem;
		}

		/// <summary>Adds the new item to the list if the view model allows it, and drops it otherwise.</summary>
		void IEditableCollectionView.CommitNew()
		{
			var item = (T)_NewItem;
			_NewItem = null;
			if (item == null || !_ViewModel.CanAddItem(item))
				return;

			_Collection.Add(item);
			_ViewModel.OnItemAdded(item, _Collection.Count - 1);
		}

		void IEditableCollectionView.CancelNew()
		{
			_NewItem = null;
		}

		bool IEditableCollectionView.CanRemove => !IsEditingItem && _NewItem == null;

		void IEditableCollectionView.RemoveAt(int index)
		{
			((IEditableCollectionView)this).Remove(GetItemAt(index));
		}

		void IEditableCollectionView.Remove(object item)
		{
			if (!(item is T typed) || !_ViewModel.CanRemoveItem(typed))
				return;

			var index = _Collection.IndexOf(typed);
			if (index < 0)
				return;

			_Collection.RemoveAt(index);
			_ViewModel.OnItemRemoved(typed, index);
		}

		NewItemPlaceholderPosition IEditableCollectionView.NewItemPlaceholderPosition
		{
			get => NewItemPlaceholderPosition;
			set => NewItemPlaceholderPosition = value;
		}

		void IEditableCollectionView.EditItem(object item) => EditItem(item);

		void IEditableCollectionView.CommitEdit() => CommitEdit();

		void IEditableCollectionView.CancelEdit() => CancelEdit();

		bool IEditableCollectionView.CanCancelEdit => CanCancelEdit;

		bool IEditableCollectionView.IsEditingItem => IsEditingItem;

		object IEditableCollectionView.CurrentEditItem => CurrentEditItem;

		#endregion
	}
}
