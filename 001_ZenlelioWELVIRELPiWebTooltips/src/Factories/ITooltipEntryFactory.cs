/*
 * Maps a tooltip entry model to its view model, taking a value factory alongside it and an
 * optional messenger that defaults to null.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	public interface ITooltipEntryFactory
	{
		ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null);
	}
}
