// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessenger: sends messages to the views and view models registered for them.
using System.ComponentModel;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public interface IMessenger
	{
		/// <summary>Delivers the message to every recipient registered for its type.</summary>
		void Send<TMessage>(TMessage message);

		/// <summary>Asks the view side to show a view for the view model; returns the view's dialog result.</summary>
		bool? RequestView(INotifyPropertyChanged viewModel, bool modal = true, bool asWindow = true);

		/// <summary>Asks the view side to show a message box; returns the answer, or the default result when nobody answers.</summary>
		MessageBoxResult ShowDialog(string caption, string text, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxOptions options = MessageBoxOptions.None, MessageBoxResult defaultResult = MessageBoxResult.None);
	}
}
