using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="SelectableTooltipValue"/>: a value whose text the view lets the user select.
	/// </summary>
	public class SelectableTooltipValueViewModel : TooltipValueViewModel
	{
		public SelectableTooltipValueViewModel(SelectableTooltipValue value, IMessenger messenger = null) : base(value, messenger)
		{
		}
	}
}
