// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessenger: sends messages to the views and view models registered for them.
namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public interface IMessenger
	{
		void Send<TMessage>(TMessage message);
	}
}
