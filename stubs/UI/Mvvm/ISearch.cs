// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ISearch: a view model that can start a search (e.g. focus its filter box).
namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public interface ISearch
	{
		void Search();
	}
}
