/*
 * Presents a tooltip value to the view as read-only; unlike in the model, Emphasize cannot be set
 * here, and HasLabel is added.
 */
namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	public interface ITooltipValueViewModel
	{
		string Label { get; }
		string Content { get; }
		bool IsEmpty { get; }
		bool HasLabel { get; }
		bool Emphasize { get; }
	}
}
