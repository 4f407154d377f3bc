// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Collections.BulkObservableCollection: an observable
// collection that changes many items with one notification and can hold its notifications back.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public class BulkObservableCollection<T> : ObservableCollection<T>
	{
		#region members

		private int _Suspended;

		#endregion

		#region constructors

		public BulkObservableCollection()
		{
		}

		public BulkObservableCollection(IEnumerable<T> items)
			: base(items ?? Enumerable.Empty<T>())
		{
		}

		#endregion

		#region properties

		public bool IsNotificationSuspended => _Suspended > 0;

		#endregion

		#region methods

		public void SuspendNotification()
		{
			_Suspended++;
		}

		/// <summary>
		/// Ends a <see cref="SuspendNotification"/>; with <paramref name="notifyChanges"/> the collection then tells its
		/// listeners once that it was reset.
		/// </summary>
		public void ResumeNotification(bool notifyChanges)
		{
			if (_Suspended > 0)
				_Suspended--;

			if (_Suspended == 0 && notifyChanges)
				RaiseReset();
		}

		public void AddRange(IEnumerable<T> items)
		{
			ChangeQuietly(() =>
			{
				foreach (var item in items.ToList())
					Items.Add(item);
			});
		}

		public void RemoveRange(IEnumerable<T> items)
		{
			ChangeQuietly(() =>
			{
				foreach (var item in items.ToList())
					Items.Remove(item);
			});
		}

		/// <summary>
		/// Replaces all items by <paramref name="items"/>.
		/// </summary>
		public void SetItems(IEnumerable<T> items)
		{
			ChangeQuietly(() =>
			{
				var newItems = items.ToList();
				Items.Clear();
				foreach (var item in newItems)
					Items.Add(item);
			});
		}

		private void ChangeQuietly(System.Action change)
		{
			CheckReentrancy();
			change();
			if (_Suspended == 0)
				RaiseReset();
		}

		private void RaiseReset()
		{
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (_Suspended == 0)
				base.OnCollectionChanged(e);
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (_Suspended == 0)
				base.OnPropertyChanged(e);
		}

		#endregion
	}
}
