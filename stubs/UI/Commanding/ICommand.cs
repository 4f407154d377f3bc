// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Commanding.ICommand: a WPF command whose
// CanExecute state can be refreshed by its owner.
namespace Zenlelio.WELVIREL.PiWeb.UI.Commanding
{
	public interface ICommand : System.Windows.Input.ICommand
	{
		/// <summary>Executes the command without a parameter, when it can be executed.</summary>
		void Execute();

		/// <summary>Raises CanExecuteChanged, so bound controls ask CanExecute again.</summary>
		void Refresh();
	}
}
