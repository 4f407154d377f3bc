using System;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="ITooltipEntry"/> representing a user defined <see cref="Control"/> in a tooltip content.
	/// </summary>
	public class TooltipControl : ITooltipEntry
	{
		/// <summary>
		/// Constructor for <see cref="TooltipControl"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="control">The <see cref="Control"/> represented by the <see cref="ITooltipEntry"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="key"/> cannot be null</exception>
		public TooltipControl(string key, Control control = null)
		{
			// A null key is rejected. Factories and collections identify entries by key.
			Key = key ?? throw new ArgumentNullException(nameof(key));
			Control = control;
			// New entries start as collapsible, matching the other entry types.
			IsCollapsible = true;
		}

		/// <summary>
		/// The <see cref="Control"/> represented by the <see cref="ITooltipEntry"/>.
		/// </summary>
		public Control Control { get; }

		/// <inheritdoc />
		public string Key { get; }

		/// <inheritdoc />
		public bool IsEmpty => Control == null;

		/// <inheritdoc />
		public bool IsCollapsible { get; set; }
	}
}
