/*
 * Describes a titled tooltip extension whose Initialize runs asynchronously and returns a Task,
 * with an IsInitialized flag alongside it.
 */
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	public interface ITooltipExtensionViewModel
	{
		bool IsInitialized { get; }
		string Title { get; }

		Task Initialize();
	}
}
