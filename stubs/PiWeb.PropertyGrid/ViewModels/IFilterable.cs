// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IFilterable: a part of the grid
// that tells whether it matches the search text.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IFilterable
	{
		string Filter { get; set; }

		bool IsFilterMatching { get; }
	}
}
