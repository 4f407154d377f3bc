// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.NotificationType: the kind of a notification.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea
{
	public enum NotificationType
	{
		Info,
		Success,
		Warning,
		Error
	}
}
