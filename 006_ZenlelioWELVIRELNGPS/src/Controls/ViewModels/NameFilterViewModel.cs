/*
 * Keeps a checklist of the distinct names found on a set of pages, so the user can choose which
 * names are visible, narrow the list by typing text, and see on which page numbers each name
 * appears. Initialize builds the names, one NameFilterViewModelItem per name holding its pages,
 * and the starting visible set; the item list feeds a default collection view whose filter is
 * rebuilt whenever the text changes. Checking single items through NameFilterChangedCommand, or
 * setting the tri-state AllVisible and AllFilteredVisible selectors, ends in UpdateVisibleItems,
 * which rebuilds VisibleNames from the items, recomputes both selectors and raises Changed.
 * UpdatePageNumberTexts can be called later with a page filter to renumber the items against the
 * pages that remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class NameFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Names whose items are checked; always replaced as a whole set, never edited in place.
        /// </summary>
        private HashSet<string> _VisibleNames;

        [NotNull]
        private IList<NameFilterViewModelItem> _NameFilters;

        /// <summary>
        /// null means the items disagree; true or false means every item has that state.
        /// </summary>
        private bool? _AllVisible;

        /// <summary>
        /// Same as _AllVisible, but only over the items that pass the text filter.
        /// </summary>
        private bool? _AllFilteredVisible;

        /// <summary>
        /// Default view over _NameFilters; RefreshView puts the text filter on it.
        /// </summary>
        private ICollectionView _NameFilterView;

        private string _Filter;

        public event EventHandler Changed;

        [NotNull]
        public ICommand NameFilterChangedCommand => new RelayCommand(NameFilterChanged);

        [NotNull]
        public HashSet<string> VisibleNames
        {
            get => _VisibleNames;
            private set
            {
                // Set compares references and every caller passes a new set, so HasVisibleNames is
                // raised on each update.
                if (Set(ref _VisibleNames, value))
                {
                    RaisePropertyChanged(nameof(HasVisibleNames));
                }
            }
        }

        [PublicAPI]
        public bool HasVisibleNames => _VisibleNames?.Count > 0;

        [NotNull]
        public IList<NameFilterViewModelItem> NameFilters
        {
            get => _NameFilters;
            private set
            {
                if (Set(ref _NameFilters, value))
                {
                    // Each new list gets its own default view, and the view setter reapplies the
                    // current text filter.
                    NameFilterView = CollectionViewSource.GetDefaultView(_NameFilters);
                    RaisePropertyChanged(nameof(HasNameFilters));
                }
            }
        }

        [PublicAPI]
        public bool HasNameFilters => _NameFilters?.Count > 0;

        public bool? AllVisible
        {
            get => _AllVisible;
            set
            {
                // Only a definite value is pushed to the items; null, which UpdateAllSelector sets
                // for mixed states, is only stored. UpdateVisibleItems calls UpdateAllSelector,
                // which assigns the same value here again, so Set returns false and the recursion
                // stops.
                if (Set(ref _AllVisible, value) && value.HasValue)
                {
                    foreach (NameFilterViewModelItem viewModel in _NameFilters)
                    {
                        viewModel.Visible = value.Value;
                    }

                    UpdateVisibleItems();
                }
            }
        }

        public bool? AllFilteredVisible
        {
            get => _AllFilteredVisible;
            set
            {
                if (Set(ref _AllFilteredVisible, value) && value.HasValue)
                {
                    // Only items that pass the text filter change; hidden items keep their state.
                    foreach (NameFilterViewModelItem viewModel in _NameFilterView.OfType<NameFilterViewModelItem>())
                    {
                        viewModel.Visible = value.Value;
                    }

                    UpdateVisibleItems();
                }
            }
        }

        public ICollectionView NameFilterView
        {
            get => _NameFilterView;
            private set
            {
                if (Set(ref _NameFilterView, value))
                {
                    RefreshView();
                }
            }
        }

        public string Filter
        {
            get => _Filter;
            set
            {
                if (Set(ref _Filter, value))
                {
                    // The view filter is refreshed first because UpdateAllSelector reads the
                    // filtered view for AllFilteredVisible.
                    RefreshView();
                    UpdateAllSelector();
                }
            }
        }

        [NotNull]
        public HashSet<string> Names { get; private set; }

        public void Initialize([NotNull] IEnumerable<Page> allPages, [NotNull] Func<Page, string> selector, [NotNull] string[] visibleItems, bool allVisible = false)
        {
            var all = allPages.ToArray();

            // Null and empty names are dropped, so pages without a name get no item.
            Names = new HashSet<string>(all.Select(selector).Where(n => !string.IsNullOrEmpty(n)).Distinct());

            IEnumerable<string> items = visibleItems;
            // With allVisible every name starts checked; otherwise visibleItems decides, and any
            // entry in it that no page carries stays in VisibleNames until UpdateVisibleItems
            // rebuilds the set from the items.
            if (allVisible)
            {
                items = Names;
            }

            VisibleNames = new HashSet<string>(items);
            // Each item holds the pages whose single name equals its name.
            NameFilters = Names.Select(n => new NameFilterViewModelItem(n, all.Where(p => selector(p) == n), VisibleNames.Contains(n))).ToList();
            UpdateAllSelector();
            // Without a filter the numbers are positions in the full page list.
            UpdatePageNumberTexts(all, null, null);
        }

        public void Initialize([NotNull] IEnumerable<Page> allPages, [NotNull] Func<Page, IEnumerable<string>> selector, [NotNull] string[] visibleItems, bool allVisible = false)
        {
            var all = allPages.ToArray();

            // Here a page can carry several names and then appears in the item of each of them.
            Names = new HashSet<string>(all.SelectMany(selector).Where(n => !string.IsNullOrEmpty(n)).Distinct());

            IEnumerable<string> items = visibleItems;
            if (allVisible)
            {
                items = Names;
            }

            VisibleNames = new HashSet<string>(items);
            NameFilters = Names.Select(n => new NameFilterViewModelItem(n, all.Where(p => selector(p).Contains(n)), VisibleNames.Contains(n))).ToList();
            UpdateAllSelector();
            UpdatePageNumberTexts(all, null, null);
        }

        public void UpdatePageNumberTexts([CanBeNull] Page[] allPages, [CanBeNull] PageFilter filter, [CanBeNull] FlaggedPages markedPages)
        {
            if (allPages == null)
            {
                return;
            }

            // For each item the texts are computed against the same filtered page sequence.
            foreach (NameFilterViewModelItem viewModel in _NameFilters)
            {
                var pageNumbers = GetFilteredPagesNumbers(allPages, viewModel.Pages, filter, markedPages);
                if (pageNumbers.Length != 0)
                {
                    // Example: positions 1, 2, 3 and 5 give the "Page" text with "1-3, 5" and a
                    // count text from "Pages" with 4; a single position leaves both texts equal.
                    viewModel.PageNumberText = viewModel.PageNumberCountText = ResourceHelper.Format<NameFilterViewModel>("Page", CreatePageNumberRange(pageNumbers));
                    if (pageNumbers.Length > 1)
                    {
                        viewModel.PageNumberCountText = ResourceHelper.Format<NameFilterViewModel>("Pages", pageNumbers.Length);
                    }
                }
                else
                {
                    // None of the item's pages remain after filtering.
                    viewModel.PageNumberText = ResourceHelper.Get<NameFilterViewModel>("PagesHidden");
                    viewModel.PageNumberCountText = null;
                }
            }
        }

        /// <summary>
        /// Numbers are 1-based positions in the filtered sequence, not in allPages. Example:
        /// filtered pages A, B, C, D and item pages B, D give [2, 4].
        /// </summary>
        private int[] GetFilteredPagesNumbers([CanBeNull] Page[] allPages, [CanBeNull] Page[] pages, [CanBeNull] PageFilter filter, [CanBeNull] FlaggedPages markedPages)
        {
            if (allPages == null || pages == null)
            {
                return new int[0];
            }

            List<int> pageNumbers = new List<int>();
            var pagesToSearch = allPages;
            if (filter != null)
            {
                pagesToSearch = filter.FilterPages(allPages, markedPages, false).ToArray();
            }

            int pageNumber = 1;

            foreach (Page p in pagesToSearch)
            {
                if (pages.Contains(p))
                {
                    pageNumbers.Add(pageNumber);
                }

                pageNumber++;
            }

            return pageNumbers.ToArray();
        }

        /// <summary>
        /// Collapses page numbers into runs joined by the current UI culture's list separator and a
        /// space. Trace for 1,2,3,5,7,8 with a comma separator: 1 is written; 2 and 3 extend the
        /// run; 5 breaks it, so "-3" closes the run and ", 5" opens one with min 5; 7 breaks again,
        /// but run 5 holds one number so no dash, then ", 7"; 8 is the maximum and follows 7,
        /// giving "-8". Result: "1-3, 5, 7-8".
        /// </summary>
        [NotNull]
        private static string CreatePageNumberRange([CanBeNull] int[] numbers)
        {
            if (numbers == null || numbers.Length == 0)
            {
                return string.Empty;
            }

            var ranges = numbers.Distinct().OrderBy(n => n).ToList();
            var numberStringBuilder = new StringBuilder();

            int min = ranges[0];
            int max = ranges[ranges.Count - 1];

            // -1 marks the first pass; the numbers start at 1, so it never equals a real one.
            int current = -1;
            foreach (int n in ranges)
            {
                if (current == -1)
                {
                    current = n;
                    numberStringBuilder.Append(n);
                    continue;
                }

                // After sorting the maximum comes last, so this branch finishes the text: a
                // neighbour of the open run extends it with a dash, otherwise the open run is
                // closed and the maximum written alone.
                if (n == max)
                {
                    if (n == current + 1)
                    {
                        numberStringBuilder.Append("-").Append(n);
                    }
                    else
                    {
                        // current - min > 0 means the open run holds more than one number; a run
                        // of one is already written in full.
                        if (current - min > 0)
                        {
                            numberStringBuilder.Append("-").Append(current);
                        }

                        numberStringBuilder.Append(CultureInfo.CurrentUICulture.TextInfo.ListSeparator).Append(" ").Append(n);
                    }
                }
                else if (n != current + 1)
                {
                    if (current - min > 0)
                    {
                        numberStringBuilder.Append("-").Append(current);
                    }

                    // min tracks the first number of the newly opened run.
                    min = n;
                    numberStringBuilder.Append(CultureInfo.CurrentUICulture.TextInfo.ListSeparator).Append(" ").Append(n);
                }

                current = n;
            }

            return numberStringBuilder.ToString();
        }

        private void RefreshView()
        {
            if (NameFilterView == null)
            {
                return;
            }

            // Each FilterHandler keeps the text as it is now, so every change needs a new
            // predicate; assigning Filter makes the view re-evaluate its items.
            NameFilterView.Filter = new FilterHandler(Filter).IsItemVisible;
        }

        private void NameFilterChanged()
        {
            UpdateVisibleItems();
        }

        private void UpdateAllSelector()
        {
            // An empty list reports true; otherwise the first item's state is used if no item
            // differs from it, else null for mixed. Example: states true, true, false give null.
            if (_NameFilters?.Count == 0)
            {
                AllVisible = true;
            }
            else if (_NameFilters != null)
            {
                var isVisible = _NameFilters.FirstOrDefault()?.Visible;
                AllVisible = !_NameFilters.Any(p => p.Visible != isVisible) ? isVisible : null;
            }
            else
            {
                AllVisible = null;
            }

            // Enumerating the view yields only the items that pass the text filter; no such items
            // report true.
            var entries = _NameFilterView?.OfType<NameFilterViewModelItem>().ToList();
            if (entries == null || entries.Count == 0)
            {
                AllFilteredVisible = true;
                return;
            }

            bool? areFilteredVisible = entries.FirstOrDefault()?.Visible;
            AllFilteredVisible = !entries.Any(p => p.Visible != areFilteredVisible) ? areFilteredVisible : null;
        }

        private void UpdateVisibleItems()
        {
            // Rebuilt from the items, so it holds only names that have an item.
            VisibleNames = new HashSet<string>(from f in _NameFilters where f.Visible select f.Name);
            UpdateAllSelector();
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private class FilterHandler
        {
            [CanBeNull]
            private readonly string _Filter;

            public FilterHandler([CanBeNull] string filter)
            {
                _Filter = filter;
            }

            /// <summary>
            /// Other objects are hidden; a null filter shows every item; otherwise DisplayName must
            /// contain the filter text, compared ordinally and ignoring case.
            /// </summary>
            public bool IsItemVisible(object item)
            {
                if (!(item is NameFilterViewModelItem setting))
                {
                    return false;
                }

                if (_Filter != null && CultureInfo.CurrentUICulture.CompareInfo.IndexOf(setting.DisplayName, _Filter, CompareOptions.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
