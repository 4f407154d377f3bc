// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.DifferentValuesPreviewModel: the
// preview shown when the edited objects hold different values.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class DifferentValuesPreviewModel : PreviewModel
	{
		public DifferentValuesPreviewModel()
			: base("...")
		{
		}
	}
}
