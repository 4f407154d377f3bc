// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Commanding.IAsyncCommand: a command whose execution is a task.
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.UI.Commanding
{
	public interface IAsyncCommand : ICommand
	{
		/// <summary>Runs the command; the task ends when the execution has ended.</summary>
		Task ExecuteAsync(object parameter);
	}
}
