using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="HyperlinkTooltipValue"/>: the value shown as a link that runs the value's action.
	/// </summary>
	public class HyperlinkTooltipValueViewModel : TooltipValueViewModel
	{
		private readonly HyperlinkTooltipValue _Value;

		public HyperlinkTooltipValueViewModel(HyperlinkTooltipValue value, IMessenger messenger = null) : base(value, messenger)
		{
			_Value = value;
		}

		public object Tooltip => _Value.Tooltip;

		/// <summary>Follows the link.</summary>
		public void Open() => _Value.Action();
	}
}
