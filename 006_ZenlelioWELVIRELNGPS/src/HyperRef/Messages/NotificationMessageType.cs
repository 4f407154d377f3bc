/*
 * Severity levels of a notification: information, warning or error.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public enum NotificationMessageType
	{
		Information,
		Warning,
		Error
	}
}
