/*
 * Presents a tooltip entry to the view, adding a settable visibility flag and an IsVisibleChanged
 * event to the entry's key and flags.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	public interface ITooltipEntryViewModel
	{
		event EventHandler<EventArgs> IsVisibleChanged;

		bool IsCollapsible { get; }
		bool IsEmpty { get; }
		bool IsVisible { get; set; }
		string Key { get; }
		bool NeedsSpacing { get; }
	}
}
