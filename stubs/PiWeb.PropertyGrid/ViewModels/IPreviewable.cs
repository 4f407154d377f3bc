// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IPreviewable: an editor that has
// a preview of its value.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IPreviewable
	{
		IPreviewModel Preview { get; }
	}
}
