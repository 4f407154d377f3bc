using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// A <see cref="TooltipControl"/>: the control that the tooltip shows.
	/// </summary>
	public class TooltipControlViewModel : TooltipEntryViewModel
	{
		public TooltipControlViewModel(TooltipControl tooltipControl, IMessenger messenger = null) : base(tooltipControl)
		{
			Control = tooltipControl.Control;
		}

		public Control Control { get; }
	}
}
