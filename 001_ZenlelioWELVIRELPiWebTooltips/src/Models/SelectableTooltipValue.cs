using System;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Class which makes a <see cref="ITooltipValue"/> instance selectable.
	/// </summary>
	public class SelectableTooltipValue : ITooltipValue
	{
		/// <summary>
		/// Constructor for <see cref="SelectableTooltipValue"/>.
		/// </summary>
		/// <param name="tooltipValue">The <see cref="ITooltipValue"/> which <see cref="ITooltipValue.Value"/> will be selectable.</param>
		/// <exception cref="ArgumentNullException"><paramref name="tooltipValue"/> cannot be null</exception>
		public SelectableTooltipValue(ITooltipValue tooltipValue)
		{
			// The wrapped value is required, because every member forwards to it.
			_TooltipValue = tooltipValue ?? throw new ArgumentNullException(nameof(tooltipValue));
		}

		private readonly ITooltipValue _TooltipValue;

		/// <inheritdoc />
		public string Label => _TooltipValue.Label;

		/// <inheritdoc />
		public string Content => _TooltipValue.Content;

		/// <inheritdoc />
		public bool IsEmpty => _TooltipValue.IsEmpty;

		/// <inheritdoc />
		public bool Emphasize
		{
			get => _TooltipValue.Emphasize;
			// Setting Emphasize writes through to the wrapped value, so both objects always report
			// the same state.
			set => _TooltipValue.Emphasize = value;
		}
	}
}
