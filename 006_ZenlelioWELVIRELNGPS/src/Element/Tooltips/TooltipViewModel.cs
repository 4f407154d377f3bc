/*
 * Presents a tooltip's items, title and optional extension for binding. The constructor filters
 * the default view of TopLevelItems live on IsVisible and pushes the shared HideEmptyEntries
 * setting into Items. It then turns any item's IsFilteredChanged into an IsFallbackModeEnabled
 * notification and calls Update to flag the first and last visible top-level items. Entering edit
 * mode or pinning hides the extension, and showing the extension leaves edit mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	public class TooltipViewModel : ViewModelBase
	{
		private bool _IsEditModeEnabled;

		private bool _IsShowingExtension;
		private bool _IsPinned;

		private IDisposable _FilterSubscription;

		public TooltipViewModel(IReadOnlyCollection<TooltipItemViewModel> topLevelItems, IReadOnlyCollection<TooltipItemViewModel> items, TooltipLineViewModel title = null, ITooltipExtensionViewModel extension = null)
		{
			TopLevelItems = topLevelItems ?? new List<TooltipItemViewModel>();
			Items = items ?? new List<TooltipItemViewModel>();
			Title = title;
			Extension = extension;

			// Filtering applies only when the default view is a ListCollectionView, which WPF
			// creates for IList sources such as the fallback List.
			if (CollectionViewSource.GetDefaultView(TopLevelItems) is ListCollectionView view)
			{
				view.Filter = x => x is TooltipItemViewModel item && item.IsVisible;
				view.IsLiveFiltering = true;
				view.LiveFilteringProperties.Add(nameof(TooltipItemViewModel.IsVisible));
			}

			Items.ForEach(i => i.HideIfEmpty = HideEmptyEntries);

			_FilterSubscription = Observable.Merge(Items.Select(i => Observable.FromEventPattern(i, nameof(i.IsFilteredChanged))))
				.Subscribe(_ => RaisePropertyChanged(nameof(IsFallbackModeEnabled)));

			Update();
		}

		public ICommand ShowExtensionCommand => new AsyncCommand(ExecuteShowExtension, CanExecuteShowExtension, false);

		public ICommand HideExtensionCommand => new Command(ExecuteHideExtension, CanExecuteHideExtension);
		public TooltipItemViewModel LastVisibleItem { get; private set; }

		public TooltipItemViewModel FirstVisibleItem { get; private set; }
		public bool IsShowingExtension { get => _IsShowingExtension; set => Set(ref _IsShowingExtension, value); }

		public TooltipLineViewModel Title { get; }

		public ITooltipExtensionViewModel Extension { get; }

		public IReadOnlyCollection<TooltipItemViewModel> TopLevelItems { get; }

		public IReadOnlyCollection<TooltipItemViewModel> Items { get; }

		public bool IsEditModeEnabled
		{
			get => _IsEditModeEnabled;
			set
			{
				if (Set(ref _IsEditModeEnabled, value))
				{
					RaisePropertyChanged(nameof(IsFallbackModeEnabled));
				}
			}
		}

		public bool HideEmptyEntries
		{
			// The value is stored on CollapsedTooltipIdentifiers.Instance, so every view model
			// shares it, but the setter refreshes only this instance's items.
			get => CollapsedTooltipIdentifiers.Instance.HideEmptyEntries;
			set
			{
				if (HideEmptyEntries != value)
				{
					CollapsedTooltipIdentifiers.Instance.HideEmptyEntries = value;
					
					Items.ForEach(i => i.HideIfEmpty = HideEmptyEntries);
					Update();
				}
			}
		}

		/// <summary>
		/// Hiding is offered only outside edit mode, and only when some item is empty yet not
		/// filtered out.
		/// </summary>
		public bool CanHideEmptyEntries => !IsEditModeEnabled && Items.Any(i => i.IsEmpty && i.IsFiltered == false);

		public bool IsFilterEditorModeAllowed => !Items.IsSingle() && Items.Any(c => c.IsCollapsible || c.Identifier == "FALLBACKLINE");

		public bool IsPinned
		{
			get => _IsPinned;
			set => Set(ref _IsPinned, value);
		}

		/// <summary>
		/// This is true when not editing and every item is either filtered or the fallback line;
		/// with no items, All yields true.
		/// </summary>
		public bool IsFallbackModeEnabled => !IsEditModeEnabled && Items.All(c => c.IsFiltered || c.Identifier == "FALLBACKLINE");

		private bool CanExecuteHideExtension()
		{
			return Extension != null && IsShowingExtension && !IsPinned;
		}

		private void ExecuteHideExtension()
		{
			IsShowingExtension = false;
		}

		private bool CanExecuteShowExtension()
		{
			return Extension != null && !IsShowingExtension && !IsPinned;
		}

		/// <summary>
		/// IsShowingExtension is set before Initialize is awaited, so a repeated call during
		/// initialization returns at the guard.
		/// </summary>
		private async Task ExecuteShowExtension()
		{
			if (Extension == null || IsShowingExtension)
			{
				return;
			}

			IsEditModeEnabled = false;
			IsShowingExtension = true;

			if (!Extension.IsInitialized)
			{
				await Extension.Initialize();
			}
		}

		/// <summary>
		/// Pinning hides the extension, and afterwards the CanExecute checks block both extension
		/// commands.
		/// </summary>
		public void PrepareForPinning()
		{
			IsShowingExtension = false;
			IsPinned = true;

			Items.ForEach(item =>
			{
				if (item.TooltipContent is TooltipControlViewModel tooltipControlViewModel && tooltipControlViewModel.Control is ITooltipControl control)
				{
					control.PrepareForPinning();
				}
			});
		}

		public void EnableFilterEditorMode(bool enable)
		{
			IsEditModeEnabled = enable;
			if (enable)
			{
				IsShowingExtension = false;
			}

			// Enabling puts every item in EditMode. Disabling keeps EditMode only when no item is
			// unfiltered: with three items all filtered, this flag is false, so EditMode stays
			// true.
			bool editModeOrAnyItemUnfiltered = IsEditModeEnabled || Items.Any(e => !e.IsFiltered);
			foreach (TooltipItemViewModel item in Items)
			{
				item.IsFilterCheckBoxVisible = IsEditModeEnabled;
				item.EditMode = !editModeOrAnyItemUnfiltered || IsEditModeEnabled;
			}

			Update();
		}

		public void UpdateVisibilityState(bool visible)
		{
			foreach (TooltipItemViewModel item in Items)
			{
				item.ContentVisible = visible;
			}
		}

		public void Update()
		{
			RaisePropertyChanged(nameof(CanHideEmptyEntries));

			// The previous last item is cleared first so the flag moves rather than accumulating;
			// if no top-level item is visible, LastVisibleItem becomes null.
			if (LastVisibleItem != null)
			{
				LastVisibleItem.IsLast = false;
			}

			LastVisibleItem = TopLevelItems.Reverse().FirstOrDefault(i => i.IsVisible);

			if (LastVisibleItem != null)
			{
				LastVisibleItem.IsLast = true;
			}

			if (FirstVisibleItem != null)
			{
				FirstVisibleItem.IsFirst = false;
			}

			FirstVisibleItem = TopLevelItems.FirstOrDefault(i => i.IsVisible);

			if (FirstVisibleItem != null)
			{
				FirstVisibleItem.IsFirst = true;
			}
		}

		public delegate void PinnedDrawingHandler(ElementTooltip tooltip, DrawingContext dc);
	}
}
