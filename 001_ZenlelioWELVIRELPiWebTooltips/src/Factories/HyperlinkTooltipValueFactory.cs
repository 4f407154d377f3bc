/*
 * Builds a hyperlink view model for a HyperlinkTooltipValue and hands it the messenger, which may
 * be null. Any other value gives null instead of an exception.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="HyperlinkTooltipValueViewModel"/> instances.
	/// </remarks>
	public class HyperlinkTooltipValueFactory : ITooltipValueFactory
	{
		/// <inheritdoc />
		public ITooltipValueViewModel CreateViewModel(ITooltipValue tooltipValue, IMessenger messenger = null)
		{
			// The pattern match also rejects a null tooltipValue.
			if (tooltipValue is HyperlinkTooltipValue hyperlinkTooltipValue)
			{
				return new HyperlinkTooltipValueViewModel(hyperlinkTooltipValue, messenger);
			}
			// Null tells the caller that this factory does not handle the value.
			return null;
		}
	}
}
