/*
 * Edits a single filter condition held in Model: the user picks an attribute or field definition,
 * an operation and a value (free text, an absolute date or a relative date), and each edit is
 * written back into Model. The constructors run Load, which detaches the internal PropertyChanged
 * handler while it copies the model into properties and attaches it again afterwards. After that,
 * a change to the definition, operation, value, date, relative date or AMS mode calls Save, which
 * updates or replaces Model, adjusts the operation to fit the value and raises Changed. Sample
 * values are fetched on a worker task, either from the sample value service or from catalog
 * entries, and shown in a sorted, text-filterable view; checking samples rewrites Value, and
 * typing Value checks matching samples. When conditions must be unique, the selected definition is
 * taken out of the shared definitions collection and put back when it is deselected or on Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps.CaptionPlaceholders;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Implements IDataErrorInfo so that WPF bindings can show validation messages. Only the
    /// indexer does any work, and it checks only Value.
    /// </summary>
    public class FilterConditionViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Shared definitions list. When _ConditionsMustBeUnique is set, this instance removes its
        /// selected definition from the list and adds it back later, so every condition editor
        /// using the same list sees only definitions that are still free.
        /// </summary>
        private readonly ObservableCollection<ConditionDefinitionViewModel> _AvailableConditionDefinitions;
        /// <summary>
        /// Catalogs passed in directly. They are used only when no inspection plan model is set;
        /// see the Catalogs property.
        /// </summary>
        private readonly CatalogCollection _Catalogs;
        private readonly AttributeDefinition[] _CatalogAttributes;

        /// <summary>
        /// Offset is stored negated: the UI shows RelativeDateTimeOffset = -Offset, so the initial
        /// Offset of -2 appears as 2, which matches the 2 that ResetValue writes back.
        /// </summary>
        private readonly DateTimeRelative _DateTimeRelative = new DateTimeRelative {Offset = -2, Interval = RelativeDateTime.DefaultInterval };

        private readonly IAbstractInspectionPlanModel _InspectionPlanModel;
        private readonly ISampleValueService _SampleValueService;
        private readonly ISampleValueSortInfo _SampleValueSortInfo;
        /// <summary>
        /// True: Save builds a new description object for every definition change. False: Save
        /// edits the existing Model in place and throws if its type does not match the selected
        /// definition.
        /// </summary>
        private readonly bool _CanReplaceModel;
        /// <summary>
        /// Controls whether UpdateAvailableDefinitions moves definitions in and out of the shared
        /// list.
        /// </summary>
        private readonly bool _ConditionsMustBeUnique;

        /// <summary>
        /// When false, UpdateAvailableOperations offers only Equal, In and Like instead of the
        /// filtered full operation list.
        /// </summary>
        private bool _CanChangeOperation = true;
        private bool _CanSelectMultipleValues = true;

        private DateTime? _DateValue;

        private bool _IsDate;
        private bool _IsFetchingSampleValues;
        private bool _IsPinned;
        private bool _IsRelativeDateTimeEnabled;

        private AmsConfigMode _SelectedAmsConfigMode = AmsConfigMode.Overwrite;

        /// <summary>
        /// Token source of the fetch that is running. Each new fetch cancels the previous one, and
        /// the source is set back to null when a fetch finishes.
        /// </summary>
        private CancellationTokenSource _SampleValueTokenSource;

        /// <summary>
        /// Result of the last fetch. It is null before the first fetch and again after ResetValue,
        /// which the methods that read it check first.
        /// </summary>
        private IEnumerable<SampleValueViewModel> _SampleValues;

        /// <summary>
        /// View bound to the sample list. A new view is built after every fetch, so the filter has
        /// to be applied again to each new view.
        /// </summary>
        private CollectionView _SampleValuesView;

        private ConditionDefinitionViewModel _SelectedDefinitionViewModel;

        private Operation _SelectedOperation;
        /// <summary>
        /// Passed to the sample service to widen its result. For catalog attributes it skips the
        /// service and lists the whole catalog locally, and it forces ascending sorting.
        /// </summary>
        private bool _ExtendSampleValueResultLimit;
        private bool _CanExtendSampleValues = true;

        private string _Value;
        /// <summary>
        /// Last filter text, kept so that FetchSampleValuesAsync can apply it to the new view.
        /// </summary>
        private string _FilterString;
        /// <summary>
        /// Backing field for AllSamplesSelected. RefreshAllSamplesSelected writes it directly so
        /// that the setter's select-all side effects do not run.
        /// </summary>
        private bool _AllSamplesSelected;

        /// <summary>
        /// This class only ever clears this collection, after each fetch and in ResetValue.
        /// </summary>
        public BulkObservableCollection<SampleValueViewModel> SelectedSampleValues { get; } = new BulkObservableCollection<SampleValueViewModel>();

        /// <summary>
        /// Order matters here. The empty view exists before any filter is set, and the service,
        /// sort, replace and uniqueness fields are assigned before Load, because the setters Load
        /// triggers read them through UpdateAvailableDefinitions, UpdateAvailableOperations and
        /// CanShowSampleValues.
        /// </summary>
        public FilterConditionViewModel( ConditionDescription model, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes, ObservableCollection<ConditionDefinitionViewModel> availableConditionDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true )
        {
            this.SampleValuesView = new ListCollectionView(Enumerable.Empty<SampleValueViewModel>().ToList());
	        this.Model = model;
	        this._Catalogs = catalogs;
	        this._CatalogAttributes = catalogAttributes;
            _AvailableConditionDefinitions = availableConditionDefinitions;
            AvailableDefinitionsView = new ListCollectionView(availableConditionDefinitions);
            // Definitions are sorted first by Entity, descending, then by Name within each entity.
            AvailableDefinitionsView.SortDescriptions.Add(new SortDescription( "Entity", ListSortDirection.Descending ));
            AvailableDefinitionsView.SortDescriptions.Add(new SortDescription( "Name", ListSortDirection.Ascending ));

            // Groups are added only when the list mixes definition types: a list holding only
            // attribute definitions stays flat, while attributes mixed with fields are grouped by
            // Type.
            if (_AvailableConditionDefinitions.Distinct(c => c.Type).Count() > 1)
            {
                AvailableDefinitionsView.GroupDescriptions.Add(new PropertyGroupDescription( "Type" ));
            }

            _SampleValueService = sampleValueService;
            _SampleValueSortInfo = sampleValueSortInfo;
            _CanReplaceModel = canReplaceModel;
            _ConditionsMustBeUnique = conditionsMustBeUnique;

            // Keeps CanChangeDefinition current as the shared list grows and shrinks. Cleanup
            // removes this subscription.
            _AvailableConditionDefinitions.CollectionChanged += AvailableConditionDefinitionsOnCollectionChanged;

            // Load selects the model's definition. If the model has no search key, nothing gets
            // selected, and SelectValidDefinition then falls back to the first definition by name.
            Load( Model );

            SelectValidDefinition();
        }

        /// <summary>
        /// _InspectionPlanModel is assigned only after the chained constructor returns. During the
        /// first Load, Catalogs and CatalogAttributes therefore come from the values passed down,
        /// which are the same objects. Later CatalogsChanged events run Load again.
        /// </summary>
        public FilterConditionViewModel(ConditionDescription model, IAbstractInspectionPlanModel inspectionPlanModel, ObservableCollection<ConditionDefinitionViewModel> availableAttributeDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, inspectionPlanModel.Catalogs, inspectionPlanModel.Configuration.CatalogAttributes, availableAttributeDefinitions, sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
            _InspectionPlanModel = inspectionPlanModel;
            _InspectionPlanModel.CatalogsChanged += this.InspectionPlanModel_CatalogsChanged;
        }

        /// <summary>
        /// Wraps each definition/entity pair in a new AttributeConditionDefinitionViewModel. The
        /// resulting collection belongs to this instance alone, so removing definitions for
        /// uniqueness does not affect other editors.
        /// </summary>
        public FilterConditionViewModel(ConditionDescription model, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes, IDictionary<AbstractAttributeDefinition, Entity> availableAttributeDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, catalogs, catalogAttributes, new ObservableCollection<ConditionDefinitionViewModel>(availableAttributeDefinitions.Select(kvp => new AttributeConditionDefinitionViewModel(kvp.Key, kvp.Value))), sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
        }

        public FilterConditionViewModel(ConditionDescription model, IAbstractInspectionPlanModel inspectionPlanModel, IDictionary<AbstractAttributeDefinition, Entity> availableAttributeDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, inspectionPlanModel.Catalogs, inspectionPlanModel.Configuration.CatalogAttributes, availableAttributeDefinitions, sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
            _InspectionPlanModel = inspectionPlanModel;
            _InspectionPlanModel.CatalogsChanged += this.InspectionPlanModel_CatalogsChanged;
        }

        /// <summary>
        /// After the normal load, switches to the attribute with this key unless it is already
        /// selected. If no attribute has the key, the earlier choice stays. A switch runs the full
        /// selection path: the value is reset and, because the save handler is already attached,
        /// the new definition is written into Model.
        /// </summary>
        public FilterConditionViewModel(  ConditionDescription model, ushort key, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes, ObservableCollection<ConditionDefinitionViewModel> availableAttributeDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, catalogs, catalogAttributes, availableAttributeDefinitions, sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
            if (( SelectedDefinitionViewModel as AttributeConditionDefinitionViewModel )?.Key == key)
            {
                return;
            }

            var preferred = availableAttributeDefinitions.OfType<AttributeConditionDefinitionViewModel>().FirstOrDefault( a => a.Key == key );

            if (preferred != null)
            {
                SelectedDefinitionViewModel = preferred;
            }
        }

        /// <summary>
        /// Same as the key constructor, but matches field definitions by field name. A switch
        /// likewise resets the value and saves into Model.
        /// </summary>
        public FilterConditionViewModel( ConditionDescription model, string fieldName, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes, ObservableCollection<ConditionDefinitionViewModel> availableAttributeDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, catalogs, catalogAttributes, availableAttributeDefinitions, sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
            if (( SelectedDefinitionViewModel as FieldConditionDefinitionViewModel )?.Definition.FieldName == fieldName)
            {
                return;
            }

            var preferred = availableAttributeDefinitions.OfType<FieldConditionDefinitionViewModel>().FirstOrDefault( a => a.Definition.FieldName == fieldName );

            if (preferred != null)
            {
                SelectedDefinitionViewModel = preferred;
            }
        }

        /// <summary>
        /// Key-preferring constructor for an inspection plan model. It subscribes to
        /// CatalogsChanged after the chained constructors have finished.
        /// </summary>
        public FilterConditionViewModel( ConditionDescription model, ushort key, IAbstractInspectionPlanModel inspectionPlanModel, ObservableCollection<ConditionDefinitionViewModel> availableConditionDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool canReplaceModel = false, bool conditionsMustBeUnique = true ) : this( model, key, inspectionPlanModel.Catalogs, inspectionPlanModel.Configuration.CatalogAttributes, availableConditionDefinitions, sampleValueService, sampleValueSortInfo, canReplaceModel, conditionsMustBeUnique )
        {
            _InspectionPlanModel = inspectionPlanModel;
            _InspectionPlanModel.CatalogsChanged += this.InspectionPlanModel_CatalogsChanged;
        }

        /// <summary>
        /// Raised at the end of every Save and by RaiseChanged.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        /// <summary>
        /// Each getter returns a new RelayCommand. The string argument becomes the sample filter
        /// text, and null removes the filter.
        /// </summary>
        public ICommand FilterSampleValuesCommand
        {
            get { return new RelayCommand<string>( ExecuteFilterEntries ); }
        }
        public ICommand SelectConditionDefinitionCommand
        {
            get { return new RelayCommand<ConditionDefinitionViewModel>( ExecuteSelectDefinitionCommand ); }
        }

        public ICommand SelectOperationCommand
        {
            get { return new RelayCommand<Operation>( ExecuteSelectCommand ); }
        }

        /// <summary>
        /// The bool argument sets ExtendSampleValueResultLimit before fetching, so a single command
        /// serves both the normal button and the extended button.
        /// </summary>
        public ICommand FetchSampleValuesCommand
        {
            get { return new RelayCommand<bool>( ExecuteFetchSampleValues ); }
        }

        /// <summary>
        /// Rebuilds Value from the sample values that are currently checked.
        /// </summary>
        public ICommand UpdateSampleValuePreviewCommand
        {
            get { return new RelayCommand( this.ExecuteUpdateSampleValuePreview ); }
        }

        public ConditionDescription Model { get; private set; }

        public ICollectionView AvailableDefinitionsView { get; }

        public IEnumerable<TimeSpanInterval> AvailableDateTimeRanges
        {
            // Builds a new list on each read, holding every TimeSpanInterval except Unknown.
            get
            {
                var list = Enum.GetValues( typeof( TimeSpanInterval ) ).OfType<TimeSpanInterval>().ToList();
                list.Remove( TimeSpanInterval.Unknown );
                return list;
            }
        }

        /// <summary>
        /// UpdateAvailableOperations replaces this with a new collection rather than editing it. It
        /// stays null until that method runs for the first time.
        /// </summary>
        public ObservableCollection<Operation> AvailableOperations { get; private set; }

        public bool CanSelectMultipleValues
        {
            get { return _CanSelectMultipleValues; }
            set { Set("CanSelectMultipleValues", ref _CanSelectMultipleValues, value); }
        }

        public bool CanChangeDefinition
        {
            // False while pinned or once the shared list is empty. With uniqueness on, the list
            // can become empty just because other editors have taken every definition.
            get { return !IsPinned && !_AvailableConditionDefinitions.IsNullOrEmpty(); }
        }

        public bool CanChangeOperation
        {
            get { return _CanChangeOperation; }
            set
            {
                if (Set("CanChangeOperation", ref _CanChangeOperation, value))
                {
                    UpdateAvailableOperations( _SelectedDefinitionViewModel );
                }
            }
        }

        public bool CanShowSampleValues
        {
            get
            {
                // A service, or a catalog attribute in Model that can be listed locally, is
                // required. Dates never show samples, and neither do special operations, which
                // need no value. The catalog test reads Model's definition, not the selected view
                // model.
                return ( _SampleValueService != null || ( Model as AttributeConditionDescription )?.Definition is CatalogAttributeDefinition )
                    && !_IsDate
                    && IsValueRequired;
            }
        }

        public bool CanExtendSampleValues
        {
            get { return _CanExtendSampleValues; }
            set
            {
                // Raises the properties whose getters read CanExtendSampleValues.
                if (Set( "CanExtendSampleValues", ref _CanExtendSampleValues, value ))
                {
                    RaisePropertyChanged( nameof( ExtendSampleValueResultLimit ) );
                    RaisePropertyChanged( nameof( CanShowExtendSampleValuesTip ) );
                }
            }
        }
        public bool CanShowExtendSampleValuesTip
        {
            // The tip appears only while extending is possible but not active, and never for
            // catalog attributes, which are listed in full anyway.
            get { return CanExtendSampleValues && !ExtendSampleValueResultLimit && !SelectedDefinitionViewModel.IsCatalogueAttribute; }
        }

        public DateTime? DateValue
        {
            get { return _DateValue; }
            set
            {
                // DateTime equality compares ticks and ignores Kind, so a value that differs only
                // in Kind counts as unchanged and is not stored.
                if (Equals( value, _DateValue ))
                {
                    return;
                }

                if (value != null)
                {
                    // SpecifyKind only relabels the value and does not convert it: a time of 10:00
                    // stays 10:00, now marked as Local.
                    value = DateTime.SpecifyKind( value.Value, DateTimeKind.Local );
                }

                _DateValue = value;

                RaisePropertyChanged( "DateValue" );
            }
        }

        public bool HasSampleValues
        {
            get { return SampleValues != null && SampleValues.Any(); }
        }

        public bool IsAms
        {
            // Load sets AmsPageDescription only for AmsAttributeConditionDescription models. An
            // AMS condition also rules out field definitions in UpdateFieldDefinition.
            get { return AmsPageDescription != null; }
        }

        public bool IsDate
        {
            get { return _IsDate; }
            private set
            {
                if (!Set( "IsDate", ref _IsDate, value ))
                {
                    return;
                }

                // Date definitions never show samples, so CanShowSampleValues changes together
                // with this flag.
                RaisePropertyChanged( "CanShowSampleValues" );
            }
        }

        public bool IsFetchingSampleValues
        {
            get { return _IsFetchingSampleValues; }
            private set { Set( "IsFetchingSampleValues", ref _IsFetchingSampleValues, value ); }
        }

        public bool IsOverwriting
        {
            get { return SelectedAmsConfigMode == AmsConfigMode.Overwrite; }
        }

        /// <summary>
        /// The notification for CanChangeDefinition fires on every assignment, even when the pin
        /// state stays the same.
        /// </summary>
        public bool IsPinned
        {
            get { return _IsPinned; }

            set
            {
                Set( "IsPinned", ref _IsPinned, value );
                RaisePropertyChanged( "CanChangeDefinition" );
            }
        }

        public bool IsRelativeDateTimeEnabled
        {
            get { return _IsRelativeDateTimeEnabled; }
            // Changing this rebuilds the operation list, because After and Before are offered only
            // for dates while this is true.
            set
            {
                if (!Set( "IsRelativeDateTimeEnabled", ref _IsRelativeDateTimeEnabled, value ))
                {
                    return;
                }

                UpdateAvailableOperations( _SelectedDefinitionViewModel );
            }
        }

        public bool IsShowingSampleValues
        {
            // Write-only trigger, for example for a drop-down that opens. True starts a fetch;
            // false is ignored.
            set
            {
                if (!value)
                {
                    return;
                }

                FetchSampleValuesAsync();
            }
        }

        public bool IsValueRequired
        {
            // Special operations, as reported by IsSpecialOperation, take no value. This makes
            // them hide samples too.
            get { return !SelectedOperation.IsSpecialOperation(); }
        }

        /// <summary>
        /// Exposed as a positive number and stored negated: setting 3 stores Offset = -3. Load
        /// reverses the same negation when it reads a saved relative date.
        /// </summary>
        public int RelativeDateTimeOffset
        {
            get { return -_DateTimeRelative.Offset; }
            set
            {
                if (value.Equals( -_DateTimeRelative.Offset ))
                {
                    return;
                }

                _DateTimeRelative.Offset = -value;

                RaisePropertyChanged( "RelativeDateTimeOffset" );
            }
        }

        public IEnumerable<SampleValueViewModel> SampleValues
        {
            get { return _SampleValues; }
            private set
            {
                if (!Set( "SampleValues", ref _SampleValues, value ))
                {
                    return;
                }

                // HasSampleValues is derived from SampleValues, so it is raised with it.
                RaisePropertyChanged( "HasSampleValues" );
            }
        }

        public CollectionView SampleValuesView
        {
            get { return _SampleValuesView; }
            private set { Set( "SampleValuesView", ref _SampleValuesView, value ); }
        }

        public AmsConfigMode SelectedAmsConfigMode
        {
            get { return _SelectedAmsConfigMode; }
            set
            {
                Set( "SelectedAmsConfigMode", ref _SelectedAmsConfigMode, value );
                // IsOverwriting is derived from the mode. It is raised on every assignment, even
                // when Set reports no change.
                RaisePropertyChanged( "IsOverwriting" );
            }
        }

        public ConditionDefinitionViewModel SelectedDefinitionViewModel
        {
            get { return _SelectedDefinitionViewModel; }
            set
            {
                // Keeps the old selection so that UpdateAvailableDefinitions can put it back into
                // the shared list.
                var selection = _SelectedDefinitionViewModel;

                // Definitions count as equal by SearchKey, so assigning a different instance of
                // the same definition does nothing.
                if (selection != null && value != null && selection.SearchKey == value.SearchKey) { return; }

                if (value != null && !_AvailableConditionDefinitions.IsNullOrEmpty())
                {
                    // Swaps the incoming object for the list's own instance with the same
                    // SearchKey. This lets the later Remove from the shared list find it.
                    value = _AvailableConditionDefinitions.FirstOrDefault( v => v.SearchKey == value.SearchKey ) ?? value;
                }

                if (!Set( "SelectedDefinitionViewModel", ref _SelectedDefinitionViewModel, value ))
                {
                    return;
                }

                // The steps run in this order: return the old definition and take the new one,
                // clear the value, work out IsDate, then rebuild the operations. The operation
                // list needs the updated IsDate to decide on After and Before.
                UpdateAvailableDefinitions( selection, _SelectedDefinitionViewModel );
                ResetValue();
                AnalyzeAttributeDefinition();
                UpdateAvailableOperations( _SelectedDefinitionViewModel );

                RaisePropertyChanged( "CanShowSampleValues" );
            }
        }

        public Operation SelectedOperation
        {
            get { return _SelectedOperation; }
            private set
            {
                // Private because operations change only through SelectOperationCommand, Load,
                // Save and the fallback in UpdateAvailableOperations.
                if (!Set( "SelectedOperation", ref _SelectedOperation, value ))
                {
                    return;
                }

                RaisePropertyChanged( "IsValueRequired" );
                RaisePropertyChanged( "CanShowSampleValues" );
            }
        }

        public bool ExtendSampleValueResultLimit
        {
            get { return _ExtendSampleValueResultLimit; }
            private set
            {
                // Raises the three visibility properties that read this flag.
                if (!Set( "ExtendSampleValueResultLimit", ref _ExtendSampleValueResultLimit, value ))
                {
                    return;
                }

                RaisePropertyChanged( "IsExtendButtonVisible" );
                RaisePropertyChanged( "IsSimpleButtonVisible" );
                RaisePropertyChanged( "CanShowExtendSampleValuesTip" );
            }
        }

        public bool IsExtendButtonVisible
        {
            // Shows the extend button only when a service exists that can return a larger result.
            // The simple button, below, appears once extended so the user can go back.
            get { return CanExtendSampleValues && !ExtendSampleValueResultLimit && _SampleValueService != null; }
        }

        public bool IsSimpleButtonVisible
        {
            get { return CanExtendSampleValues && ExtendSampleValueResultLimit; }
        }

        public TimeSpanInterval SelectedTimeSpanInterval
        {
            // The interval lives in _DateTimeRelative, the same object SetConditionValue
            // serializes for After and Before.
            get { return _DateTimeRelative.Interval; }
            set
            {
                if (value.Equals( _DateTimeRelative.Interval ))
                {
                    return;
                }

                _DateTimeRelative.Interval = value;

                RaisePropertyChanged( "SelectedTimeSpanInterval" );
            }
        }

        public string Value
        {
            get { return _Value; }
            set
            {
                // Text is ignored while a date definition is selected; dates go through DateValue
                // instead.
                if (IsDate || value == _Value)
                {
                    return;
                }

                // Empty input is stored as null, so null and the empty string are the same value,
                // and comparisons against null hold for both.
                _Value =  string.IsNullOrEmpty( value ) ? null : value;
                // Checks the sample values that match the new text. This only adds checks and
                // never clears existing ones.
                ProcessValueString();

                RaisePropertyChanged( "Value" );
            }
        }

        public bool AllSamplesSelected
        {
            get { return _AllSamplesSelected; }
            set
            {
                // The setter is refreshed by RefreshAllSamplesSelected. In single-selection mode
                // the flag changes, but no sample entries are touched.
                if (Set(() => this.AllSamplesSelected, ref _AllSamplesSelected, value))
                {
                    if (!this.CanSelectMultipleValues)
                    {
                        return;
                    }

                    // Sets every sample the same way, then rebuilds Value from them. With multiple
                    // samples, checking all appends each display name to Value.
                    _SampleValues.ForEach(entry => entry.IsSelected = value);
                    this.ExecuteUpdateSampleValuePreview();
                }
            }
        }

        /// <summary>
        /// Prefers the inspection plan model's current catalogs, so that catalog descriptions
        /// follow CatalogsChanged. Otherwise the constructor's values are used.
        /// </summary>
        public CatalogCollection Catalogs => _InspectionPlanModel?.Catalogs ?? _Catalogs;
        public AttributeDefinition[] CatalogAttributes => _InspectionPlanModel?.Configuration.CatalogAttributes ?? _CatalogAttributes;

        public AttributeConditionDescription AmsPageDescription { get; set; }

        /// <summary>
        /// For a date definition, a set DateValue is enough. Otherwise Value must be non-empty,
        /// which after normalization means non-null.
        /// </summary>
        public bool HasValidContent
        {
            get { return ( IsDate && DateValue.HasValue ) || string.IsNullOrEmpty( Value ) == false; }
        }

        private void RefreshAllSamplesSelected()
        {
            // All returns true for an empty list, so a fetch that returned no samples reports
            // every sample as selected.
            this._AllSamplesSelected = this._SampleValues != null && this._SampleValues.All(s => s.IsSelected);
            RaisePropertyChanged(() => this.AllSamplesSelected);
        }

        /// <summary>
        /// Puts the selected definition back into the shared list, when uniqueness applies, and
        /// detaches from the list and the plan model. Running it twice would add the definition to
        /// the list twice.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _AvailableConditionDefinitions.CollectionChanged -= AvailableConditionDefinitionsOnCollectionChanged;

            UpdateAvailableDefinitions( _SelectedDefinitionViewModel, null );

            if (_InspectionPlanModel != null)
            {
                _InspectionPlanModel.CatalogsChanged -= this.InspectionPlanModel_CatalogsChanged;
            }
        }

        /// <summary>
        /// Never returns a null array. The split error, if there is one, is passed back instead of
        /// being thrown.
        /// </summary>
        private Exception TryParseValueString( out string[] strings )
        {
            var result = ConditionDescription.SplitConditionValueString(Value);

            strings = result.Strings ?? new string[0];

            return result.Error;
        }

        /// <summary>
        /// Translates Value parts given as catalog entry descriptions into entry keys. Callers test
        /// IsCatalogueAttribute first, because any other selection throws here.
        /// </summary>
        private Exception TryParseValueStringToCatalogKeys( out short[] keys, bool stopOnFirstError = false )
        {
            var value = _Value;

            Guid? catalog;
            if ((catalog = ( _SelectedDefinitionViewModel as AttributeConditionDefinitionViewModel )?.Definition is CatalogAttributeDefinition definition ? definition.Catalog : (Guid?) null) == null)
            {
                throw new ArgumentException("Tried to parse catalog entry keys for a non-catalog condition");
            }

            // A missing catalog gives null here. The description map then stays empty, and every
            // part is reported as unknown.
            var catalogEntries = Catalogs[catalog.Value];
            var catalogAttributes = CatalogAttributes;

            var result = ConditionDescription.SplitConditionValueString(value);

            var entries = result.Strings ?? new string[0];

            var descriptionsToEntries = new Dictionary<string, CatalogEntry>();

            if (catalogEntries != null)
            {
                foreach (var e in catalogEntries.CatalogEntries)
                {
                    // Only the first entry is kept for a description that occurs more than once,
                    // and matching is exact and case-sensitive. For example, if two entries share
                    // one description, the earlier one's key is used.
                    var desc = e.GetDescription(catalogAttributes);

                    if (!descriptionsToEntries.ContainsKey(desc))
                    {
                        descriptionsToEntries.Add(desc, e);
                    }
                }
            }

            var keyList = new List<short>();
            var unknownEntries = new List<string>();
            foreach (var description in entries)
            {
                if (descriptionsToEntries.TryGetValue(description, out var entry))
                {
                    keyList.Add(entry.Key);
                }
                else
                {
                    unknownEntries.Add(description);

                    // With stopOnFirstError, the keys hold only the matches found before the first
                    // unknown part.
                    if (stopOnFirstError)
                    {
                        break;
                    }
                }
            }

            keys = keyList.ToArray();

            Exception resultError = null;

            // Errors are ranked: a split error wins, then a single unknown part, then a list. For
            // example, parts A, X and Y where X and Y are unknown give keys for A and an error
            // naming 'X', 'Y'.
            if (result.Error != null)
            {
                resultError = result.Error;
            }
            else if (unknownEntries.Count == 1)
            {
                resultError = new ArgumentException(ResourceHelper.Format<FilterConditionViewModel>("UnknownCatalogEntry", unknownEntries.First()));
            }
            else if (unknownEntries.Count > 1)
            {
                var entryName = string.Join(", ", unknownEntries.Select(p => "'" + p + "'"));

                resultError = new ArgumentException(ResourceHelper.Format<FilterConditionViewModel>("UnknownCatalogEntries", entryName));
            }

            return resultError;
        }

        /// <summary>
        /// Sets IsDate from the selected definition. Leaving a date definition also sets DateValue
        /// to the current time, which raises DateValue and so saves through the handler.
        /// </summary>
        private void AnalyzeAttributeDefinition()
        {
            if (SelectedDefinitionViewModel != null && SelectedDefinitionViewModel.IsDate)
            {
                IsDate = true;
            }
            else
            {
                if (IsDate)
                {
                    IsDate = false;
                    DateValue = DateTime.Now;
                }
            }
        }

        private void AvailableConditionDefinitionsOnCollectionChanged( object sender,
                                                                       NotifyCollectionChangedEventArgs
                                                                           notifyCollectionChangedEventArgs )
        {
            RaisePropertyChanged( "CanChangeDefinition" );
        }

        /// <summary>
        /// async void, so the fetch returns at once and finishes later. Each new fetch cancels the
        /// last one; a null definition ends it after that cancel, with no new fetch.
        /// </summary>
        private async void FetchSampleValuesAsync()
        {
            _SampleValueTokenSource?.Cancel();

            if (_SelectedDefinitionViewModel == null)
            {
                return;
            }

            _SampleValueTokenSource = new CancellationTokenSource();
            var cancellationToken = _SampleValueTokenSource.Token;
            IsFetchingSampleValues = true;

            try
            {
                // The token only stops the task from starting; once the delegate is running it is
                // not observed. A cancelled fetch that never started therefore keeps the previous
                // SampleValues. The await resumes on the captured UI context, so the property
                // updates below run on the UI thread.
                SampleValues = await Task.Run( () => GetSampleValueViewModelsAsync((SelectedDefinitionViewModel as AttributeConditionDefinitionViewModel)?.Definition), cancellationToken );
                this.SelectedSampleValues.Clear();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _SampleValueTokenSource = null;
            }

            // A null result from the catalog path becomes an empty view. The saved filter text is
            // applied to the new view, and Value's checks are restored.
            SampleValuesView = CreateSampleValuesView(SampleValues ?? Enumerable.Empty<SampleValueViewModel>());
            SetSampleValuesFilter( _FilterString );

            ProcessValueString();

            IsFetchingSampleValues = false;
            RefreshAllSamplesSelected();
        }

        /// <summary>
        /// Sorting applies only to attribute definitions. Catalog samples sort by entry
        /// description; for the rest, a null property path sorts the items themselves.
        /// </summary>
        private ListCollectionView CreateSampleValuesView( IEnumerable<SampleValueViewModel> sampleValues )
        {
            var view = new ListCollectionView( sampleValues.ToList() );

            if (!(SelectedDefinitionViewModel is AttributeConditionDefinitionViewModel avm))
            {
                return view;
            }

            string propertyPath = SelectedDefinitionViewModel.IsCatalogueAttribute ? "SampleValue.CatalogEntryDescription" : null;

            // The extended result is always sorted ascending. Otherwise the per-attribute mode
            // from the sort info is used, and any mode other than Ascending or Descending keeps
            // the service's order.
            if (ExtendSampleValueResultLimit)
            {
                view.SortDescriptions.Add( new SortDescription( propertyPath, ListSortDirection.Ascending ) );
            }
            else if (_SampleValueSortInfo != null)
            {
                switch (_SampleValueSortInfo.GetSampleValuesSortMode( avm.Key ))
                {
                    case SampleValuesSortMode.Ascending:
                        view.SortDescriptions.Add( new SortDescription( propertyPath, ListSortDirection.Ascending ) );
                        break;
                    case SampleValuesSortMode.Descending:
                        view.SortDescriptions.Add( new SortDescription( propertyPath, ListSortDirection.Descending ) );
                        break;
                }
            }

            return view;
        }

        private void ExecuteFilterEntries( string filterString = null )
        {
            _FilterString = filterString;
            SetSampleValuesFilter(_FilterString);
        }

        private void SetSampleValuesFilter( string filterString )
        {
            // Case-insensitive substring match on DisplayName; null removes filtering.
            if (filterString != null)
            {
                _SampleValuesView.Filter = vm => ( (SampleValueViewModel) vm ).DisplayName.ContainsIgnoreCase(filterString);
            }
            else
            {
                _SampleValuesView.Filter = null;
            }
        }

        private void ExecuteSelectDefinitionCommand( ConditionDefinitionViewModel vm )
        {
            if (vm == null)
            {
                return;
            }

            SelectedDefinitionViewModel = vm;
        }

        private void ExecuteSelectCommand( Operation op )
        {
            SelectedOperation = op;
        }

        private void ExecuteFetchSampleValues( bool extendSampleValueResultLimit )
        {
            // The flag is set before the fetch because both the fetch and the sort in
            // CreateSampleValuesView read it.
            ExtendSampleValueResultLimit = extendSampleValueResultLimit;
            FetchSampleValuesAsync();
        }

        private void ExecuteUpdateSampleValuePreview()
        {
            // Single-selection mode: Value becomes the display name of the first checked sample.
            // With nothing checked it becomes the empty string, which the setter stores as null.
            if (!this.CanSelectMultipleValues)
            {
                Value = this._SampleValues.FirstOrDefault(value => value.IsSelected)?.DisplayName  ?? string.Empty;
                RefreshAllSamplesSelected();
                return;
            }

            // Multi-selection mode works from the current parts, so typed parts that are not in
            // the sample list survive the rebuild.
            List<string> valueParts = ConditionDescription.SplitConditionValueString(this._Value ?? string.Empty).Strings?.ToList() ?? new List<string>();

            foreach (SampleValueViewModel sampleValueViewModel in this._SampleValues)
            {
                // Remove deletes only the first occurrence, and checked samples are added back at
                // the end. For example, parts [X, A] with A and B checked end as [X, A, B].
                valueParts.Remove(sampleValueViewModel.DisplayName);
                if (sampleValueViewModel.IsSelected)
                {
                    valueParts.Add(sampleValueViewModel.DisplayName);
                }
            }

            this.Value = ConditionDescription.ToString(valueParts);

            RefreshAllSamplesSelected();
        }

        /// <summary>
        /// Runs on a worker thread. Field definitions arrive here as null and give an empty result,
        /// as does any case where CanShowSampleValues is false.
        /// </summary>
        private async Task<IEnumerable<SampleValueViewModel>> GetSampleValueViewModelsAsync( AbstractAttributeDefinition definition )
        {
            var values = Enumerable.Empty<SampleValueViewModel>();

            if (definition == null || SelectedDefinitionViewModel == null || !CanShowSampleValues)
            {
                return values;
            }

            // Without a service, or with an extended catalog request, catalog attributes are
            // listed locally from every catalog entry. Without a service, non-catalog attributes
            // give an empty array.
            if (_SampleValueService == null || ( definition is CatalogAttributeDefinition && ExtendSampleValueResultLimit ))
            {
                if (!( definition is CatalogAttributeDefinition catAttrDef ))
                {
                    return values.ToArray();
                }

                var catalog = Catalogs[catAttrDef.Catalog];

                values = catalog?.CatalogEntries.Select(e => new SampleValueViewModel( new SampleValue( new CatalogEntryDescription( e, CatalogAttributes ) ) ) );

                // A missing catalog makes the result null. FetchSampleValuesAsync treats null as
                // empty.
                return values?.ToArray();
            }

            try
            {
                // Any exception from the service is caught, and the result stays empty.
                var samples = await _SampleValueService.GetSampleValuesAsync( definition, null, _ExtendSampleValueResultLimit );
                values = samples.Select( v => new SampleValueViewModel( v ) ).ToArray();
	        }
	        catch
	        {
	        }

	        return values?.ToArray();
        }

        private void Load( ConditionDescription condition )
        {
            // Detaching first stops the assignments below from calling Save halfway through a
            // load. Removing before adding at the end also keeps repeated loads from subscribing
            // twice.
            PropertyChanged -= PropertyChangedEventHandler;

            if (condition == null ||
                condition.SearchKey == null)
            {
                // A condition with no search key is cleared, and the selection is removed.
                SelectedDefinitionViewModel = null;
                ResetValue();
            }
            else
            {
                // Reuses the current selection or a list instance when possible, so the definition
                // does not change and the value is not reset for nothing.
                var preferred = GetAvailableAttributeDefinitionViewModelFor( condition );

                bool isRelativeDate = false;

                if (condition is AttributeConditionDescription acond)
                {
                    // The definition is selected before the value is restored, because selection
                    // runs ResetValue and would wipe a value loaded earlier.
                    SelectedDefinitionViewModel = preferred ?? new AttributeConditionDefinitionViewModel(acond.Definition, Entity.Value);

                    if (acond.Definition is AttributeDefinition ad)
                    {
                        if (!string.IsNullOrEmpty( acond.Value ) && ad.Type == AttributeType.DateTime)
                        {
                            // A relative date is tried first. Only when that fails is the text
                            // read as an XML date; that parse throws on malformed text, and the
                            // exception leaves Load with the save handler still detached.
                            if (DateTimeRelative.TryParse(acond.Value, out var relativeDate))
                            {
                                RelativeDateTimeOffset = -relativeDate.Offset;
                                SelectedTimeSpanInterval = relativeDate.Interval;
                                isRelativeDate = true;
                            }
                            else
                            {
                                var date = System.Xml.XmlConvert.ToDateTime( acond.Value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind );

                                // Text with no offset or zone designator parses as Unspecified and
                                // is marked Local, so it is taken as local time.
                                if (date.Kind == DateTimeKind.Unspecified)
                                {
                                    date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                                }

                                DateValue = date;
                            }
                        }
                        else
                        {
                            DateValue = null;
                            // Non-date attributes and empty date values get their text back in
                            // display form from Model, with the current catalogs.
                            Value = LoadValueString();
                        }
                    }
                    else if (acond.Definition is CatalogAttributeDefinition)
                    {
                        Value = LoadValueString();
                    }
                    else
                    {
                        throw new InvalidOperationException("Only catalog and normal attribute definitions are supported.");
                    }
                }

                if (condition is FieldConditionDescription fcond)
                {
                    // When no definition in the list matches, a new view model is created, and its
                    // display name is looked up in resources by field name.
                    SelectedDefinitionViewModel = preferred ?? new FieldConditionDefinitionViewModel(fcond.Definition, Entity.Value, ResourceHelper.Get<QdbResources>(fcond.Definition.FieldName));

                    var fdef = fcond.Definition;

                    if (!string.IsNullOrEmpty( fcond.Value ) && fdef.FieldType == FieldType.DateTime)
                    {
                        if (DateTimeRelative.TryParse(fcond.Value, out var relativeDate))
                        {
                            RelativeDateTimeOffset = -relativeDate.Offset;
                            SelectedTimeSpanInterval = relativeDate.Interval;
                            isRelativeDate = true;
                        }
                        else
                        {
                            var date = System.Xml.XmlConvert.ToDateTime( fcond.Value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind );

                            if (date.Kind == DateTimeKind.Unspecified)
                            {
                                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                            }

                            DateValue = date;
                        }
                    }
                    else
                    {
                        DateValue = null;
                        Value = LoadValueString();
                    }
                }

                // Rebuilds the editor's single Operation from the model's operation and
                // special-operation pair. Save splits it back into the two.
                var op = condition.Operation.ConvertToOperation( condition.SpecialOperation );

                // if date is relative before and after overwrite operators
                if (isRelativeDate && op == Operation.LessThan)
                {
                    op = Operation.Before;
                }

                if (isRelativeDate && op == Operation.GreaterThan)
                {
                    op = Operation.After;
                }

                // The assignment happens while the save handler is detached, so the loaded
                // operation is not auto-adjusted here.
                SelectedOperation = op;

                // AMS conditions bring their config mode and page description. Other conditions
                // are set back to Overwrite with no page, which also makes IsAms false.
                if (condition is AmsAttributeConditionDescription amsCondition)
                {
                    SelectedAmsConfigMode = amsCondition.ConfigMode;
                    AmsPageDescription = amsCondition.GetPageDescription();
                }
                else
                {
                    SelectedAmsConfigMode = AmsConfigMode.Overwrite;
                    AmsPageDescription = null;
                }
            }

            RaisePropertyChanged( "CanChangeDefinition" );
            PropertyChanged += PropertyChangedEventHandler;
        }

        /// <summary>
        /// Reads Model rather than Load's parameter. Every call to Load in this class passes Model.
        /// </summary>
        private string LoadValueString()
        {
            return ConditionDescription.ToString(Model.GetSearchPartsForDisplay(Catalogs, CatalogAttributes));
        }

        private ConditionDefinitionViewModel GetAvailableAttributeDefinitionViewModelFor( ConditionDescription condition )
        {
            // If the current selection already has the condition's search key, it is kept, so the
            // reload does not re-select and reset the value.
            if (SelectedDefinitionViewModel?.SearchKey == condition.SearchKey)
            {
                return SelectedDefinitionViewModel;
            }

            return condition == null
                ? null
                : _AvailableConditionDefinitions.FirstOrDefault(vm => vm.SearchKey == condition.SearchKey);
        }

        /// <summary>
        /// Checks the samples named by Value. Special operations and empty sample lists are
        /// skipped, and nothing is ever unchecked.
        /// </summary>
        private void ProcessValueString()
        {
            if (SelectedOperation.IsSpecialOperation())
            {
                return;
            }

            if (_SampleValues == null || _SampleValues.IsEmpty())
            {
                return;
            }

            // Catalog values are matched through entry keys, not display text, so a description
            // matches its sample even if the sample's display name differs. In single mode the
            // loop ends after the first key.
            if (SelectedDefinitionViewModel.IsCatalogueAttribute)
            {
                TryParseValueStringToCatalogKeys(out var keys);

                foreach (var key in keys)
                {
                    var viewModel = _SampleValues.FirstOrDefault(vm => vm.SampleValue.CatalogEntryDescription?.Entry.Key == key );
                    if (viewModel != null)
                    {
                        viewModel.IsSelected = true;
                    }

                    if (!CanSelectMultipleValues)
                    {
                        break;
                    }
                }

                return;
            }

            TryParseValueString(out var strings);

            var valuesToSelect = strings.ToList();

            // In single mode only the first typed part counts. For example, parts [A, B] check
            // only A.
            if (!this.CanSelectMultipleValues && valuesToSelect.Count > 0)
            {
                valuesToSelect = new[] {valuesToSelect.First()}.ToList();
            }

            foreach (var value in _SampleValues)
            {
                if (valuesToSelect.IsEmpty())
                {
                    break;
                }

                var input = value.DisplayName;

                // Each part is used once, so a display name repeated in the samples checks only
                // its first sample.
                if (valuesToSelect.Contains( input ))
                {
                    value.IsSelected = true;
                    valuesToSelect.Remove( input );
                }
            }
        }

        /// <summary>
        /// Chooses the operation from the value's shape. This can leave In, NotIn or Like selected,
        /// although UpdateAvailableOperations lists those only when CanChangeOperation is false.
        /// </summary>
        private Operation AutoDetectOperation( string value, Operation currentOperation )
        {
            if (SelectedDefinitionViewModel.IsAlphaNumeric)
            {
                if ( ConditionDescription.SplitConditionValueString( value ).Strings?.Length > 1 )
                {
                    // do not overwrite to like (we do not know about wildcard) or in (maybe user wants explicitly equal condition)
                    if ( currentOperation == Operation.Equal || currentOperation == Operation.Like )
                    {
                        return Operation.In;
                    }

                    if ( currentOperation == Operation.NotEqual )
                    {
                        return Operation.NotIn;
                    }

                    return currentOperation;
                }

                return DetectAlphaNumericConditionOperation( value, currentOperation );
            }

            // Non-alphanumeric definitions follow the same multi-part rules, but a single value
            // always collapses In and Like to Equal and NotIn to NotEqual.
            if (ConditionDescription.SplitConditionValueString( value ).Strings?.Length > 1)
            {
                if (currentOperation == Operation.Equal || currentOperation == Operation.Like)
                {
                    return Operation.In;
                }

                if (currentOperation == Operation.NotEqual)
                {
                    return Operation.NotIn;
                }

                return currentOperation;
            }

            switch (currentOperation)
            {
                case Operation.In:
                case Operation.Like:
                    currentOperation = Operation.Equal;
                    break;
                case Operation.NotIn:
                    currentOperation = Operation.NotEqual;
                    break;
            }

            return currentOperation;
        }

        /// <summary>
        /// Handles a single alphanumeric value. Empty text collapses to Equal or NotEqual. A '*' or
        /// '?' turns Equal or In into Like, while NotEqual stays. Plain text turns Like or In into
        /// Equal. For example, "ab*" under Equal becomes Like, and "ab" under Like becomes Equal.
        /// </summary>
        private static Operation DetectAlphaNumericConditionOperation( string value, Operation currentOperation )
        {
            if (String.IsNullOrEmpty( value ))
            {
                switch (currentOperation)
                {
                    case Operation.In:
                    case Operation.Like:
                        return Operation.Equal;
                    case Operation.NotIn:
                        return Operation.NotEqual;
                }

                return currentOperation;
            }

            if (value.IndexOf( "*", StringComparison.Ordinal ) >= 0 || value.IndexOf( "?", StringComparison.Ordinal ) >= 0)
            {
                if (currentOperation == Operation.Equal || currentOperation == Operation.In)
                {
                    return Operation.Like;
                }
            }
            else
            {
                switch (currentOperation)
                {
                    case Operation.In:
                    case Operation.Like:
                        return Operation.Equal;
                    case Operation.NotIn:
                        return Operation.NotEqual;
                }
            }

            return currentOperation;
        }

        private void PropertyChangedEventHandler( object sender, PropertyChangedEventArgs e )
        {
            // Only the properties that end up in Model trigger Save. Save's own change to
            // SelectedOperation leads to one nested Save, which then stops because the second
            // detection returns the same operation.
            switch (e.PropertyName)
            {

                case "SelectedDefinitionViewModel":
                case "SelectedTimeSpanInterval":
                case "RelativeDateTimeOffset":
                case "SelectedOperation":
                case "Value":
                case "DateValue":
                case "SelectedAmsConfigMode":
                    Save();
                    break;
            }
        }

        /// <summary>
        /// Each assignment below raises a save-triggering property while the handler is attached.
        /// Setting the offset to 2 stores -2, the same default as the field initializer.
        /// </summary>
        private void ResetValue()
        {
            Value = null;
            IsDate = false;
            DateValue = null;
            RelativeDateTimeOffset = 2;
            SelectedTimeSpanInterval = RelativeDateTime.DefaultInterval;
            SampleValues = null;
            this.SelectedSampleValues.Clear();
            ExtendSampleValueResultLimit = false;
        }

        /// <summary>
        /// The steps run in this order: the definition first, which may replace Model; then the
        /// value into that Model; then the operation, worked out from the new text. The operation
        /// is converted into Model's operation and special-operation pair.
        /// </summary>
        private void Save()
        {
            switch (SelectedDefinitionViewModel)
            {
                case AttributeConditionDefinitionViewModel attributeModel:
                    UpdateAttributeDefinition(attributeModel);
                    break;
                case FieldConditionDefinitionViewModel fieldModel:
                    UpdateFieldDefinition( fieldModel );
                    break;
            }

            SetConditionValue();

            SelectedOperation = AutoDetectOperation( _Value, _SelectedOperation );

            Model.Operation = _SelectedOperation.ConvertToOperation();
            Model.SpecialOperation = _SelectedOperation.ConvertToSpecialOperation();

            // The cast holds because IsAms implies Load saw an AmsAttributeConditionDescription,
            // or UpdateAttributeDefinition built one. In Ignore mode, Load copies the model back
            // into the properties.
            if (IsAms)
            {
                ( (AmsAttributeConditionDescription) Model ).ConfigMode = _SelectedAmsConfigMode;

                if (_SelectedAmsConfigMode == AmsConfigMode.Ignore || _SelectedAmsConfigMode == AmsConfigMode.Ignore)
                {
                    Load( Model );
                }
            }

            // Notifies this editor's listeners first, then the model's own listeners.
            RaiseChanged();
            Model.RaiseChanged( this );
        }

        private void SetConditionValue()
        {
            // Catalog values are stored as entry keys. For example, parts whose entries have keys
            // 3 and 7 store "3" and "7" joined by ConditionDescription.ToString, and unknown parts
            // are dropped.
            if (SelectedDefinitionViewModel.IsCatalogueAttribute)
            {
                TryParseValueStringToCatalogKeys(out var keys);

                Model.Value = ConditionDescription.ToString(keys.Select(k => k.ToString()));
                return;
            }

            if (IsDate)
            {
                // After and Before store the relative date. Other date operations store the
                // absolute DateValue, or null when there is none.
                if ( _SelectedOperation == Operation.After || _SelectedOperation == Operation.Before )
                {
                    Model.Value = ConditionDescription.ToString(_DateTimeRelative);
                    return;
                }

                Model.Value = DateValue != null ? ConditionDescription.ToString(DateValue.Value) : null;
                return;
            }

            // Plain text is stored as typed, then ConditionDescription.ConvertValue adjusts it on
            // the model.
            Model.Value = Value;
            ConditionDescription.ConvertValue(Model);
        }

        private void UpdateAttributeDefinition( AttributeConditionDefinitionViewModel attributeConditionViewModel )
        {
            // In replace mode every Save builds a new Model object, so a reference to Model taken
            // earlier stops receiving edits. The AMS variant carries the page description over.
            if (_CanReplaceModel)
            {
                if (IsAms)
                {
                    Model = new AmsAttributeConditionDescription( AmsPageDescription ) { Definition = attributeConditionViewModel.Definition };
                }
                else
                {
                    Model = new AttributeConditionDescription { Definition = attributeConditionViewModel.Definition };
                }
            }
            else
            {
                // In-place mode cannot switch between attribute and field conditions, so the type
                // must already match.
                if (!( Model is AttributeConditionDescription ))
                {
                    throw new NotSupportedException( "Attempt to assign a FieldConditionDescription to a AttributeConditionDescription" );
                }

                ( (AttributeConditionDescription) Model ).Definition = attributeConditionViewModel.Definition;
            }
        }

        private void UpdateFieldDefinition( FieldConditionDefinitionViewModel fieldConditionViewModel )
        {
            // AMS conditions accept only attribute definitions.
            if (IsAms)
            {
                throw new NotSupportedException("Using fields with AMS is currently not supported");
            }

            if (_CanReplaceModel)
            {
                Model = new FieldConditionDescription { Definition = fieldConditionViewModel.Definition };
            }
            else
            {
                if (!( Model is FieldConditionDescription ))
                {
                    throw new NotSupportedException( "Attempt to assign a AttributeConditionDescription to a FieldConditionDescription" );
                }

                ( (FieldConditionDescription) Model ).Definition = fieldConditionViewModel.Definition;
            }
        }

        /// <summary>
        /// Selects the attribute definition with this key through the normal selection path,
        /// including the value reset. If no definition has the key, nothing happens.
        /// </summary>
        public void SelectAttributeDefinition( ushort key )
        {
            var selected = _AvailableConditionDefinitions.OfType<AttributeConditionDefinitionViewModel>().FirstOrDefault( a => a.Key == key );

            if (selected != null)
            {
                SelectedDefinitionViewModel = selected;
            }
        }

        /// <summary>
        /// The field-name counterpart of SelectAttributeDefinition, with the same reset and
        /// no-match behaviour.
        /// </summary>
        public void SelectFieldDefinition( string fieldName )
        {
            var selected = _AvailableConditionDefinitions.OfType<FieldConditionDefinitionViewModel>().FirstOrDefault( a => a.Definition.FieldName == fieldName );

            if (selected != null)
            {
                SelectedDefinitionViewModel = selected;
            }
        }

        /// <summary>
        /// Fills an empty selection with the first definition by name. With uniqueness on, that
        /// definition then leaves the shared list.
        /// </summary>
        public void SelectValidDefinition()
        {
            if (SelectedDefinitionViewModel == null && !_AvailableConditionDefinitions.IsNullOrEmpty())
            {
                SelectedDefinitionViewModel = _AvailableConditionDefinitions.OrderBy(d => d.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Keeps each definition either in the shared list or selected by one editor. Remove
        /// succeeds because the setter swapped the value for the list's own instance.
        /// </summary>
        private void UpdateAvailableDefinitions( ConditionDefinitionViewModel oldValue, ConditionDefinitionViewModel newValue )
        {
            if (!_ConditionsMustBeUnique)
            {
                return;
            }

            if (oldValue != null)
            {
                _AvailableConditionDefinitions.Add( oldValue );
            }

            if (newValue != null)
            {
                _AvailableConditionDefinitions.Remove( newValue );
            }
        }

        private void UpdateAvailableOperations( ConditionDefinitionViewModel definitionViewModel )
        {
            if (_CanChangeOperation)
            {
                // Starts from every Operation value and removes the inclusive comparisons, the set
                // and pattern operations, and the relative-date operations.
                var enumOperations = Enum.GetValues( typeof( Operation ) ).OfType<Operation>();

                AvailableOperations = new ObservableCollection<Operation>( enumOperations );
                AvailableOperations.Remove( Operation.LessThanOrEqual );
                AvailableOperations.Remove( Operation.GreaterThanOrEqual );
                AvailableOperations.Remove( Operation.In );
                AvailableOperations.Remove( Operation.NotIn );
                AvailableOperations.Remove( Operation.Like );

                AvailableOperations.Remove( Operation.After );
                AvailableOperations.Remove( Operation.Before );

                // Without a definition, the fallback below is skipped, and the selected operation
                // stays as it was.
                if (definitionViewModel == null)
                {
                    return;
                }

                // Ordering comparisons are dropped for catalog and alphanumeric definitions and
                // for the attribute whose key equals SampleValueKey.Id.
                if (definitionViewModel.IsCatalogueAttribute || definitionViewModel.IsAlphaNumeric || (( definitionViewModel as AttributeConditionDefinitionViewModel )?.Key == (ushort) SampleValueKey.Id))
                {
                    AvailableOperations.Remove( Operation.LessThan );
                    AvailableOperations.Remove( Operation.GreaterThan );
                }

                if (_IsDate && _IsRelativeDateTimeEnabled)
                {
                    AvailableOperations.Add( Operation.After );
                    AvailableOperations.Add( Operation.Before );
                }
            }
            else
            {
                this.AvailableOperations = new ObservableCollection<Operation>( new[] { Operation.Equal, Operation.In, Operation.Like } );
            }

            // An operation that is no longer offered falls back: for example, LessThan after
            // switching to a catalog attribute becomes Equal, and NotIn becomes NotEqual.
            if (this.AvailableOperations.Contains( SelectedOperation ))
            {
                return;
            }

            switch (SelectedOperation)
            {
                case Operation.In:
                case Operation.Like:
                    SelectedOperation = Operation.Equal;
                    break;
                case Operation.NotIn:
                    SelectedOperation = Operation.NotEqual;
                    break;
                default:
                    SelectedOperation = Operation.Equal;
                    break;
            }
        }

        /// <summary>
        /// Reloads so that catalog-based value text is displayed again with the new catalogs.
        /// </summary>
        private void InspectionPlanModel_CatalogsChanged( object sender, EventArgs e )
        {
            Load( Model );
        }

        public void RaiseChanged()
        {
            Changed?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Key compared in UpdateAvailableOperations to remove LessThan and GreaterThan for that
        /// attribute.
        /// </summary>
        enum SampleValueKey : ushort
        {
            Id = 12005
        }

        #region Implementation of IDataErrorInfo

        /// <summary>
        /// Only Value is validated. Validation is skipped when Value is blank, when nothing is
        /// selected, or without a connected inspection plan model, so instances built from catalogs
        /// alone never report errors.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "Value")
                {
                    string error = null;

                    if (string.IsNullOrWhiteSpace(Value))
                    {
                        return null;
                    }

                    if (SelectedDefinitionViewModel is null)
                    {
                        return null;
                    }

                    if (_InspectionPlanModel is null || !_InspectionPlanModel.IsConnected)
                    {
                        return null;
                    }

                    // In single mode, more than one part is an error, even when each part is valid
                    // on its own.
                    if (this.CanSelectMultipleValues == false)
                    {
                        int numberOfValues = ConditionDescription.SplitConditionValueString(this._Value).Strings?.Length ?? 0;

                        if (numberOfValues > 1)
                        {
                            return ResourceHelper.Format<FilterConditionViewModel>("OnlyOneValueAllowed");
                        }
                    }

                    // Catalog values are checked against the entry descriptions. Other values are
                    // checked only for a string that can be split into parts.
                    if (SelectedDefinitionViewModel.IsCatalogueAttribute)
                    {
                        var ex = TryParseValueStringToCatalogKeys(out _);

                        if (ex != null)
                        {
                            error = ex.Message;
                        }
                    }
                    else
                    {
                        var ex = TryParseValueString(out _);

                        if (ex != null)
                        {
                            error = ex.Message;
                        }
                    }

                    return error;
                }

                return null;
            }
        }

        /// <summary>
        /// Only per-property errors are reported through the indexer; the object as a whole never
        /// has one.
        /// </summary>
        public string Error => null;

        #endregion
    }
}
