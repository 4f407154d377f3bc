/*
 * Maps a single tooltip value model to its view model; if the messenger argument is omitted, it is
 * null.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	public interface ITooltipValueFactory
	{
		ITooltipValueViewModel CreateViewModel(ITooltipValue tooltipValue, IMessenger messenger = null);
	}
}
