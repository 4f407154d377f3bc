// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.NotificationCollection: the
// notifications shown by a notification area; it also shows those of the collections attached to it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea
{
	public class NotificationCollection : ObservableCollection<NotificationViewModel>, INotificationReceiver
	{
		#region members

		private readonly Dictionary<NotificationCollection, List<NotificationViewModel>> _Attached = new Dictionary<NotificationCollection, List<NotificationViewModel>>();

		#endregion

		#region methods

		public NotificationViewModel Notification(NotificationType type, string message, bool addAsNew = false, IEnumerable<CommandViewModel> actions = null, bool canClose = true)
		{
			var notification = new NotificationViewModel(null)
			{
				NotificationType = type,
				Message = message,
				CanClose = canClose
			};
			foreach (var action in actions ?? Enumerable.Empty<CommandViewModel>())
				notification.Actions.Add(action);

			if (!addAsNew)
			{
				foreach (var old in this.Where(n => !n.IsSticky).ToArray())
					Remove(old);
			}

			Add(notification);
			return notification;
		}

		public NotificationViewModel Info(string message, bool addAsNew = false, bool canClose = true)
		{
			return Notification(NotificationType.Info, message, addAsNew, null, canClose);
		}

		public NotificationViewModel Success(string message, bool addAsNew = false, bool canClose = true)
		{
			return Notification(NotificationType.Success, message, addAsNew, null, canClose);
		}

		public NotificationViewModel Warning(string message, bool addAsNew = false, bool canClose = true)
		{
			return Notification(NotificationType.Warning, message, addAsNew, null, canClose);
		}

		public NotificationViewModel Error(string message, bool addAsNew = false, bool canClose = true)
		{
			return Notification(NotificationType.Error, message, addAsNew, null, canClose);
		}

		public void StickyNotification(NotificationViewModel notification)
		{
			if (notification == null)
				return;

			notification.IsSticky = true;
			Add(notification);
		}

		/// <summary>Shows the notifications of the other collection here too, as long as it stays attached.</summary>
		public void Attach(NotificationCollection other)
		{
			if (other == null || other == this || _Attached.ContainsKey(other))
				return;

			_Attached[other] = new List<NotificationViewModel>();
			Take(other, other);
			other.CollectionChanged += Attached_CollectionChanged;
		}

		/// <summary>Stops showing the notifications of the other collection.</summary>
		public void Detach(NotificationCollection other)
		{
			if (other == null || !_Attached.TryGetValue(other, out var taken))
				return;

			other.CollectionChanged -= Attached_CollectionChanged;
			foreach (var notification in taken)
				Remove(notification);
			_Attached.Remove(other);
		}

		private void Attached_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var other = (NotificationCollection)sender;
			var taken = _Attached[other];

			// Whatever the change, the shown copy is brought in line with what the other collection holds now.
			foreach (var notification in taken.Where(n => !other.Contains(n)).ToArray())
			{
				taken.Remove(notification);
				Remove(notification);
			}

			Take(other, other.Where(n => !taken.Contains(n)));
		}

		private void Take(NotificationCollection other, IEnumerable<NotificationViewModel> notifications)
		{
			foreach (var notification in notifications.ToArray())
			{
				_Attached[other].Add(notification);
				Add(notification);
			}
		}

		#endregion
	}
}
