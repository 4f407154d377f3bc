// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ItemsChangedObservableCollection<T>: an observable
// collection that also reports when a property of one of its items changes.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public class ItemsChangedObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		/// <summary>Raised with the item as sender when a property of an item changes.</summary>
		public event PropertyChangedEventHandler ItemPropertyChanged;

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			Hook(item);
		}

		protected override void SetItem(int index, T item)
		{
			Unhook(this[index]);
			base.SetItem(index, item);
			Hook(item);
		}

		protected override void RemoveItem(int index)
		{
			Unhook(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				Unhook(item);
			base.ClearItems();
		}

		private void Hook(T item)
		{
			if (item != null)
				item.PropertyChanged += Item_PropertyChanged;
		}

		private void Unhook(T item)
		{
			if (item != null)
				item.PropertyChanged -= Item_PropertyChanged;
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ItemPropertyChanged?.Invoke(sender, e);
		}
	}
}
