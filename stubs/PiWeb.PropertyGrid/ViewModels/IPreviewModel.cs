// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IPreviewModel: what the grid shows
// as the value of an entry that is edited elsewhere.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IPreviewModel
	{
	}
}
