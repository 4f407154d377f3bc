// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.CommandViewModel: an action
// that a notification offers, a text and the command it runs.
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea
{
	public class CommandViewModel
	{
		public CommandViewModel(string text, ICommand command)
		{
			Text = text;
			Command = command;
		}

		public string Text { get; }

		public ICommand Command { get; }
	}
}
