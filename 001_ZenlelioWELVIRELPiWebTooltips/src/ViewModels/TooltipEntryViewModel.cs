using System;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels
{
	/// <summary>
	/// Base of the entry view models: the key, collapsibility and emptiness of the model, and the visibility.
	/// </summary>
	public abstract class TooltipEntryViewModel : ITooltipEntryViewModel
	{
		private bool _IsVisible = true;

		protected TooltipEntryViewModel(ITooltipEntry entry)
		{
			Entry = entry ?? throw new ArgumentNullException(nameof(entry));
		}

		protected ITooltipEntry Entry { get; }

		public event EventHandler<EventArgs> IsVisibleChanged;

		public bool IsCollapsible => Entry.IsCollapsible;

		public bool IsEmpty => Entry.IsEmpty;

		public string Key => Entry.Key;

		public virtual bool NeedsSpacing => false;

		public bool IsVisible
		{
			get => _IsVisible;
			set
			{
				if (_IsVisible == value)
					return;
				_IsVisible = value;
				IsVisibleChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
