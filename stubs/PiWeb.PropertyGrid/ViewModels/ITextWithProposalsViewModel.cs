// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ITextWithProposalsViewModel: a
// text editor with a list of proposed texts.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface ITextWithProposalsViewModel
	{
		string Text { get; set; }

		bool IsEditable { get; }

		IEnumViewModel Proposals { get; }
	}
}
