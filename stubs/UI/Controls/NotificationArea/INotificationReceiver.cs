// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.INotificationReceiver: takes
// the notifications that a view model wants to show.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea
{
	public interface INotificationReceiver
	{
		/// <summary>
		/// Shows a message. Unless <paramref name="addAsNew"/> is set, it replaces the notifications shown so far
		/// (but the sticky ones).
		/// </summary>
		NotificationViewModel Notification(NotificationType type, string message, bool addAsNew = false, IEnumerable<CommandViewModel> actions = null, bool canClose = true);

		NotificationViewModel Info(string message, bool addAsNew = false, bool canClose = true);

		NotificationViewModel Success(string message, bool addAsNew = false, bool canClose = true);

		NotificationViewModel Warning(string message, bool addAsNew = false, bool canClose = true);

		NotificationViewModel Error(string message, bool addAsNew = false, bool canClose = true);

		/// <summary>Shows a notification that stays until it is closed or removed.</summary>
		void StickyNotification(NotificationViewModel notification);
	}
}
