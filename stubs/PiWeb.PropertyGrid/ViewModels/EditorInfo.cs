// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EditorInfo: a help text or a warning
// shown beside an editor.
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class EditorInfo
	{
		public enum InfoKind
		{
			Help,
			Warning
		}

		private EditorInfo(InfoKind kind, string title, string text, ICommand command)
		{
			Kind = kind;
			Title = title;
			Text = text;
			Command = command;
		}

		public InfoKind Kind { get; }

		public string Title { get; }

		public string Text { get; }

		/// <summary>Runs when the info is clicked (e.g. opens further help); null for none.</summary>
		public ICommand Command { get; }

		public static EditorInfo Help(string title, string text, ICommand command = null)
		{
			return new EditorInfo(InfoKind.Help, title, text, command);
		}

		public static EditorInfo Warning(string text)
		{
			return new EditorInfo(InfoKind.Warning, null, text, null);
		}
	}
}
