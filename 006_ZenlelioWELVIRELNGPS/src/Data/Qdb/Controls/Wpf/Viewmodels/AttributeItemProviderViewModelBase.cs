/*
 * Keeps a collection of attribute items and turns it into a flat list of rows for a collection
 * view: it filters, sorts and groups them, then adds group header rows. Assigning Items subscribes
 * to each item's value changes and reloads the filter view model, then calls RefreshView.
 * RefreshView runs GetView on a thread-pool task and applies the result on the dispatcher through
 * SetVisibleItems. GetView groups rows with GroupKeyHolder and AddItems, and toggling or
 * collapsing groups later edits the flat list in place. Activate wires the filter, grouping,
 * sorting, model and selection events; Deactivate removes them, and Dispose calls Dispose on the
 * three sub view models and the subscription container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public abstract partial class AttributeItemProviderViewModelBase<T>
        : ViewModelBase<AbstractInspectionPlanModel>, IAttributeItemProviderViewModel<T>, IAttributeItemProviderViewModel, IDisposable, ISearch
          where T : class, IAttributeValueProviderViewModel
    {
        #region Fields

        /// <summary>
        /// Row predicate used by GetView. Group headers always pass, objects that are not T are
        /// rejected, and a T item must pass both FilterViewModel.Match and the overridable Filter.
        /// </summary>
        private readonly Predicate<object> _Filter;
        private IReadOnlyCollection<T> _Items;

        /// <summary>
        /// Subscription to the ValueChanged events of the current Items; the Items setter disposes
        /// it and replaces it each time Items changes.
        /// </summary>
        private IDisposable _ValueChangedSubscription;
        /// <summary>
        /// Pending background refresh. RefreshView disposes it before starting another, so only the
        /// latest refresh delivers its result to SetVisibleItems.
        /// </summary>
        private IDisposable _RefreshSubscription;

        private bool _IsRefreshing;
        private int _ItemsViewCount;
        private T _CurrentItem;

        /// <summary>
        /// Flat list that backs ItemsView, holding items and group headers in display order.
        /// SetVisibleItems never leaves it empty, because it adds a spacer row when there is
        /// nothing to show.
        /// </summary>
        protected readonly List<IAttributeValueProviderViewModel> ItemsViewSource = new List<IAttributeValueProviderViewModel>();
        protected readonly CompositeDisposable Subscription = new CompositeDisposable();
        /// <summary>
        /// Captured when the object is constructed, so background refresh results are marshalled
        /// back to the thread that created this instance.
        /// </summary>
        protected readonly Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;

        public BulkObservableCollection<T> SelectedItems { get; } = new BulkObservableCollection<T>();

        #endregion
        #region Events

        #region VisibleItemsChanged
        public event EventHandler<EventArgs> VisibleItemsChanged;
        #endregion VisibleItemsChanged

        #endregion Events

        #region Constructors

        /// <summary>
        /// Builds the filter, grouping and sorting view models for the same model and entity. The
        /// collection view is created over ItemsViewSource, which stays empty until Items is set.
        /// </summary>
        protected AttributeItemProviderViewModelBase(AbstractInspectionPlanModel model, Entity entity)
            : base(model)
        {
            Entity = entity;
            FilterViewModel = new AttributeItemProviderFilterViewModel(model, entity);
            GroupingViewModel = new AttributeItemProviderGroupingViewModel(model, entity);
            SortingViewModel = new AttributeItemProviderSortingViewModel();

            _Filter = obj =>
                      {
                          // Always show groups
                          if (obj is AttributeTableGroupItem)
                              return true;

                          T item = obj as T;

                          if (item == null)
                              return false;

                          return FilterViewModel.Match(item) && Filter(item);
                      };

            // The view only ever shows what SetVisibleItems puts into ItemsViewSource.
            ItemsView = new AttributeTableCollectionView(ItemsViewSource);
        }

        #endregion Constructors

        /// <summary>
        /// Every read of these command properties creates a new RelayCommand instance.
        /// </summary>
        public ICommand SelectGroupCommand
        {
            get { return new RelayCommand<AttributeTableGroupItem>(ExecuteSelectGroup); }
        }

        public ICommand ToggleGroupCommand
        {
            get { return new RelayCommand<AttributeTableGroupItem>(ExecuteToggleGroup); }
        }

        public ICommand ExpandAllGroupsCommand
        {
            get { return new RelayCommand(ExecuteExpandAllGroups); }
        }

        public ICommand CollapseAllGroupsCommand
        {
            get { return new RelayCommand(ExecuteCollapseAllGroups); }
        }

        public IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

        public string ItemsLabel
        {
            // A null Items makes the comparison false, so the label is singular for null, zero or
            // one item and plural from two items upward.
            get { return EntityHelper.GetLabel(Entity, Items?.Count > 1); }
        }

        public T CurrentItem
        {
            get { return _CurrentItem; }
            set { Set(ref _CurrentItem, value, nameof(CurrentItem)); }
        }

        public int ItemsCount
        {
            get { return Items?.Count ?? 0; }
        }

        public AttributeTableCollectionView ItemsView { get; }

        public int ItemsViewCount
        {
            get { return _ItemsViewCount; }
            private set { Set(ref _ItemsViewCount, value, nameof(ItemsViewCount)); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            private set { Set(ref _IsRefreshing, value, nameof(IsRefreshing)); }
        }

        public bool IsGrouped
        {
            // True when at least one grouping level is configured; OnGroupsChanged raises the
            // change notification for it.
            get { return GroupingViewModel.Groups.Count > 0; }
        }

        protected virtual void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnItemValueChanged(T item, AttributeValueChangedEventArgs e)
        {
        }

        protected virtual void OnSelectedItemsChanged()
        {
            SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the selected items when there are any. Otherwise it returns the current item as
        /// a one-element array, and null when there is no current item either, so callers must
        /// handle null.
        /// </summary>
        protected T[] GetSelection()
        {
            return SelectedItems.Count > 0 ? SelectedItems.ToArray() : (CurrentItem != null ? new[] { CurrentItem } : null);
        }

        /// <summary>
        /// Children holds every descendant of the group, so OfType&lt;T&gt; collects the items of
        /// nested groups as well. With Control held, the group's items are removed from the
        /// selection when all of them are already selected and added otherwise. Notifications are
        /// suspended during that toggle and resumed once at the end.
        /// </summary>
        private void ExecuteSelectGroup(AttributeTableGroupItem group)
        {
            // Ignore selection when Shift is pressed
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                return;

            List<T> items = group.Children.OfType<T>().ToList();

            // Add / Remove selected items when Control is pressed
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                SelectedItems.SuspendNotification();

                if (items.All(item => SelectedItems.Contains(item)))
                    items.ForEach(item => SelectedItems.Remove(item));
                else
                    items.ForEach(item =>
                                  {
                                      if (!SelectedItems.Contains(item))
                                          SelectedItems.Add(item);
                                  });

                SelectedItems.ResumeNotification(true);
            }
            else
            {
                // Without a modifier key, the group's items replace the whole selection.
                SelectedItems.SetItems(items);
            }
        }

        /// <summary>
        /// Replaces the view's content with the given rows. Any edit or add in progress on the view
        /// is ended first. The rebuild runs inside DeferRefresh, and Refresh is then called once.
        /// </summary>
        private void SetVisibleItems(IEnumerable<IAttributeValueProviderViewModel> items)
        {
            AttributeTableCollectionView view = ItemsView;

            if (view == null)
                return;

            if (view.IsEditingItem)
                view.EditItem(null);
            if (view.IsAddingNew)
                view.CancelEdit();

            using (view.DeferRefresh())
            {
                ItemsViewSource.Clear();

                foreach (IAttributeValueProviderViewModel item in items)
                {
                    ItemsViewSource.Add(item);
                }

                // An empty result gets a spacer row, so the view always has at least one row.
                if (!ItemsViewSource.Any())
                    ItemsViewSource.Add(new AttributeTableSpacer(Entity));
            }

            view.Refresh();
            OnVisibleItemsChanged();
        }

        protected virtual void OnVisibleItemsChanged()
        {
            VisibleItemsChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Inserts the group's direct children right after the group and recurses into child groups
        /// that are themselves expanded. Returns the index after the last inserted row, or -1 when
        /// the group is not in the list. Example: with the list [G, H], G's children a, S
        /// (expanded, children b and c) and d give [G, a, S, b, c, d, H], and the method returns 6.
        /// </summary>
        private int ExpandGroup(AttributeTableGroupItem group, List<IAttributeValueProviderViewModel> items)
        {
            int index = items.IndexOf(group) + 1;
            if (index <= 0)
                return -1;

            foreach (IAttributeValueProviderViewModel child in group.DirectChildren)
            {
                items.Insert(index++, child);

                // Sub group
                AttributeTableGroupItem childAsGroup = child as AttributeTableGroupItem;
                if (childAsGroup != null && childAsGroup.Expanded)
                {
                    index = ExpandGroup(childAsGroup, items);
                }
                // The child group was inserted just before the recursive call, so the call finds
                // it; a non-positive index here means the list is inconsistent.
                if (index <= 0)
                    throw new IndexOutOfRangeException("That wasn't supposed to happen");
            }

            return index;
        }

        /// <summary>
        /// Holding Alt selects the group instead of toggling it. The change is made on a copy of
        /// ItemsViewSource and applied through SetVisibleItems. Collapsing removes every
        /// descendant, including items and sub-headers, and deselects it. Expanding reinserts the
        /// direct children and any sub-groups still marked Expanded, so nested groups come back in
        /// the expanded or collapsed state they had.
        /// </summary>
        private void ExecuteToggleGroup(AttributeTableGroupItem group)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0)
            {
                ExecuteSelectGroup(group);
                return;
            }

            List<IAttributeValueProviderViewModel> items = new List<IAttributeValueProviderViewModel>(ItemsViewSource);

            if (group.Expanded)
            {
                foreach (IAttributeValueProviderViewModel child in group.Children)
                {
                    items.Remove(child);
                    SelectedItems.Remove(child as T);
                }
            }
            else
            {
                ExpandGroup(group, items);
            }

            // The flag is flipped only after the rows are changed, because the branch above was
            // chosen by its old value.
            group.Expanded = !group.Expanded;

            SetVisibleItems(items);
        }

        /// <summary>
        /// Rebuilds the view from Items through RefreshView, which creates new group headers and
        /// clears the selection.
        /// </summary>
        private void ExecuteExpandAllGroups()
        {
            RefreshView();
        }

        /// <summary>
        /// Marks every header currently in the list as collapsed, clears the selection and leaves
        /// only the top-level (Level 0) headers. Without grouping there are no headers, so the view
        /// shows only the spacer.
        /// </summary>
        private void ExecuteCollapseAllGroups()
        {
            List<AttributeTableGroupItem> groups = ItemsViewSource.OfType<AttributeTableGroupItem>().ToList();
            groups.ForEach(g => g.Expanded = false);
            SelectedItems.Clear();

            SetVisibleItems(groups.Where(g => g.Level == 0).ToList());
        }

        #region Group / Sort

        /// <summary>
        /// Filters, sorts and groups the items into display rows; a null collection yields an empty
        /// list. When createGroupItems is false, no header rows are added to the result, although
        /// the headers' child lists are still filled. RefreshView calls this method on a
        /// thread-pool task.
        /// </summary>
        protected ICollection<IAttributeValueProviderViewModel> GetView(IReadOnlyCollection<T> items, bool createGroupItems = true)
        {
            if (items == null)
                return new List<IAttributeValueProviderViewModel>();

            IEnumerable<T> source = items.Where(item => _Filter(item));
            T[] filteredItems = source as T[] ?? source.ToArray();

            IOrderedEnumerable<T> orderedItems = null;

            // The first sort description becomes OrderBy and the rest become ThenBy in order. With
            // no sort descriptions, orderedItems stays null and the filtered items keep their
            // original order.
            if (SortingViewModel.SortDescriptions.Count > 0)
            {
                AttributeItemSortDescription sortDescription = SortingViewModel.SortDescriptions[0];
                orderedItems = sortDescription.Direction == ListSortDirection.Ascending
                                   ? filteredItems.OrderBy(i => (IAttributeValueProviderViewModel)i, sortDescription.Comparer)
                                   : filteredItems.OrderByDescending(i => (IAttributeValueProviderViewModel)i, sortDescription.Comparer);
            }

            for (int i = 1; i < SortingViewModel.SortDescriptions.Count; i++)
            {
                AttributeItemSortDescription sortDescription = SortingViewModel.SortDescriptions[i];
                orderedItems = sortDescription.Direction == ListSortDirection.Ascending
                                   ? orderedItems?.ThenBy(j => (IAttributeValueProviderViewModel)j, sortDescription.Comparer)
                                   : orderedItems?.ThenByDescending(j => (IAttributeValueProviderViewModel)j, sortDescription.Comparer);
            }

            List<NamedPropertyGroupDescription> groups = GroupingViewModel.Groups.ToList();
            IEnumerable<IAttributeValueProviderViewModel> enumerable = orderedItems ?? source;

            List<IAttributeValueProviderViewModel> list = new List<IAttributeValueProviderViewModel>(enumerable);
            // Counts only the filtered items, before any group headers are added.
            ItemsViewCount = list.Count;

            if (groups.Count > 0)
            {
                // Groupings are ordered by their composite key. GroupBy keeps the element order
                // inside each grouping and OrderBy is stable, so the sort applied above still
                // holds within each group.
                IOrderedEnumerable<IGrouping<GroupKeyHolder, IAttributeValueProviderViewModel>> ordered = list
                                                                                                          .GroupBy(item => new GroupKeyHolder(groups, item))
                                                                                                          .OrderBy(item => item.Key);

                List<IAttributeValueProviderViewModel> sorted = new List<IAttributeValueProviderViewModel>();
                AddItems(ordered, sorted, groups, createGroupItems);
                list = sorted;
            }

            return list;
        }

        /// <summary>
        /// Clears the selection first. With null Items, the spacer is shown right away. Otherwise
        /// the current Items reference is captured for the task, the previous refresh is cancelled,
        /// and IsRefreshing stays true until the result has been applied on the dispatcher.
        /// </summary>
        protected void RefreshView()
        {
            if (SelectedItems.Count > 0)
                SelectedItems.Clear();

            if (Items == null)
            {
                SetVisibleItems(Enumerable.Empty<IAttributeValueProviderViewModel>());
                return;
            }

            IsRefreshing = true;

            IReadOnlyCollection<T> items = Items;

            _RefreshSubscription?.Dispose();
            _RefreshSubscription = Observable.FromAsync(() => Task.Run(() => GetView(items)))
                                             .ObserveOn(Dispatcher)
                                             .Subscribe(o =>
                                                        {
                                                            IsRefreshing = false;
                                                            SetVisibleItems(o);
                                                        });
        }

        /// <summary>
        /// Extension point for subclasses to hide more items; the base class accepts every item. It
        /// is combined with FilterViewModel.Match in _Filter.
        /// </summary>
        protected virtual bool Filter(T item)
        {
            return true;
        }

        /// <summary>
        /// Composite group key holding one group name per grouping level. GroupBy uses it through
        /// GetHashCode and Equals, and OrderBy uses it through CompareTo.
        /// </summary>
        private class GroupKeyHolder : IComparable<GroupKeyHolder>
        {
            private readonly IList<NamedPropertyGroupDescription> _GroupDescriptions;
            private readonly IList<object> _Values;

            public GroupKeyHolder(IList<NamedPropertyGroupDescription> groupDescriptions, IAttributeValueProviderViewModel item)
            {
                _GroupDescriptions = groupDescriptions;
                _Values = groupDescriptions.Select(group => group.GroupNameFromItem(item, 0, CultureInfo.CurrentUICulture)).ToList();
            }

            public override int GetHashCode()
            {
                // Combines the hash of each level's value, with null counting as 0. For values
                // with hashes h1 and h2, the result is (757602046 * 31 + h1) * 31 + h2.
                return _Values.Aggregate(757602046, (current, item) => current * 31 + (item?.GetHashCode() ?? 0));
            }

            public override bool Equals(object obj)
            {
                GroupKeyHolder other = obj as GroupKeyHolder;
                // Two keys are equal when CompareTo finds no difference on any level.
                return other != null && CompareTo(other) == 0;
            }

            /// <summary>
            /// A key with more levels sorts first. Within a level, values that are Equals are
            /// skipped, and a null value sorts before non-null values when ascending and after them
            /// when descending. Example, ascending: this = "A" and other = null gives 1, so the
            /// null group comes first.
            /// </summary>
            public int CompareTo(GroupKeyHolder other)
            {
                if (_Values.Count > other._Values.Count)
                    return -1;

                if (_Values.Count < other._Values.Count)
                    return 1;

                for (int i = 0; i < _Values.Count; i++)
                {
                    if (!Equals(_Values[i], other._Values[i]))
                    {
                        // Check for null values
                        if (_Values[i] == null)
                        {
                            return _GroupDescriptions[i].IsSortingDescending ? 1 : -1;
                        }

                        if (other._Values[i] == null)
                        {
                            return _GroupDescriptions[i].IsSortingDescending ? -1 : 1;
                        }

                        // If the object is comparable, always use the comparator, no matter if this is a group or not (performance warning!) 
                        IComparable comparable = _Values[i] as IComparable;
                        if (comparable != null)
                        {
                            int result = comparable.CompareTo(other._Values[i]);
                            if (result != 0)
                                return result * (_GroupDescriptions[i].IsSortingDescending ? -1 : 1);
                        }

                        // Use standard comparator for objects and simple types (string, int, ...)
                        int compare = ((IComparable)_Values[i].ToString()).CompareTo(other._Values[i].ToString());
                        if (compare != 0)
                            return compare * (_GroupDescriptions[i].IsSortingDescending ? -1 : 1);
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Walks the ordered groupings while tableGroups holds the current chain of headers, one
        /// per level. For each grouping it keeps the leading levels whose names match the chain and
        /// creates new headers only from the first mismatch downward. It then appends the headers
        /// and the items to list. Example with levels A then B and keys (x,1), (x,2), (y,1): the
        /// rows are x, 1, items, 2, items, y, 1, items.
        /// </summary>
        private void AddItems(IEnumerable<IGrouping<GroupKeyHolder, IAttributeValueProviderViewModel>> ordered, ICollection<IAttributeValueProviderViewModel> list, IList<NamedPropertyGroupDescription> groups, bool createGroupItems = true)
        {
            AttributeTableGroupItem[] tableGroups = new AttributeTableGroupItem[groups.Count];

            foreach (IGrouping<GroupKeyHolder, IAttributeValueProviderViewModel> item in ordered)
            {
                IAttributeValueProviderViewModel reference = item.FirstOrDefault();

                if (reference == null)
                    continue;

                int existingLevel = 0;

                // Get the existing group depth, to start adding from there
                for (int i = 0; i < groups.Count; i++)
                {
                    object name = groups[i].GroupNameFromItem(reference, 0, CultureInfo.CurrentUICulture);

                    // A null slot means no header exists yet at this level, so all deeper levels
                    // need new headers too.
                    if (tableGroups[i] == null)
                        break;

                    if (!Equals(name, tableGroups[i]?.Source))
                        break;

                    existingLevel++;
                }


                for (int i = existingLevel; i < groups.Count; i++)
                {
                    object name = groups[i].GroupNameFromItem(reference, 0, CultureInfo.CurrentUICulture);
                    // A null group name gets the localized "NoValue" label.
                    string label = name?.ToString() ?? ResourceHelper.Get<AttributeItemProviderViewModelBase>("NoValue");

                    tableGroups[i] = new AttributeTableGroupItem(name, Entity, label, i);

                    // Each new header is linked to its parent's DirectChildren and to the Children
                    // of every ancestor, so a collapse removes whole subtrees.
                    if (i > 0)
                    {
                        tableGroups[i - 1].DirectChildren.Add(tableGroups[i]);
                    }

                    for (int k = 0; k < i; k++)
                    {
                        tableGroups[k].Children.Add(tableGroups[i]);
                    }

                    if (createGroupItems)
                    {
                        list.Add(tableGroups[i]);
                    }
                }

                // The items belong directly to the deepest header and are added to the Children of
                // every level. GetView calls this method only when at least one grouping level
                // exists.
                tableGroups[groups.Count - 1].DirectChildren.AddRange(item);

                for (int i = 0; i < groups.Count; i++)
                {
                    tableGroups[i].Children.AddRange(item);
                }

                // Items come after their headers in the list, so each header comes before its
                // contents.
                foreach (IAttributeValueProviderViewModel itemViewModel in item)
                {
                    list.Add(itemViewModel);
                }
            }
        }

        #endregion Group / Sort

        #region Event handlers

        /// <summary>
        /// Hook that runs on every grouping change without the refresh throttle; subclasses can
        /// extend it.
        /// </summary>
        protected virtual void OnGroupsChanged(EventArgs e)
        {
            RaisePropertyChanged(nameof(IsGrouped));
        }

        #endregion Event handlers

        #region Public methods

        /// <summary>
        /// Calls Deactivate first, so calling Activate again does not stack subscriptions. Filter,
        /// grouping and sort changes are merged and throttled by 50 ms, so a burst of changes
        /// causes one RefreshView on the dispatcher. Model changes re-raise Catalogs and
        /// Configuration, and selection changes are throttled before SelectedItemsChanged is
        /// raised.
        /// </summary>
        public void Activate()
        {
            Deactivate();

            SortingViewModel.Activate();
            GroupingViewModel.Activate();
            FilterViewModel.Activate();

            IObservable<EventPattern<EventArgs>> filterChanges = Observable.FromEventPattern<EventArgs>(FilterViewModel, nameof(FilterViewModel.FilterChanged));
            IObservable<EventPattern<EventArgs>> groupingChanges = Observable.FromEventPattern<EventArgs>(GroupingViewModel, nameof(GroupingViewModel.GroupsChanged));
            IObservable<EventPattern<EventArgs>> sortingChanges = Observable.FromEventPattern<EventArgs>(SortingViewModel, nameof(SortingViewModel.SortDescriptionsChanged));

            Subscription.Add(Observable.Merge(filterChanges, groupingChanges, sortingChanges).Throttle(TimeSpan.FromMilliseconds(50)).ObserveOn(Dispatcher).Subscribe(e => RefreshView()));
            Subscription.Add(groupingChanges.ObserveOn(Dispatcher).Subscribe(e => OnGroupsChanged(e.EventArgs)));

            // Raise property changed events for catalog related properties
            Subscription.Add(Observable.FromEventPattern(Model, nameof(Model.Changed)).ObserveOn(Dispatcher).Subscribe(e =>
                                                                                                                       {
                                                                                                                           RaisePropertyChanged(nameof(Catalogs));
                                                                                                                           RaisePropertyChanged(nameof(Configuration));
                                                                                                                       }));

            Subscription.Add(Observable.FromEventPattern(Model, nameof(Model.CatalogsChanged)).ObserveOnDispatcher().Subscribe(e =>
                                                                                                                              {
                                                                                                                                  RaisePropertyChanged(nameof(Catalogs));
                                                                                                                                  RaisePropertyChanged(nameof(Configuration));
                                                                                                                              }));

            Subscription.Add(Observable.FromEventPattern(SelectedItems, nameof(SelectedItems.CollectionChanged))
                                       .Throttle(TimeSpan.FromMilliseconds(50))
                                       .ObserveOnDispatcher()
                                       .Subscribe(e => OnSelectedItemsChanged()));

            RaisePropertyChanged(nameof(Catalogs));
            RaisePropertyChanged(nameof(Configuration));
        }

        public void Deactivate()
        {
            // Clear disposes every subscription added by Activate and empties the container, so
            // the container can be used again by a later Activate.
            Subscription.Clear();

            SortingViewModel.Deactivate();
            GroupingViewModel.Deactivate();
            FilterViewModel.Deactivate();
        }

        # region IAttributeItemProviderViewModel

        public Entity Entity { get; }

        public AttributeItemProviderGroupingViewModel GroupingViewModel { get; }

        public AttributeItemProviderFilterViewModel FilterViewModel { get; }

        public AttributeItemProviderSortingViewModel SortingViewModel { get; }

        IEnumerable<IAttributeValueProviderViewModel> IAttributeItemProviderViewModel.Items => Items;

        IEnumerable<IAttributeValueProviderViewModel> IAttributeItemProviderViewModel.SelectedItems => SelectedItems;

        /// <summary>
        /// Returns a comparer for the given path; the base class has none and returns null, and
        /// subclasses may override this.
        /// </summary>
        public virtual IComparer<IAttributeValueProviderViewModel> GetComparer(string path)
        {
            return null;
        }

        #endregion IAttributeItemProviderViewModel

        # region IAttributeItemProviderViewModel<T>

        public IReadOnlyCollection<T> Items
        {
            get { return _Items; }
            // Acts only when Set reports that a different collection was assigned. It moves the
            // value-change subscription to the new items and reloads the filter view model. It
            // then raises the count and label notifications and rebuilds the view.
            protected set
            {
                if (Set(ref _Items, value, nameof(Items)))
                {
                    _ValueChangedSubscription?.Dispose();
                    if (_Items != null)
                    {
                        // Merges the ValueChanged events of all items into one subscription that
                        // forwards the sender and arguments to OnItemValueChanged.
                        _ValueChangedSubscription = Observable.Merge(Items?.Select(i => Observable.FromEventPattern<AttributeValueChangedEventArgs>(i, nameof(IAttributeValueProviderViewModel.ValueChanged))))
                                                              .Subscribe(o => OnItemValueChanged(o.Sender as T, o.EventArgs));
                    }

                    FilterViewModel.Load(Items ?? Enumerable.Empty<IAttributeValueProviderViewModel>());

                    OnItemsChanged();
                    RaisePropertyChanged(nameof(ItemsCount));
                    RaisePropertyChanged(nameof(ItemsLabel));

                    RefreshView();
                }
            }
        }

        public CatalogCollection Catalogs
        {
            get { return Model.Catalogs; }
        }

        public Configuration Configuration
        {
            get { return Model.Configuration; }
        }

        public bool IsInitialized
        {
            get { return Model.IsConnected; }
        }

        /// <summary>
        /// Calls Dispose on the three sub view models and then on the subscription container.
        /// </summary>
        public virtual void Dispose()
        {
            SortingViewModel.Dispose();
            GroupingViewModel.Dispose();
            FilterViewModel.Dispose();

            Subscription.Dispose();
        }

        #endregion IAttributeItemProviderViewModel<T>

        #region ISearch

        /// <summary>
        /// Passes the search on to the filter view model.
        /// </summary>
        public void Search()
        {
            FilterViewModel.Search();
        }

        #endregion ISearch

        #region Events

        public event EventHandler<EventArgs> ItemsChanged;
        public event EventHandler<EventArgs> SelectedItemsChanged;

        #endregion Events

        #endregion Public methods
    }
}
