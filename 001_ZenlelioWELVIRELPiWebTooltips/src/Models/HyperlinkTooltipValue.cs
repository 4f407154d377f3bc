using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Wraps a <see cref="ITooltipValue"/> in a link that runs an action when it is clicked.
	/// </summary>
	public class HyperlinkTooltipValue : ITooltipValue
	{
		private readonly ITooltipValue _TooltipValue;

		public HyperlinkTooltipValue(ITooltipValue tooltipValue, Action action, object tooltip = null)
		{
			_TooltipValue = tooltipValue ?? throw new ArgumentNullException(nameof(tooltipValue));
			Action = action ?? throw new ArgumentNullException(nameof(action));
			Tooltip = tooltip;
		}

		/// <summary>The action run when the link is clicked.</summary>
		public Action Action { get; }

		/// <summary>The tooltip shown over the link, may be null.</summary>
		public object Tooltip { get; }

		public string Label => _TooltipValue.Label;

		public string Content => _TooltipValue.Content;

		public bool IsEmpty => _TooltipValue.IsEmpty;

		public bool Emphasize
		{
			get => _TooltipValue.Emphasize;
			set => _TooltipValue.Emphasize = value;
		}
	}
}
