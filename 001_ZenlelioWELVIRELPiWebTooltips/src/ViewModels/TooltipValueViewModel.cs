/*
 * Exposes a tooltip value to the view by reading each property from the wrapped value on every
 * access, so later changes to the value appear on the next read.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// Any <see cref="ITooltipValue"/>: its label and its formatted content.
	/// </summary>
	public class TooltipValueViewModel : ITooltipValueViewModel
	{
		private readonly ITooltipValue _Value;

		public TooltipValueViewModel(ITooltipValue value, IMessenger messenger = null)
		{
			_Value = value ?? throw new ArgumentNullException(nameof(value));
		}

		public string Label => _Value.Label;

		public string Content => _Value.Content;

		public bool IsEmpty => _Value.IsEmpty;

		/// <summary>
		/// A null or an empty label counts as no label.
		/// </summary>
		public bool HasLabel => !string.IsNullOrEmpty(Label);

		public bool Emphasize => _Value.Emphasize;
	}
}
