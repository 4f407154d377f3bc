/*
 * Lets the user reorder the tab stops of a page's interactive elements by dragging them in a flat
 * list that mirrors how the elements are nested. Construction finds the tab-stop-enabled elements
 * and wraps each in an ElementViewModel linked to view models of its enclosing containers. It then
 * sorts them with ElementComparer, so each container is directly followed by its subtree.
 * DropHandlerImpl shares the same Items collection and moves entries within it, only among
 * siblings of one container. Apply numbers the elements by their final position; a
 * SelectionHighlighter, once set, highlights the selected items until close clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class TabOrderEditorViewModel : ViewModelBase<Page>
    {
        public class DropHandlerImpl : IDropTarget
        {
            private readonly ObservableCollection<ElementViewModel> _Items;

            public DropHandlerImpl(ObservableCollection<ElementViewModel> items)
            {
                _Items = items;
            }

            /// <summary>
            /// A drop is refused when any dragged item would leave its container or would stay
            /// where it is: directly before or after itself, or after its own subtree. For example,
            /// for an item at 1 with children at 2 and 3, slot 4 finds the item itself as the
            /// nearest sibling above, so the drop is refused.
            /// </summary>
            private bool IsValidForDrop(IEnumerable<ElementViewModel> items, int insertIndex)
            {
                foreach (var item in items)
                {
                    int sourceIndex = _Items.IndexOf(item);

                    int effectiveInsertIndex;
                    if (!IsWithinValidContainer(item, insertIndex, out effectiveInsertIndex) ||
                        insertIndex == sourceIndex ||
                        insertIndex == sourceIndex + 1 ||
                        effectiveInsertIndex == sourceIndex)
                    {
                        return false;
                    }
                }
                return true;
            }
            /// <summary>
            /// Walks upward from the entry before insertIndex, with i = -1 standing for the list
            /// start at level -1. The first element sharing the item's parent sets effectiveIndex.
            /// The walk stops at the first element with a lower Level, and the drop is valid only
            /// if that element is the item's parent and the element behind the slot is not deeper
            /// than the item. Example: in [A(0), B(1, in A), C(1, in A), D(0)], moving C to slot 1
            /// meets A and is valid; moving C to slot 4 stops at D, which is not its parent, so it
            /// is refused.
            /// </summary>
            private bool IsWithinValidContainer(ElementViewModel item, int insertIndex, out int effectiveIndex)
            {
                effectiveIndex = -1;
                ElementViewModel behindElement = insertIndex < _Items.Count ? _Items[insertIndex] : null;
                for (int i = insertIndex - 1; i >= -1; i--)
                {
                    ElementViewModel element = i > -1 ? _Items[i] : null;
                    if (effectiveIndex == -1 && element != null && element.Parent == item.Parent)
                        effectiveIndex = _Items.IndexOf(element);

                    if ((element?.Level ?? -1) < item.Level) // left element without any son items -> new container
                    {
                        //   should be container -AND-            and         either no element behind them -OR- element behind has lower level
                        return element == item.Parent && (behindElement == null || behindElement.Level <= item.Level);
                    }
                }
                return false;
            }
            /// <summary>
            /// Removing the item first shifts later positions down by one, so the target is
            /// decremented when the item sits before it. After each move the index advances and the
            /// children follow recursively, so a container carries its subtree along. Moving a
            /// container at 0 with one child at 1 to slot 4 of four entries places it at 2 and the
            /// child at 3.
            /// </summary>
            private void MoveItem(ElementViewModel item, ref int index)
            {
                int sourceIndex = _Items.IndexOf(item);
                if (sourceIndex < index)
                    index--;

                _Items.Move(sourceIndex, index++);
                foreach (var child in item.Children)
                    MoveItem(child, ref index);
            }

            public void DragOver(IDropInfo dropInfo)
            {
                // Every dragged item must pass the check; otherwise the None effect rejects the
                // drop.
                if (IsValidForDrop(dropInfo.DragInfo.SourceItems.Cast<ElementViewModel>(), dropInfo.InsertIndex))
                {
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
            }
            public void Drop(IDropInfo dropInfo)
            {
                int index = dropInfo.InsertIndex;

                int effectiveIndex;
                // Only the primary dragged item is checked here, while DragOver checks all of
                // them.
                if (IsWithinValidContainer((ElementViewModel)dropInfo.DragInfo.SourceItem, index, out effectiveIndex))
                {
                    // Sorting puts the dragged items in their current tab order, so they land in
                    // the same relative order.
                    IOrderedEnumerable<ElementViewModel> sourceItems = dropInfo.DragInfo.SourceItems.Cast<ElementViewModel>()
                        .OrderBy(item => item, new ElementComparer());

                    foreach (var item in sourceItems.ToList())
                        MoveItem(item, ref index);
                }
            }
        }

        /// <summary>
        /// Orders elements so that each container comes directly before its subtree, and siblings
        /// follow their tab order.
        /// </summary>
        private class ElementComparer : IComparer<ElementViewModel>
        {
            /// <summary>
            /// Returns the chain from the outermost container down to the element itself.
            /// </summary>
            private static IEnumerable<ElementViewModel> GetParentChain(ElementViewModel element)
            {
                List<ElementViewModel> result = new List<ElementViewModel> { element };
                ElementViewModel parent = element.Parent;
                while (parent != null)
                {
                    result.Insert(0, parent);
                    parent = parent.Parent;
                }
                return result;
            }

            /// <summary>
            /// A non-negative TabIndex sorts before a negative one, and an equal TabIndex falls
            /// back to CreationIndex. A null, meaning a chain that has already ended, sorts first.
            /// </summary>
            private static int CompareFlat(ElementViewModel x, ElementViewModel y)
            {
                if (x == y) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                if (y.TabIndex < 0 && x.TabIndex > -1) return -1;
                if (x.TabIndex < 0 && y.TabIndex > -1) return 1;

                int compareValue = x.TabIndex.CompareTo(y.TabIndex);
                if (compareValue == 0)
                    compareValue = x.CreationIndex.CompareTo(y.CreationIndex);

                return compareValue;
            }

            /// <summary>
            /// Walks both chains in step until the first differing entry decides. Example: chains
            /// [P] and [P, C] match at P, then null against C gives -1, so P precedes its child C.
            /// </summary>
            public int Compare(ElementViewModel x, ElementViewModel y)
            {
                if (x == y) return 0;

                IEnumerator<ElementViewModel> enum1 = GetParentChain(x).GetEnumerator();
                IEnumerator<ElementViewModel> enum2 = GetParentChain(y).GetEnumerator();

                int compareValue = 0;
                while (compareValue == 0)
                {
                    ElementViewModel item1 = enum1.MoveNext() ? enum1.Current : null;
                    ElementViewModel item2 = enum2.MoveNext() ? enum2.Current : null;
                    compareValue = CompareFlat(item1, item2);
                }

                return compareValue;
            }
        }

        private SelectionHighlighter _SelectionHighlighter;
        /// <summary>
        /// Incremented once per created view model and supplies CreationIndex, the tie-breaker for
        /// an equal TabIndex.
        /// </summary>
        private int _CreationIndexCounter = 0;
        public BulkObservableCollection<ElementViewModel> SelectedItems { get; } = new BulkObservableCollection<ElementViewModel>();

        public TabOrderEditorViewModel(Page model, Zenlelio.WELVIREL.NGPS.Element.Element initialSelection = null)
            : base(model)
        {
            ApplyCommand = new RelayCommand(ExecuteApply);
            SelectionChangedCommand = new RelayCommand<IList>(ExecuteSelectionChanged);
            OnCloseCommand = new RelayCommand(ExecuteOnClose);

            // DropHandler receives this same collection instance, so drops reorder Items directly
            // and Apply reads that order.
            Items = new ObservableCollection<ElementViewModel>(CreateElements(initialSelection));
            DropHandler = new DropHandlerImpl(Items);

            SelectedItems.AddRange(Items.Where(item => item.IsSelected));
        }

        public ICommand SelectionChangedCommand { get; }
        public ICommand ApplyCommand { get; }
        public ICommand OnCloseCommand { get; }

        public DropHandlerImpl DropHandler { get; }

        public SelectionHighlighter SelectionHighlighter
        {
            get { return _SelectionHighlighter; }
            set
            {
                // Highlighting refreshes when Set reports that the highlighter changed.
                if (Set(ref _SelectionHighlighter, value))
                    UpdateHighlighting();
            }
        }

        public ObservableCollection<ElementViewModel> Items { get; }
        private IEnumerable<ElementViewModel> CreateElements(Zenlelio.WELVIREL.NGPS.Element.Element initialSelection)
        {
            Dictionary<Zenlelio.WELVIREL.NGPS.Element.Element, ElementViewModel> elementMap = new Dictionary<Zenlelio.WELVIREL.NGPS.Element.Element, ElementViewModel>();
            // Only tab-stop-enabled interactive elements get an entry of their own; their
            // enclosing containers are added by GetParent.
            var elements = ElementFinder.FindAll<InteractiveElement>(Model, true).Where(element => element.TabStopEnabled);
            foreach (var item in elements)
            {
                _CreationIndexCounter++;
                // The item's CreationIndex is read before GetParent runs, so a container created
                // during this call gets a higher index than the child that caused it.
                elementMap[item] = new ElementViewModel(_CreationIndexCounter, item, GetParent(elementMap, item))
                {
                    IsSelected = item == initialSelection
                };
            }
            return elementMap.Values.OrderBy(item => item, new ElementComparer()); // Sort items to avoid intermediate state with disconnected HighlightInfo
        }
        /// <summary>
        /// Returns null when the parent is not a Container or is a PagePart. Missing containers are
        /// created recursively up the chain and cached in the map, so siblings share one parent
        /// view model.
        /// </summary>
        private ElementViewModel GetParent(IDictionary<Zenlelio.WELVIREL.NGPS.Element.Element, ElementViewModel> elementMap, Zenlelio.WELVIREL.NGPS.Element.Element element)
        {
            Zenlelio.WELVIREL.NGPS.Element.Element parentElement = element.Parent;
            ElementViewModel parent = null;

            if (parentElement is Container && !(parentElement is PagePart) && !elementMap.TryGetValue(parentElement, out parent))
            {
                _CreationIndexCounter++;
                parent = new ElementViewModel(_CreationIndexCounter, parentElement, GetParent(elementMap, parentElement));
                elementMap[parentElement] = parent;
            }
            return parent;
        }

        /// <summary>
        /// Limits a selection to siblings of the first selected item in Items; when nothing is
        /// selected yet, the candidate itself is the reference and passes.
        /// </summary>
        public bool CheckSelectionState(ElementViewModel item, bool selected)
        {
            if (selected && Items != null)
            {
                var selectedItem = Items.FirstOrDefault(entry => entry.IsSelected) ?? item;
                if (selectedItem.Parent != item.Parent)
                    return false;
            }
            return selected;
        }

        private void ExecuteSelectionChanged(IList list)
        {
            // All selections are cleared first, so each entry of the new list is checked against
            // the parent of the first entry accepted.
            foreach (var item in Items.Where(item => item.IsSelected))
                item.IsSelected = false;

            foreach (var entry in list)
            {
                var viewModel = entry as ElementViewModel;
                if (viewModel != null)
                    viewModel.IsSelected = CheckSelectionState(viewModel, true);
            }

            UpdateHighlighting();
        }

        private void ExecuteApply()
        {
            // Tab indices are numbered from 0 in list order, skipping ignored items: [A, B
            // ignored, C] gives A 0, B -1 with no tab stop, and C 1. Anything other than a true
            // IsIgnored counts as not ignored.
            int index = 0;
            foreach (var viewModel in Items)
            {
                InteractiveElement element = viewModel.Model as InteractiveElement;
                if (element != null)
                {
                    if (viewModel.IsIgnored == true)
                    {
                        element.IsTabStop = false;
                        element.TabIndex = -1;
                    }
                    else
                    {
                        element.IsTabStop = true;
                        element.TabIndex = index++;
                    }
                }
            }
        }
        private void ExecuteOnClose()
        {
            // Closing clears the highlights this editor set.
            UpdateHighlighting(true);
        }

        public void UpdateHighlighting(bool clear = false)
        {
            if (SelectionHighlighter != null)
            {
                if (clear) SelectionHighlighter.ClearHighlights();
                else SelectionHighlighter.Highlight(Items.Where(item => item.IsSelected).Select(item => new HighlightInfo(item.Model, false)), true);
            }
        }
    }
}
