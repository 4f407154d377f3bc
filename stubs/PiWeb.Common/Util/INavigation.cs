// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Util.INavigation: a view model that is told when it is
// shown and when it is left.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public interface INavigation
	{
		/// <summary>
		/// Called when the view model is shown; returns <see langword="false"/> to refuse.
		/// </summary>
		bool NavigateTo();

		/// <summary>
		/// Called when the view model is left, <paramref name="closing"/> when its window closes; returns
		/// <see langword="false"/> to refuse.
		/// </summary>
		bool NavigateFrom(bool closing);
	}
}
