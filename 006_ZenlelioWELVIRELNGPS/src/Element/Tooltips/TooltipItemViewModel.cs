/*
 * Wraps one tooltip entry view model as a tree node and works out whether it is shown from its
 * filter state, edit mode and emptiness. Filtering moves in both directions. Setting IsFiltered
 * pushes the value down to every child and raises IsFilteredChanged. The children's
 * IsFilteredChanged events are merged into one dispatcher-bound subscription that recomputes a
 * collapsible parent's filter state. Update recomputes IsVisible and runs again after any change
 * to EditMode, HideIfEmpty or the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
    public class TooltipItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays true unless the entry is a group without a label. In that case the content
        /// collapses outside edit mode, and the filter checkbox collapses unless it is explicitly
        /// shown.
        /// </summary>
        public bool HasContent { get; } = true;

        private readonly bool _CanHideEmpty;
        private bool _IsFiltered;

        private bool _IsVisible = true;

        private bool _IsFilterCheckBoxVisible;

        private bool _EditMode;

        /// <summary>
        ///     The Subscription used when filtered property on child changes.
        /// </summary>
        private IDisposable _Subscription;

        private bool _IsFirst;
        private bool _IsLast;

        private bool _HideIfEmpty;

        public TooltipItemViewModel(ITooltipEntryViewModel entry, IReadOnlyList<TooltipItemViewModel> children = null)
        {
            NeedsSpacing = entry.NeedsSpacing;
            IsEmpty = entry.IsEmpty;
            // Entries keyed "Space" are exempt from HideIfEmpty, so Update keeps them visible even
            // when they are empty.
            _CanHideEmpty = entry.Key != "Space";
            Identifier = entry.Key;
            IsCollapsible = entry.IsCollapsible;
            TooltipContent = entry;
            Children = children ?? new List<TooltipItemViewModel>();

            if (Children.Any())
            {
                SubscribeToChildren();
            }

            if (entry is TooltipGroupViewModel group)
            {
                if (group.HasLabel == false)
                {
                    HasContent = false;
                }
            }

            // This first Update always leaves IsVisible true, because IsFiltered, EditMode and
            // HideIfEmpty all start out false.
            Update();
        }

        public event EventHandler IsFilteredChanged;


        /// <summary>
        /// Hidden keeps the checkbox's layout space in edit mode, while Collapsed removes it
        /// entirely.
        /// </summary>
        public Visibility FilterCheckboxVisibility =>
            IsFilterCheckBoxVisible ? Visibility.Visible :
            EditMode && HasContent ? Visibility.Hidden : Visibility.Collapsed;

        public Visibility ContentVisibility =>
            HasContent || EditMode && IsCollapsible ? Visibility.Visible : Visibility.Collapsed;


        public bool EditMode
        {
            get => _EditMode;
            set
            {
                if (Set(ref _EditMode, value))
                {
                    Update();
                    RaisePropertyChanged(nameof(FilterCheckboxVisibility));
                    RaisePropertyChanged(nameof(ContentVisibility));
                }
            }
        }

        public bool HideIfEmpty
        {
            get => _HideIfEmpty;
            set
            {
                if (Set(ref _HideIfEmpty, value))
                {
                    Update();
                }
            }
        }

        public bool NeedsSpacing { get; }

        public bool IsFiltered
        {
            get => _IsFiltered;
            set
            {
                if (Set(ref _IsFiltered, value))
                {
                    OnIsFilteredChanged();
                }
            }
        }

        public bool IsEmpty { get; }

        public bool IsCollapsible { get; }

        public bool IsFilterCheckBoxVisible
        {
            get => _IsFilterCheckBoxVisible;
            set
            {
                // Only collapsible items accept a change, so for any other item the checkbox flag
                // stays false.
                if (!IsCollapsible)
                {
                    return;
                }
                if (Set(ref _IsFilterCheckBoxVisible, value))
                {
                    RaisePropertyChanged(nameof(FilterCheckboxVisibility));
                }
            }
        }

        public string Identifier { get; }


        public object TooltipContent { get; }

        public IReadOnlyList<TooltipItemViewModel> Children { get; }


        /// <summary>
        /// Write-only pass-through to the entry's IsVisible; it does not change this item's own
        /// IsVisible or its filter state.
        /// </summary>
        public bool ContentVisible
        {
            set
            {
                if (TooltipContent is ITooltipEntryViewModel content)
                {
                    content.IsVisible = value;
                }
            }
        }

        public bool IsVisible
        {
            get => _IsVisible;
            private set => Set(ref _IsVisible, value);
        }

        public bool IsLast
        {
            get => _IsLast;
            set => Set(ref _IsLast, value);
        }

        public bool IsFirst
        {
            get => _IsFirst;
            set => Set(ref _IsFirst, value);
        }

        private void OnChildIsFilteredChanged()
        {
            if (!IsCollapsible)
            {
                return;
            }
            // Example: if child A is filtered and child B is not, childHasContent is true and a
            // filtered parent becomes unfiltered. The field is written directly, bypassing
            // OnIsFilteredChanged, so nothing is pushed back to the children and the entry's
            // IsVisible is left unchanged.
            var childHasContent = Children.Any(c => !c.IsFiltered);
            if (this._IsFiltered && childHasContent)
            {
                this._IsFiltered = false;
                RaisePropertyChanged(nameof(IsFiltered));
                Update();
                IsFilteredChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (!this._IsFiltered && !childHasContent)
            {
                this._IsFiltered = true;
                RaisePropertyChanged(nameof(IsFiltered));
                Update();
                IsFilteredChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SubscribeToChildren()
        {
            if (Children == null)
            {
                return;
            }
            // Each child's IsFilteredChanged event becomes an observable, and these are merged
            // into a single stream. That stream is handled through the dispatcher rather than
            // inside the child's setter.
            _Subscription = Children?.Select(i => Observable.FromEventPattern(i, nameof(IsFilteredChanged)))
                .Merge()
                .ObserveOnDispatcher()
                .Subscribe(o => OnChildIsFilteredChanged());
        }

        private void OnIsFilteredChanged()
        {

            if (TooltipContent is ITooltipEntryViewModel content)
            {
                content.IsVisible = !_IsFiltered;
            }
            Update();
            IsFilteredChanged?.Invoke(this, EventArgs.Empty);
            // The subscription is disposed before the children are set, so the events they raise
            // during this cascade do not come back into OnChildIsFilteredChanged. It is rebuilt
            // afterwards.
            _Subscription?.Dispose();
            if (Children?.Any() == true)
            {
                Children.ForEach(c => c.IsFiltered = _IsFiltered);
            }
            SubscribeToChildren();
        }

        public void Update()
        {
            // The fallback line ignores emptiness and collapsibility; it is hidden whenever it is
            // filtered or in edit mode.
            if ("FALLBACKLINE" == Identifier)
            {
                if (IsFiltered || EditMode)
                {
                    IsVisible = false;
                }
                else
                {
                    IsVisible = true;
                }
                return;
            }

            // Edit mode shows every other item, even filtered or empty ones.
            if (EditMode)
            {
                IsVisible = true;
                return;
            }

            // Example: a collapsible filtered item is hidden, while a non-collapsible item ignores
            // IsFiltered. An empty item with HideIfEmpty set is hidden unless its key is "Space".
            IsVisible = (!IsCollapsible || !IsFiltered) && (!IsEmpty || !HideIfEmpty || !_CanHideEmpty);
        }
    }
}
