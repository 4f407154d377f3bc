/*
 * Builds a selectable view model for a SelectableTooltipValue and hands it the messenger, which
 * may be null. Any other value gives null instead of an exception.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="SelectableTooltipValueViewModel"/> instances.
	/// </remarks>
	public class SelectableTooltipValueFactory : ITooltipValueFactory
	{
		/// <inheritdoc />
		public ITooltipValueViewModel CreateViewModel(ITooltipValue tooltipValue, IMessenger messenger = null)
		{
			// The pattern match also rejects a null tooltipValue.
			if (tooltipValue is SelectableTooltipValue selectableTooltipValue)
			{
				return new SelectableTooltipValueViewModel(selectableTooltipValue, messenger);
			}
			// Null tells the caller that this factory does not handle the value.
			return null;
		}
	}
}
