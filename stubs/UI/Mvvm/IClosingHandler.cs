// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.UI.Mvvm.IClosingHandler: lets a view model close the view that hosts it.
namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public interface IClosingHandler
	{
		void Close();
	}
}
