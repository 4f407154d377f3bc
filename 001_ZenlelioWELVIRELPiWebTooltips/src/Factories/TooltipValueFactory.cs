/*
 * Wraps any tooltip value in a plain view model. The hierarchic value factory uses it as the
 * fallback when no factory is registered for the value's exact type.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="TooltipValueViewModel"/> instances.
	/// </remarks>
	public class TooltipValueFactory : ITooltipValueFactory
	{
		/// <inheritdoc />
		public ITooltipValueViewModel CreateViewModel(ITooltipValue tooltipValue, IMessenger messenger = null)
		{
			// No type check is made, so this never returns null.
			return new TooltipValueViewModel(tooltipValue, messenger);
		}
	}
}
