/*
 * Keeps the grouping part of a SearchCriteriaSettings model in step with the UI: the group type,
 * the attribute whose key becomes Model.GroupBy, and the date interval held in
 * Model.GroupByTimeSpan. Each of these edits writes straight into the model and then calls
 * Model.RaiseChanged. The available groups and the selected groups come from the category
 * selection service, for the page and layer chosen in the page selection service. Both lists are
 * rebuilt whenever either service signals a change. Edits to the selected-groups collection are
 * sent back to the category service at once.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
    using MeasurementCriteriaGroupType = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService.MeasurementCriteriaGroupType;

    public class MeasurementGroupingViewModel : ViewModelBase<SearchCriteriaSettings>
    {
#region Fields
        /// <summary>
        /// Candidate grouping attributes in the order they were passed in.
        /// GetDefaultAttributeDefinition picks the first element of this array, not the first item
        /// in the sorted view.
        /// </summary>
        private readonly AttributeDefinitionViewModel[] _AvailableGroupingAttributeDefinitionViewModels;
        /// <summary>
        /// This is only one of three conditions behind CanShowMeasurementGroups; setting it true
        /// shows nothing unless grouping is on and groups exist.
        /// </summary>
        private bool _CanShowMeasurementGroups;
        private readonly ICategorySelectionService _CategorySelectionService;
        private readonly IPageSelectionService _PageSelectionService;
        private IEnumerable<Category> _MeasurementGroups;
        private AttributeDefinitionViewModel _SelectedGroupingAttributeViewModel;
        /// <summary>
        /// The view edits this collection, and its CollectionChanged handler is moved whenever the
        /// instance is replaced.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Category> _SelectedMeasurementGroups;

#endregion

#region Constructors and Destructors

        public MeasurementGroupingViewModel(SearchCriteriaSettings model, IPageSelectionService pageSelectionService, ICategorySelectionService categorySelectionService, AttributeDefinitionViewModel[] attributeDefinitionViewModels)
            : base(model)
        {
            // Both services are required because the constructor subscribes to them and Load
            // queries them at once.
            _PageSelectionService = pageSelectionService ?? throw new ArgumentNullException("pageSelectionService");
            _CategorySelectionService = categorySelectionService ?? throw new ArgumentNullException("categorySelectionService");
            // Both subscriptions rebuild the group lists; the page service handler reacts to any
            // property change on that service, not only to a change of the selected page.
            _PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;
            _CategorySelectionService.AvailableCategoriesChanged += CategorySelectionService_AvailableCategoriesChanged;
            _AvailableGroupingAttributeDefinitionViewModels = attributeDefinitionViewModels;

            // The view sorts by entity type descending, then by name ascending, without reordering
            // the underlying array.
            AvailableAttributeDefinitionsView = new System.Windows.Data.ListCollectionView(attributeDefinitionViewModels);
            AvailableAttributeDefinitionsView.SortDescriptions.Add(new SortDescription("EntityType", ListSortDirection.Descending));
            AvailableAttributeDefinitionsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            // Must follow the service assignments, because Load calls UpdateMeasurementGroups,
            // which queries both services.
            Load(Model);
        }

#endregion

#region Properties

        public System.ComponentModel.ICollectionView AvailableAttributeDefinitionsView { get; }

        /// <summary>
        /// Yields every value of the enumeration on each read.
        /// </summary>
        public IEnumerable<DateTimeRange.DateTimeRangeType> AvailableGroupingDateIntervals => Enum.GetValues(typeof(DateTimeRange.DateTimeRangeType)).OfType<DateTimeRange.DateTimeRangeType>();

        public bool CanShowMeasurementGroups
        {
            // True only when the flag is set, a group type other than None is chosen and the group
            // list is neither null nor empty.
            get => _CanShowMeasurementGroups && IsGroupingData && !MeasurementGroups.IsNullOrEmpty();

            set => Set(ref _CanShowMeasurementGroups, value);
        }

        private DateTimeRange GroupByTimeSpan => Model.GroupByTimeSpan;

        public bool IsGroupingAttributeDateTime => SelectedGroupingAttribute != null && SelectedGroupingAttribute.IsDateAttribute;

        public bool IsGroupingData => Model.GroupType != MeasurementCriteriaGroupType.None;

        public IEnumerable<Category> MeasurementGroups
        {
            get => _MeasurementGroups;

            private set
            {
                // Static Equals relies on the instances' own equality, so the new empty array that
                // UpdateMeasurementGroups creates on each call counts as a change.
                if (Equals(value, _MeasurementGroups))
                {
                    return;
                }

                _MeasurementGroups = value;
                RaisePropertyChanged(nameof(MeasurementGroups));
                // CanShowMeasurementGroups reads this list, so its binding must be refreshed too.
                RaisePropertyChanged(nameof(CanShowMeasurementGroups));
            }
        }

        public MeasurementCriteriaGroupType SelectedGroupType
        {
            get => Model.GroupType;

            set
            {
                if (value == Model.GroupType)
                {
                    return;
                }

                // The model is updated before a default attribute is chosen, so IsGroupingData,
                // which that attribute's setter raises, already reflects the new type.
                Model.GroupType = value;

                // Turning grouping on without an attribute picks the first available one. With an
                // empty list the default is null, which equals the current value, so the attribute
                // setter returns at once.
                if (value != MeasurementCriteriaGroupType.None && SelectedGroupingAttribute == null)
                {
                    SelectedGroupingAttribute = GetDefaultAttributeDefinition();
                }

                RaisePropertyChanged(nameof(SelectedGroupType));

                RaisePropertyChanged(nameof(IsGroupingData));
                RaisePropertyChanged(nameof(CanShowMeasurementGroups));
                RaisePropertyChanged(nameof(SelectedGroupTypeDisplayName));
                RaisePropertyChanged(nameof(SelectedGroupTypeTooltip));

                RaiseModelChanged();
            }
        }

        public string SelectedGroupTypeDisplayName
        {
            get
            {
                // Maps each group type to a localized short name from the view's resources; a
                // value not listed here gives an empty string.
                switch (SelectedGroupType)
                {
                    case MeasurementCriteriaGroupType.None:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.None.ShortName");
                    case MeasurementCriteriaGroupType.Grouped:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.Grouped.ShortName");
                    case MeasurementCriteriaGroupType.Separated:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.Separated.ShortName");
                    case MeasurementCriteriaGroupType.SeparatedNoGaps:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.SeparatedNoGaps.ShortName");
                    default:
                        return string.Empty;
                }
            }
        }

        public string SelectedGroupTypeTooltip
        {
            get
            {
                // Same mapping as the display name, but it uses the Tooltip resource keys.
                switch (SelectedGroupType)
                {
                    case MeasurementCriteriaGroupType.None:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.None.Tooltip");
                    case MeasurementCriteriaGroupType.Grouped:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.Grouped.Tooltip");
                    case MeasurementCriteriaGroupType.Separated:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.Separated.Tooltip");
                    case MeasurementCriteriaGroupType.SeparatedNoGaps:
                        return ResourceHelper.Get<Views.MeasurementGroupingView>("GroupType.SeparatedNoGaps.Tooltip");
                    default:
                        return string.Empty;
                }
            }
        }

        public AttributeDefinitionViewModel SelectedGroupingAttribute
        {
            get => _SelectedGroupingAttributeViewModel;

            set
            {
                // Set returns false when the value is unchanged, so choosing the same attribute
                // again neither touches the model nor raises events.
                if (!Set(ref _SelectedGroupingAttributeViewModel, value))
                {
                    return;
                }

                if (_SelectedGroupingAttributeViewModel != null)
                {
                    Model.GroupBy = _SelectedGroupingAttributeViewModel.Key;
                }
                else
                {
                    // Clearing the attribute also switches grouping off, because grouping needs a
                    // key. The model is written directly, so the logic in the SelectedGroupType
                    // setter does not run.
                    Model.GroupBy = null;
                    Model.GroupType = MeasurementCriteriaGroupType.None;
                }

                RaisePropertyChanged(nameof(IsGroupingAttributeDateTime));
                RaisePropertyChanged(nameof(IsGroupingData));
                RaisePropertyChanged(nameof(CanShowMeasurementGroups));
                RaiseModelChanged();
            }
        }

        public DateTimeRange.DateTimeRangeType SelectedGroupingDateInterval
        {
            // Reads through Model.GroupByTimeSpan each time, so the setter changes the model's
            // range object in place instead of replacing it.
            get => GroupByTimeSpan.Type;

            set
            {
                if (value.Equals(GroupByTimeSpan.Type))
                {
                    return;
                }

                GroupByTimeSpan.Type = value;
                RaisePropertyChanged(nameof(SelectedGroupingDateInterval));
                RaiseModelChanged();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Category> SelectedMeasurementGroups
        {
            get => _SelectedMeasurementGroups;

            private set
            {
                if (Equals(value, _SelectedMeasurementGroups))
                {
                    return;
                }

                // The handler is detached from the old collection first, so edits to a discarded
                // collection no longer reach the category service.
                if (_SelectedMeasurementGroups != null)
                {
                    _SelectedMeasurementGroups.CollectionChanged -= SelectedMeasurementGroupsOnCollectionChanged;
                }

                _SelectedMeasurementGroups = value;

                if (_SelectedMeasurementGroups != null)
                {
                    _SelectedMeasurementGroups.CollectionChanged += SelectedMeasurementGroupsOnCollectionChanged;
                }

                // Each replacement pushes its contents to the category service, so
                // UpdateMeasurementGroups writes back the selection it has just read.
                UpdateProviderFromGroupSelection();
                RaisePropertyChanged(nameof(SelectedMeasurementGroups));
            }
        }

        /// <summary>
        /// Each read creates a new RelayCommand; both commands pass their parameter to the matching
        /// property setter.
        /// </summary>
        public System.Windows.Input.ICommand SelectGroupingAttributeDefinitionCommand => new GalaSoft.MvvmLight.CommandWpf.RelayCommand<AttributeDefinitionViewModel>(ExecuteSelectGroupingAttribute);

        public System.Windows.Input.ICommand SelectDateIntervalCommand => new GalaSoft.MvvmLight.CommandWpf.RelayCommand<DateTimeRange.DateTimeRangeType>(ExecuteSelectDateInterval);

        #endregion

#region Methods

        private void CategorySelectionService_AvailableCategoriesChanged(object sender, EventArgs e)
        {
            UpdateMeasurementGroups();
        }

        private void PageSelectionService_PropertyChanged(object sender, EventArgs e)
        {
            UpdateMeasurementGroups();
        }

        private void ExecuteSelectDateInterval(DateTimeRange.DateTimeRangeType dateTimeRangeType)
        {
            SelectedGroupingDateInterval = dateTimeRangeType;
        }

        /// <summary>
        /// Calls the base cleanup first, then stops page selection changes from rebuilding the
        /// groups.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;
        }

        private void ExecuteSelectGroupingAttribute(AttributeDefinitionViewModel attribute)
        {
            SelectedGroupingAttribute = attribute;
        }

        private AttributeDefinitionViewModel GetDefaultAttributeDefinition()
        {
            // Returns null when no attributes were supplied; otherwise it returns the first array
            // element, whatever the view's sort order.
            if (_AvailableGroupingAttributeDefinitionViewModels.IsNullOrEmpty())
            {
                return null;
            }

            return _AvailableGroupingAttributeDefinitionViewModels[0];
        }

        private void Load(SearchCriteriaSettings model)
        {
            // Writes the field directly, so loading neither writes Model.GroupBy back nor raises
            // events for single properties; all bindings are refreshed at the end instead.
            _SelectedGroupingAttributeViewModel = _AvailableGroupingAttributeDefinitionViewModels.FirstOrDefault(d => d.Key == model.GroupBy);
            if (_SelectedGroupingAttributeViewModel == null)
            {
                if (model.GroupBy != null)
                {
                    // A stored key with no matching definition gets a view model that carries only
                    // that key, so the saved grouping stays selected.
                    _SelectedGroupingAttributeViewModel = new AttributeDefinitionViewModel(new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AttributeDefinition { Key = model.GroupBy.Value });
                }
            }

            UpdateMeasurementGroups();
            // An empty property name tells WPF bindings that any property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        private void RaiseModelChanged()
        {
            // Passes this view model as the sender of the model's change notification.
            Model.RaiseChanged(this);
        }

        private void SelectedMeasurementGroupsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateProviderFromGroupSelection();
        }

        private void UpdateMeasurementGroups()
        {
            // Without a grouping key or a page there is nothing to query, so both lists become
            // empty. The SelectedMeasurementGroups setter then pushes the empty selection to the
            // service when a page exists, and returns early when none does.
            if (Model.GroupBy == null || _PageSelectionService.SelectedPage == null)
            {
                MeasurementGroups = new Category[0];
                SelectedMeasurementGroups = new System.Collections.ObjectModel.ObservableCollection<Category>();
                return;
            }

            // The selector combines the selected page with the selected layer's ID, which is null
            // when no layer is chosen.
            var qdbSelectionRequestOptions = SearchCriteriaSelector.Create(_PageSelectionService.SelectedPage, _PageSelectionService.SelectedLayer?.ID);
            MeasurementGroups = _CategorySelectionService.GetAvailableCategories(qdbSelectionRequestOptions);
            // Copying into a new ObservableCollection gives the view a collection whose edits are
            // observed, and it always replaces the previous instance.
            SelectedMeasurementGroups = new System.Collections.ObjectModel.ObservableCollection<Category>(_CategorySelectionService.GetSelectedCategories(qdbSelectionRequestOptions));
        }

        private void UpdateProviderFromGroupSelection()
        {
            // Without a page no selector can be built, so the selection is not stored.
            if (_PageSelectionService.SelectedPage == null)
            {
                return;
            }

            var qdbSelectionRequestOptions = _PageSelectionService.CreateSearchCriteriaSelector();
            // ToArray sends a snapshot, so later edits to the collection need another call, which
            // CollectionChanged triggers.
            _CategorySelectionService.SetSelectedCategories(qdbSelectionRequestOptions, SelectedMeasurementGroups.ToArray());
        }

#endregion
    }
}
