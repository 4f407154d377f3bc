/*
 * Builds a line view model for a TooltipLine entry, passing on both the value factory and the
 * messenger. Any other entry, or a null entry, gives null.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="TooltipLineViewModel"/> instances.
	/// </remarks>
	public class TooltipLineEntryFactory : ITooltipEntryFactory
	{
		/// <inheritdoc />
		public ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null)
		{
			if (tooltipEntry is TooltipLine tooltipLine)
			{
				// The valueFactory argument is forwarded unchanged, so the caller decides which
				// value factory the line uses.
				return new TooltipLineViewModel(tooltipLine, valueFactory, messenger);
			}
			return null;
		}
	}
}
