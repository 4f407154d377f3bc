/*
 * Builds a table view model for a TooltipTable entry, passing on both the value factory and the
 * messenger. Any other entry, or a null entry, gives null.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>
	/// Will create <see cref="TooltipTableViewModel"/> instances.
	/// </remarks>
	public class TooltipTableEntryFactory : ITooltipEntryFactory
	{
		/// <inheritdoc />
		public ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null)
		{
			if (tooltipEntry is TooltipTable tooltipTable)
			{
				// The valueFactory argument is forwarded unchanged, so the caller decides which
				// value factory the table uses.
				return new TooltipTableViewModel(tooltipTable, valueFactory, messenger);
			}
			return null;
		}
	}
}
