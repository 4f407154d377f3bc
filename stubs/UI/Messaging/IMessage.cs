// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessage: marks a class as a message for the messenger.
namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public interface IMessage
	{
	}
}
