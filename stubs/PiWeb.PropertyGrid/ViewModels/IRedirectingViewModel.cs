// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.IRedirectingViewModel: an editor
// that edits its value in a view of its own (opened by its run command) and shows a preview in the grid.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public interface IRedirectingViewModel : IPreviewable
	{
		/// <summary>The type of the view that edits the value.</summary>
		Type RedirectingViewType { get; }
	}
}
