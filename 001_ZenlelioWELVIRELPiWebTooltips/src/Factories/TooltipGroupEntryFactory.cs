/*
 * Builds a group view model for a TooltipGroup entry, passing on both the value factory and the
 * messenger. Any other entry, or a null entry, gives null.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="TooltipGroupViewModel"/> instances.
	/// </remarks>
	public class TooltipGroupEntryFactory : ITooltipEntryFactory
	{
		/// <inheritdoc />
		public ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null)
		{
			if (tooltipEntry is TooltipGroup tooltipGroup)
			{
				// The valueFactory argument is forwarded unchanged, so the caller decides which
				// value factory the group uses.
				return new TooltipGroupViewModel(tooltipGroup, valueFactory, messenger);
			}
			return null;
		}
	}
}
