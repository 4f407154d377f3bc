/*
 * Edits an advanced data-binding filter model through a view model that shows each filter group
 * (characteristic, measurement, measurement value) as toggles, sub-lists and preview strings.
 * Simple settings write straight through to Model. List-style filters keep their entries in
 * observable collections and rebuild the model's lists from them whenever a toggle or an item
 * changes. The constructor only checks its inputs and creates the commands. OnAttached must run
 * Initialize, which builds the access service, the condition editors and the item lists from the
 * current model, before the editors exist; OnDetached removes the editor hookups. Child item
 * PropertyChanged events go to one dispatcher that refreshes model lists and previews, and each
 * property change routed through OnPropertyChanged recomputes the three per-group filter counts.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Zenlelio.WELVIREL.Collections;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
    public class AdvancedDataBindingFilterViewModel : ViewModelBase
    {
        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        private readonly IPageSelectionService _PageSelectionService;
        /// <summary>
        /// Reference point handed to MeasurementRangeFilterEntry.Initialize, so the range preview
        /// texts are computed relative to this date rather than the current time.
        /// </summary>
        private readonly DateTime _FirstFilterReferenceDate;
        private readonly DataProvider _DataProvider;
        /// <summary>
        /// Used only in Initialize to pick the measurement value catalogue from the inspection plan
        /// catalogs.
        /// </summary>
        private readonly IEnumerable<IInspectionPlanEntity> _Entities;

        /// <summary>
        /// Null when no measurement value catalogue applies to the entities; then the attributive
        /// value list stays empty and AreAttributiveValuesAvailable is false.
        /// </summary>
        private Guid? _MeasValueCatalogueUuid;
        /// <summary>
        /// Both are set in Initialize, so they are null until the view model is attached.
        /// </summary>
        private AbstractInspectionPlanModel _InspectionPlan;
        private DataProviderMeasurementAccessService _AccessService;

        #region Characteristic references

        /// <summary>
        /// These backing fields are seeded from the model in InitializeActiveFilters; the public
        /// getters report Nominal while a field is null.
        /// </summary>
        private WellKnownToleranceLimits? _CharacteristicsOutOfToleranceLimit;
        private WellKnownToleranceLimits? _CharacteristicsInToleranceLimit;

        #endregion


        #region Measurement Condition

        /// <summary>
        /// Wraps Model.MeasurementRange; replaced through the private setter so its PropertyChanged
        /// subscription stays in step.
        /// </summary>
        private MeasurementRangeViewModel _MeasurementRange;
        /// <summary>
        /// These flags are seeded in Initialize from the model's current lists by writing the
        /// fields directly, so the model is not rewritten during setup.
        /// </summary>
        private bool _IsSystemVarComparisonsEnabled;
        private bool _IsStatisticalComparisonsEnabled;
        private bool _IsNelsonRuleFilterEnabled;
        private bool _IsMeasurementConditionsEnabled;
        private bool _IsMeasurementValueConditionsEnabled;
        private bool _IsAttributiveValueFilterEnabled;

        #endregion

        #region Measurement Value Condition

        /// <summary>
        /// Backing field for the measurement value tolerance selector; null is reported as Nominal
        /// by the getter.
        /// </summary>
        private WellKnownToleranceLimits? _MeasurementValuesOutOfToleranceLimit;

        #endregion

        #region Previews
        private string _NelsonRuleFilterPreview;
        private string _MeasurementRangeToPreview;
        private string _MeasurementRangeFromPreview;
        private string _AttributiveValueFilterPreview;
        #endregion

        #region FilterCounts
        private int _CharacteristicFilterCount;
        private int _MeasurementFilterCount;
        private int _MeasurementValueFilterCount;
        #endregion

        /// <summary>
        /// Built once in the constructor and shared by every SystemVarComparisonEntryViewModel as
        /// its choice list.
        /// </summary>
        private readonly SystemVarEntryViewModel[] _AvailableCharacteristicSystemVarFilterViewModels;

        /// <summary>
        /// Entries stay here even while their toggle is off; the toggle setters copy them into the
        /// model's lists when it is switched on.
        /// </summary>
        public ItemsChangedObservableCollection<StatisticalComparisonEntryViewModel> StatisticalComparisons { get; } = new ItemsChangedObservableCollection<StatisticalComparisonEntryViewModel>();
        public ItemsChangedObservableCollection<SystemVarComparisonEntryViewModel> SystemVarComparisons { get; } = new ItemsChangedObservableCollection<SystemVarComparisonEntryViewModel>();

        /// <summary>
        /// Always holds one entry per NelsonRuleType value after InitializeNelsonRulesList;
        /// selection state is mirrored into Model.NelsonRuleFilter.
        /// </summary>
        public ObservableCollection<SelectableNelsonRuleViewModel> NelsonRuleFilter { get; } = new ObservableCollection<SelectableNelsonRuleViewModel>();
        /// <summary>
        /// One entry per catalogue entry; unselected entries are stored in the model as hidden
        /// keys, not the selected ones.
        /// </summary>
        public ObservableCollection<SelectableCatalogEntryViewModel> AttributiveValueFilter { get; } = new ObservableCollection<SelectableCatalogEntryViewModel>();

        public AdvancedDataBindingFilterViewModel(
            AdvancedDataBindingFilter model,
            IQualityDatabaseFactory qualityDatabaseFactory,
            DataProvider dataProvider,
            IPageSelectionService pageSelectionService,
            IEnumerable<IInspectionPlanEntity> entities,
            DateTime firstFilterReferenceDate)
        {
            // Each dependency is checked for null up front; _DataProvider must be assigned before
            // the system variable list below reads its report.
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
            this._QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            this._PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
            this._DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            this._Entities = entities ?? throw new ArgumentNullException(nameof(entities));
            this._FirstFilterReferenceDate = firstFilterReferenceDate;

            // Descriptions come from the report's system information, one view model per supported
            // system variable.
            _AvailableCharacteristicSystemVarFilterViewModels = SystemVarCharacteristicFilterEntry.SupportedSystemVars.Select(v =>
                new SystemVarEntryViewModel(v, SystemVarCharacteristicFilterEntry.GetVariableDescription(_DataProvider.Report.SystemInformation, v))).ToArray();
            // The false argument is the RelayCommand keepTargetAlive flag, so the commands keep
            // only a weak reference to this view model's methods.
            this.AddStatisticalComparisonCommand = new RelayCommand(this.ExecuteAddStatisticalComparison, false);
            this.RemoveStatisticalComparisonCommand = new RelayCommand<StatisticalComparisonEntryViewModel>(this.ExecuteRemoveStatisticalComparison, false);
            this.AddSystemVarComparisonCommand = new RelayCommand(this.ExecuteAddSystemVarComparison, false);
            this.RemoveSystemVarComparisonCommand = new RelayCommand<SystemVarComparisonEntryViewModel>(this.ExecuteRemoveSystemVarComparison, false);
        }

        #region Commands

        public ICommand AddStatisticalComparisonCommand { get; }
        public ICommand RemoveStatisticalComparisonCommand { get; }

        public ICommand AddSystemVarComparisonCommand { get; }
        public ICommand RemoveSystemVarComparisonCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the settings service on each access, not cached.
        /// </summary>
        public ToleranceLimitsConfiguration LimitsConfiguration => _DataProvider.SettingsService.ToleranceLimitsConfiguration;

        /// <summary>
        /// Valid only after Initialize has created MeasurementValueConditions; before that it would
        /// dereference null.
        /// </summary>
        public bool HasAvailableDefinitions => MeasurementValueConditions.HasDefinitionViewModels;

        public AdvancedDataBindingFilter Model { get; }

        /// <summary>
        /// Exposes the base messenger; Initialize uses it to create the login request handler for
        /// the access service.
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        #region Characteristic Filters

        public bool IsCharacteristicsWithMeasuredValuesOnlyEnabled
        {
            get => Model.CharacteristicsWithMeasuredValuesOnly;
            set
            {
                // Writes through to the model; CanUseLastMeasurementOnly is raised as well because
                // it depends on this flag.
                Set(() => Model.CharacteristicsWithMeasuredValuesOnly, value, nameof(IsCharacteristicsWithMeasuredValuesOnlyEnabled));
                RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
            }
        }

        public bool IsCharacteristicsOutOfToleranceLimitEnabled
        {
            // Enabled state is encoded as the model's limit being non-null, so there is no
            // separate flag to keep in sync.
            get => Model.CharacteristicsOutOfToleranceLimit != null;
            set
            {
                if (value != IsCharacteristicsOutOfToleranceLimitEnabled)
                {
                    if (value)
                    {
                        // Enabling keeps an existing model value or falls back to the enum
                        // default, then pushes it through CharacteristicsOutOfToleranceLimit so
                        // the backing field agrees with the model.
                        Model.CharacteristicsOutOfToleranceLimit = Model.CharacteristicsOutOfToleranceLimit.GetValueOrDefault();
                        CharacteristicsOutOfToleranceLimit = Model.CharacteristicsOutOfToleranceLimit;
                    }
                    else
                    {
                        // Disabling clears only the model; the backing field keeps the last choice
                        // for the selector.
                        Model.CharacteristicsOutOfToleranceLimit = null;
                    }

                    RaisePropertyChanged(nameof(IsCharacteristicsOutOfToleranceLimitEnabled));
                    RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
                }
            }
        }

        /// <summary>
        /// Null in the backing field is shown as Nominal; a changed value is copied into the model.
        /// </summary>
        public WellKnownToleranceLimits? CharacteristicsOutOfToleranceLimit
        {
            get => _CharacteristicsOutOfToleranceLimit ?? WellKnownToleranceLimits.Nominal;
            set
            {
                if (Set(ref _CharacteristicsOutOfToleranceLimit, value))
                {
                    Model.CharacteristicsOutOfToleranceLimit = value;
                }
            }
        }

        public bool IsCharacteristicsInToleranceLimitEnabled
        {
            // Same pattern as the out-of-tolerance toggle: a non-null model limit means enabled.
            get => Model.CharacteristicsInToleranceLimit != null;
            set
            {
                if (value != IsCharacteristicsInToleranceLimitEnabled)
                {
                    if (value)
                    {
                        // Enabling starts from the existing model value or the enum default and
                        // routes it through the selector property so field and model match.
                        Model.CharacteristicsInToleranceLimit = Model.CharacteristicsInToleranceLimit.GetValueOrDefault();
                        CharacteristicsInToleranceLimit = Model.CharacteristicsInToleranceLimit;
                    }
                    else
                    {
                        Model.CharacteristicsInToleranceLimit = null;
                    }

                    RaisePropertyChanged(nameof(IsCharacteristicsInToleranceLimitEnabled));
                    RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
                }
            }
        }

        /// <summary>
        /// Null in the backing field is shown as Nominal.
        /// </summary>
        public WellKnownToleranceLimits? CharacteristicsInToleranceLimit
        {
            get => _CharacteristicsInToleranceLimit ?? WellKnownToleranceLimits.Nominal;
            set
            {
                if (Set(ref _CharacteristicsInToleranceLimit, value))
                {
                    // Writes the getter's result, so a null value reaches the model as Nominal.
                    Model.CharacteristicsInToleranceLimit = CharacteristicsInToleranceLimit;
                }
            }
        }

        public bool IsSystemVarComparisonsEnabled
        {
            get => _IsSystemVarComparisonsEnabled;
            set
            {
                // On any change the model list is cleared; when enabled it is refilled from the
                // view-side entries, so turning the toggle off and on restores the same
                // comparisons.
                if (Set(ref _IsSystemVarComparisonsEnabled, value))
                {
                    Model.SystemVarComparison.Clear();
                    if (_IsSystemVarComparisonsEnabled)
                    {
                        foreach (var entry in this.SystemVarComparisons)
                        {
                            Model.SystemVarComparison.Add(entry.Model);
                        }
                    }
                    RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
                }
            }
        }

        public bool IsStatisticalComparisonsEnabled
        {
            get => _IsStatisticalComparisonsEnabled;
            set
            {
                // Rebuilds the model's statistical comparisons from the view-side list when
                // enabled; disabling leaves the model list empty but keeps the entries here.
                if (Set(ref _IsStatisticalComparisonsEnabled, value))
                {
                    Model.StatisticalComparison.Clear();
                    if (_IsStatisticalComparisonsEnabled)
                    {
                        foreach (var entry in this.StatisticalComparisons)
                        {
                            Model.StatisticalComparison.Add(entry.Model);
                        }
                    }
                    RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
                }
            }
        }

        public bool IsNelsonRuleFilterEnabled
        {
            get => _IsNelsonRuleFilterEnabled;
            set
            {
                // Enabling copies only the currently selected rules into the model; disabling
                // empties the model list but keeps selections in NelsonRuleFilter.
                if (Set(ref _IsNelsonRuleFilterEnabled, value))
                {
                    Model.NelsonRuleFilter.Clear();
                    if (value)
                    {
                        NelsonRuleFilter.Where(rule => rule.IsSelected).ForEach(rule => Model.NelsonRuleFilter.Add(rule.Model));
                    }
                    RaisePropertyChanged(nameof(CanUseLastMeasurementOnly));
                }
            }
        }

        public bool IsLastMeasurementOnlyEnabled
        {
            get => Model.LastMeasurementOnly;
            // Writes straight through to the model and raises the change under this property's
            // name.
            set => Set(() => Model.LastMeasurementOnly, value, nameof(IsLastMeasurementOnlyEnabled));
        }

        /// <summary>
        /// True when at least one characteristic-level filter is active, e.g. only the Nelson rule
        /// toggle on gives true, all toggles off gives false.
        /// </summary>
        public bool CanUseLastMeasurementOnly => IsNelsonRuleFilterEnabled || IsStatisticalComparisonsEnabled || IsSystemVarComparisonsEnabled || IsCharacteristicsInToleranceLimitEnabled || IsCharacteristicsOutOfToleranceLimitEnabled || IsCharacteristicsWithMeasuredValuesOnlyEnabled;

        #endregion

        #region Measurement Filters

        public bool IsMeasurementRangeEnabled
        {
            // Enabled state is encoded as the model holding a range entry.
            get => Model.MeasurementRange != null;
            set
            {
                if (value != IsMeasurementRangeEnabled)
                {
                    // The model range is cleared first so that disabling needs no further step.
                    Model.MeasurementRange = null;
                    if (value)
                    {
                        // Reuses the range from an earlier enable if a view model still exists,
                        // otherwise starts with a Months range built from -1 and 0.
                        Model.MeasurementRange = MeasurementRange?.Model ?? new AdvancedDataBindingFilter.MeasurementRangeEntry(MeasurementRangeType.Months, -1, 0);

                        // Must follow the model assignment, because the setter's preview update
                        // reads Model.MeasurementRange; a new wrapper always differs by reference,
                        // so the preview refreshes.
                        MeasurementRange = new MeasurementRangeViewModel(Model.MeasurementRange);
                    }

                    RaisePropertyChanged(nameof(IsMeasurementRangeEnabled));
                }
            }
        }

        public MeasurementRangeViewModel MeasurementRange
        {
            get => this._MeasurementRange;
            private set
            {
                // The old range loses its handler before the swap and the current one gets it
                // after, so exactly one subscription exists even when the same instance is set
                // again.
                if (this._MeasurementRange != null)
                {
                    this._MeasurementRange.PropertyChanged -= this.ItemOnPropertyChanged;
                }

                // The preview is refreshed only when the reference actually changed.
                if (Set(ref this._MeasurementRange, value))
                {
                    this.UpdateMeasurementRangePreview();
                }

                if (this._MeasurementRange != null)
                {
                    this._MeasurementRange.PropertyChanged += this.ItemOnPropertyChanged;
                }
            }
        }

        public bool IsMeasurementConditionsEnabled
        {
            get => _IsMeasurementConditionsEnabled;
            set
            {
                // Toggling rebuilds the model list from the editor's attribute conditions; the
                // editor keeps its conditions while disabled, so re-enabling restores them.
                if (Set(ref _IsMeasurementConditionsEnabled, value))
                {
                    Model.MeasurementConditions.Clear();
                    if (value)
                    {
                        MeasurementConditions.Conditions.OfType<AttributeConditionDescription>().ForEach(condition => Model.MeasurementConditions.Add(condition));
                    }

                    // Editing of conditions in the editor is allowed only while this group is
                    // enabled.
                    MeasurementConditions.CanAddAndRemoveConditions = value;
                }
            }
        }

        /// <summary>
        /// Created in Initialize; null until the view model is attached.
        /// </summary>
        public FilterConditionEditorViewModel MeasurementConditions { get; private set; }

        #endregion

        #region Measurement Value Filters

        public bool IsMeasuredValuesOnlyEnabled
        {
            get => Model.MeasuredValuesOnly;
            set => Set(() => Model.MeasuredValuesOnly, value, nameof(IsMeasuredValuesOnlyEnabled));
        }

        public bool IsMeasurementValuesOutOfToleranceLimitEnabled
        {
            // Enabled state is the model limit being non-null.
            get => Model.MeasurementValuesOutOfToleranceLimit != null;
            set
            {
                if (value != IsMeasurementValuesOutOfToleranceLimitEnabled)
                {
                    if (value)
                    {
                        // Enabling keeps an existing model value or uses the enum default, then
                        // sets the selector so the backing field matches the model.
                        Model.MeasurementValuesOutOfToleranceLimit = Model.MeasurementValuesOutOfToleranceLimit.GetValueOrDefault();
                        MeasurementValuesOutOfToleranceLimit = Model.MeasurementValuesOutOfToleranceLimit;
                    }
                    else
                    {
                        Model.MeasurementValuesOutOfToleranceLimit = null;
                    }

                    RaisePropertyChanged(nameof(IsMeasurementValuesOutOfToleranceLimitEnabled));
                }
            }
        }

        public WellKnownToleranceLimits? MeasurementValuesOutOfToleranceLimit
        {
            // Null in the backing field is shown as Nominal; changes are copied into the model.
            get => _MeasurementValuesOutOfToleranceLimit ?? WellKnownToleranceLimits.Nominal;
            set
            {
                if (Set(ref _MeasurementValuesOutOfToleranceLimit, value))
                {
                    Model.MeasurementValuesOutOfToleranceLimit = value;
                }
            }
        }

        public bool IsMeasurementValueConditionsEnabled
        {
            get => _IsMeasurementValueConditionsEnabled;
            set
            {
                // Same rebuild pattern as the measurement conditions, but for the sample value
                // condition editor.
                if (Set(ref _IsMeasurementValueConditionsEnabled, value))
                {
                    Model.MeasurementValueConditions.Clear();
                    if (value)
                    {
                        MeasurementValueConditions.Conditions.OfType<AttributeConditionDescription>().ForEach(condition => Model.MeasurementValueConditions.Add(condition));
                    }

                    MeasurementValueConditions.CanAddAndRemoveConditions = value;
                }
            }
        }

        /// <summary>
        /// Created in Initialize for the sample value entity; null until attached.
        /// </summary>
        public FilterConditionEditorViewModel MeasurementValueConditions { get; private set; }

        public bool IsAttributiveValueFilterEnabled
        {
            get => _IsAttributiveValueFilterEnabled;
            set
            {
                // The model stores the keys of unselected entries, narrowed to ushort; enabling
                // writes them, disabling empties the hidden list.
                if (Set(ref _IsAttributiveValueFilterEnabled, value))
                {
                    Model.HiddenAttributiveValuesFilter.Clear();
                    if (value)
                    {
                        AttributiveValueFilter.Where(entry => !entry.IsSelected).ForEach(entry => Model.HiddenAttributiveValuesFilter.Add((ushort)entry.Model.Key));
                    }
                }
            }
        }

        public string AttributiveValueFilterPreview
        {
            get => _AttributiveValueFilterPreview;
            private set => Set(ref _AttributiveValueFilterPreview, value);
        }

        public bool AreAttributiveValuesAvailable => _MeasValueCatalogueUuid != null;
        #endregion

        public string NelsonRuleFilterPreview
        {
            get => _NelsonRuleFilterPreview;
            private set => Set(ref _NelsonRuleFilterPreview, value);
        }

        public bool AllNelsonRulesSelected
        {
            // All on an empty list yields true, so before the rules list is built this reports all
            // selected.
            get => NelsonRuleFilter.All(rule => rule.IsSelected);
            // Setting it changes every rule; each rule's change is handled by
            // ItemOnPropertyChanged, which rewrites the model list and preview.
            set => NelsonRuleFilter.ForEach(rule => rule.IsSelected = value);
        }

        /// <summary>
        /// The three counts are recomputed by UpdateSelectedFiltersCount; the private setters raise
        /// change only when the number differs.
        /// </summary>
        public int CharacteristicFilterCount
        {
            get => _CharacteristicFilterCount;
            private set => Set(ref _CharacteristicFilterCount, value);
        }

        public int MeasurementFilterCount
        {
            get => _MeasurementFilterCount;
            private set => Set(ref _MeasurementFilterCount, value);
        }

        public int MeasurementValueFilterCount
        {
            get => _MeasurementValueFilterCount;
            private set => Set(ref _MeasurementValueFilterCount, value);
        }

        public string MeasurementRangeFromPreview
        {
            get => _MeasurementRangeFromPreview;
            private set => Set(ref _MeasurementRangeFromPreview, value);
        }

        public string MeasurementRangeToPreview
        {
            get => _MeasurementRangeToPreview;
            private set => Set(ref _MeasurementRangeToPreview, value);
        }

        #endregion

        /// <summary>
        /// Order matters: the inspection plan must be read before the condition editors are
        /// created, and the catalogue id must be known before the attributive list is built.
        /// </summary>
        private void Initialize()
        {
            _InspectionPlan = _DataProvider.InspectionPlanService.InspectionPlanModel;
            // The access service also serves as the sample value service for both condition
            // editors and is cleaned up in OnDetached.
            _AccessService = new DataProviderMeasurementAccessService(
                this._QualityDatabaseFactory,
                this._PageSelectionService,
                _DataProvider.InspectionPlanService,
                _DataProvider.MeasurementService,
                _DataProvider.SearchCriteriaManager,
                LoginRequestHandlerFactory.CreateFromMessenger(this.Messenger));

            MeasurementConditions = CreateConditionEditor(Model.MeasurementConditions, Entity.Measurement, _AccessService);
            // Written to the field so the model list is not cleared and refilled during setup; a
            // group with existing conditions starts enabled.
            _IsMeasurementConditionsEnabled = MeasurementConditions.HasConditions;

            MeasurementValueConditions = CreateConditionEditor(Model.MeasurementValueConditions, Entity.SampleValue, _AccessService);
            _IsMeasurementValueConditionsEnabled = MeasurementValueConditions.HasConditions;

            _MeasValueCatalogueUuid = AdvancedDataBindingFilter.GetMeasurementValueCatalog(_DataProvider.InspectionPlanService.Catalogs, _Entities);

            InitializeActiveFilters();
            InitializeSystemVarComparisonList();
            InitializeStatisticalComparisonList();
            InitializeNelsonRulesList();

            InitializeMeasurementAttributeList();
            // Several flags above were set through fields without notification, so the counts are
            // computed explicitly at the end.
            UpdateSelectedFiltersCount();
        }

        private FilterConditionEditorViewModel CreateConditionEditor(IEnumerable<AttributeConditionDescription> conditions, Entity entity, ISampleValueService sampleValueService)
        {
            // The editor works on a wrapper around the model's condition list and offers only
            // attributes visible for the single given entity type.
            var filterConditionEditor = new FilterConditionEditorViewModel(new ChangeableCollectionWrapper<ConditionDescription>(conditions), _InspectionPlan, _InspectionPlan.Configuration.GetVisibleAttributeDefinitionsForEntityTypes(new HashSet<Entity> { entity }), new Dictionary<FieldDefinition, Entity>(), sampleValueService);
            // Starts editable only when conditions exist, which matches the enabled flag
            // Initialize derives from HasConditions.
            filterConditionEditor.CanAddAndRemoveConditions = filterConditionEditor.HasConditions;
            // Both editors share one handler that resynchronises both model lists.
            filterConditionEditor.Model.Changed += this.FilterConditionsOnChanged;
            return filterConditionEditor;
        }

        private void FilterConditionsOnChanged(object sender, Zenlelio.WELVIREL.Globals.ChangeRaisedEventArgs e)
        {
            // Rebuilds both model lists no matter which editor raised the event; only
            // AttributeConditionDescription items are kept.
            Model.MeasurementConditions.Clear();
            MeasurementConditions.Conditions.OfType<AttributeConditionDescription>().ForEach(condition => Model.MeasurementConditions.Add(condition));

            Model.MeasurementValueConditions.Clear();
            MeasurementValueConditions.Conditions.OfType<AttributeConditionDescription>().ForEach(condition => Model.MeasurementValueConditions.Add(condition));
        }

        private void InitializeActiveFilters()
        {
            // Seeds the selector backing fields from the model without raising notifications.
            _CharacteristicsOutOfToleranceLimit = Model.CharacteristicsOutOfToleranceLimit;
            _CharacteristicsInToleranceLimit = Model.CharacteristicsInToleranceLimit;

            // A range view model exists only when the model already holds a range; otherwise it is
            // created on first enable.
            if (Model.MeasurementRange != null)
            {
                MeasurementRange = new MeasurementRangeViewModel(Model.MeasurementRange);
                // Preview is computed here as well, since the setter above recomputes it only when
                // the reference changed.
                UpdateMeasurementRangePreview();
            }

            _MeasurementValuesOutOfToleranceLimit = Model.MeasurementValuesOutOfToleranceLimit;
        }

        private void InitializeSystemVarComparisonList()
        {
            foreach (var systemVarComparison in Model.SystemVarComparison)
            {
                SystemVarComparisons.Add(new SystemVarComparisonEntryViewModel(_AvailableCharacteristicSystemVarFilterViewModels, systemVarComparison));
            }

            // The group starts enabled whenever the model already holds at least one comparison.
            _IsSystemVarComparisonsEnabled = SystemVarComparisons.Any();
        }

        private void InitializeStatisticalComparisonList()
        {
            foreach (var statisticalComparison in Model.StatisticalComparison)
            {
                StatisticalComparisons.Add(new StatisticalComparisonEntryViewModel(statisticalComparison));
            }

            _IsStatisticalComparisonsEnabled = StatisticalComparisons.Any();
        }

        private void InitializeMeasurementAttributeList()
        {
            if (this._MeasValueCatalogueUuid != null)
            {
                int filtersActive = 0;
                // Assumes the catalogue id resolved in Initialize exists in the inspection plan's
                // catalogs.
                foreach (var entry in this._InspectionPlan.Catalogs[this._MeasValueCatalogueUuid.Value].CatalogEntries)
                {
                    var description = entry.GetDescription(this._InspectionPlan.Configuration.CatalogAttributes);
                    // An entry counts as selected unless its key, as ushort, is in the model's
                    // hidden list.
                    bool selected = !Model.HiddenAttributiveValuesFilter.Contains((ushort)entry.Key);
                    var entryViewModel = new SelectableCatalogEntryViewModel(entry, description)
                    {
                        IsSelected = selected
                    };

                    // Each entry reports selection changes to the shared dispatcher, which
                    // rewrites the hidden key list and preview.
                    entryViewModel.PropertyChanged += ItemOnPropertyChanged;
                    this.AttributiveValueFilter.Add(entryViewModel);

                    filtersActive += selected ? 1 : 0;
                }
                // Enabled only for a partial selection: with 5 entries and 2 hidden, 3 are
                // selected and the filter starts on; with all 5 or none selected it starts off.
                _IsAttributiveValueFilterEnabled = (filtersActive > 0) && (filtersActive < AttributiveValueFilter.Count);

                this.UpdateAttributiveValueFilter();
            }
        }

        private void InitializeNelsonRulesList()
        {

            // Handlers are detached before clearing, so rebuilding the list does not leave old
            // entries subscribed.
            foreach (var item in NelsonRuleFilter)
            {
                item.PropertyChanged -= ItemOnPropertyChanged;
            }
            NelsonRuleFilter.Clear();
            // One entry per enum value, selected when the model already lists that rule.
            foreach (var rule in Enum.GetValues(typeof(NelsonRuleType)).Cast<NelsonRuleType>())
            {
                var description = NelsonRule.GetDescription(rule);
                var name = NelsonRule.GetName(rule);
                bool selected = Model.NelsonRuleFilter.Contains(rule);

                var entry = new SelectableNelsonRuleViewModel(rule, description, name)
                {
                    IsSelected = selected
                };
                entry.PropertyChanged += ItemOnPropertyChanged;

                NelsonRuleFilter.Add(entry);
            }
            // Uses the property so the model list is rebuilt from the selection; if no rule is
            // selected the flag stays false and nothing is written.
            IsNelsonRuleFilterEnabled = NelsonRuleFilter.Any(rule => rule.IsSelected);
            this.UpdateNelsonRuleFilter();
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Dispatches on the exact runtime type, so any property change of these item types
            // triggers a refresh; subclasses would not match.
            Type type = sender.GetType();

            if (type == typeof(SelectableCatalogEntryViewModel))
            {
                this.UpdateAttributiveValueFilter();
            }

            if (type == typeof(MeasurementRangeViewModel))
            {
                this.UpdateMeasurementRangePreview();
            }

            if (type == typeof(SelectableNelsonRuleViewModel))
            {
                this.UpdateNelsonRuleFilter();
            }
        }

        private void UpdateMeasurementRangePreview()
        {
            // With no range in the model there is nothing to preview, and the previous texts are
            // kept.
            if (Model.MeasurementRange == null)
            {
                return;
            }

            var model = Model.MeasurementRange;
            // A filter entry is built from the model values only to compute the from and to
            // preview texts against the reference date.
            var measurementRangeFilter = new MeasurementRangeFilterEntry(model.From, model.To, model.Type);

            measurementRangeFilter.Initialize(_FirstFilterReferenceDate);
            measurementRangeFilter.GetPreview(out var from, out var to);
            MeasurementRangeFromPreview = from;
            MeasurementRangeToPreview = to;
        }

        private void UpdateSelectedFiltersCount()
        {
            // Counts enabled flags per group, e.g. out-of-tolerance and Nelson rules on gives
            // CharacteristicFilterCount 2; last-measurement-only is counted in this group.
            CharacteristicFilterCount = new[]
            {
                IsCharacteristicsWithMeasuredValuesOnlyEnabled, 
                IsCharacteristicsOutOfToleranceLimitEnabled,
                IsCharacteristicsInToleranceLimitEnabled,
                IsStatisticalComparisonsEnabled,
                IsSystemVarComparisonsEnabled,
                IsNelsonRuleFilterEnabled,
                IsLastMeasurementOnlyEnabled
            }.Sum(enabled => enabled ? 1 : 0);

            MeasurementFilterCount = new[] { IsMeasurementRangeEnabled, IsMeasurementConditionsEnabled }.Sum(enabled => enabled ? 1 : 0);

            // Counts the four measurement value toggles; all on gives 4.
            MeasurementValueFilterCount =
                new[] { IsMeasuredValuesOnlyEnabled, IsMeasurementValuesOutOfToleranceLimitEnabled, IsMeasurementValueConditionsEnabled, IsAttributiveValueFilterEnabled }.Sum(e => e ? 1 : 0);
        }

        private void UpdateAttributiveValueFilter()
        {
            // The hidden key list is rewritten on every selection change, from the unselected
            // entries.
            Model.HiddenAttributiveValuesFilter.Clear();
            AttributiveValueFilter.Where(filter => !filter.IsSelected).ForEach(entry => Model.HiddenAttributiveValuesFilter.Add((ushort)entry.Model.Key));

            // Preview is All when every entry is selected, None when no entry is, otherwise the
            // selected names joined by commas.
            var selected = AttributiveValueFilter.Count(rule => rule.IsSelected);
            if (selected == this.AttributiveValueFilter.Count)
            {
                this.AttributiveValueFilterPreview = ResourceHelper.Get<AdvancedDataBindingFilterViewModel>("All");
                return;
            }

            if (selected == 0)
            {
                this.AttributiveValueFilterPreview = ResourceHelper.Get<AdvancedDataBindingFilterViewModel>("None");
                return;
            }

            AttributiveValueFilterPreview = string.Join(", ", AttributiveValueFilter.Where(entry => entry.IsSelected).Select(entry => entry.Name));
        }


        private void UpdateNelsonRuleFilter()
        {
            // Copies the selected rules into the model before building the preview text.
            Model.NelsonRuleFilter.Clear();
            NelsonRuleFilter.Where(rule => rule.IsSelected).ForEach(rule => Model.NelsonRuleFilter.Add(rule.Model));

            if (AllNelsonRulesSelected)
            {
                this.NelsonRuleFilterPreview = ResourceHelper.Get<AdvancedDataBindingFilterViewModel>("All");
            }
            else if (NelsonRuleFilter.Count(rule => rule.IsSelected) == 0)
            {
                this.NelsonRuleFilterPreview = ResourceHelper.Get<AdvancedDataBindingFilterViewModel>("None");
            }
            else
            {
                // Lists rules by their numeric enum value, e.g. rules with values 1 and 3 selected
                // give "1, 3".
                NelsonRuleFilterPreview = string.Join(", ", NelsonRuleFilter.Where(entry => entry.IsSelected).Select(entry => (int)entry.Model));
            }
            // Raised so a select-all control follows changes made to single rules.
            this.RaisePropertyChanged(nameof(AllNelsonRulesSelected));
        }

        private void ExecuteRemoveStatisticalComparison(StatisticalComparisonEntryViewModel entry)
        {
            // A null command parameter is ignored; otherwise the entry is removed from both the
            // view list and the model.
            if (entry != null)
            {
                StatisticalComparisons.Remove(entry);
                Model.StatisticalComparison.Remove(entry.Model);
            }
        }

        private void ExecuteAddStatisticalComparison()
        {
            // A new comparison starts with the first supported function, GreaterThan and 0.67, and
            // is added to the model and the view list together.
            var model = new AdvancedDataBindingFilter.StatisticalComparisonEntry(
                StatisticalValueMultiCharacteristicFilterEntry.SupportedFunctions.First(),
                StatisticalValueCompareMode.GreaterThan,
                0.67);
            Model.StatisticalComparison.Add(model);

            StatisticalComparisons.Add(new StatisticalComparisonEntryViewModel(model));
        }

        private void ExecuteRemoveSystemVarComparison(SystemVarComparisonEntryViewModel entry)
        {
            if (entry != null)
            {
                SystemVarComparisons.Remove(entry);
                Model.SystemVarComparison.Remove(entry.Model);
            }
        }

        private void ExecuteAddSystemVarComparison()
        {
            // A new system variable comparison starts with the first supported variable,
            // GreaterThan and 50, and is added to the model and the view list.
            var model = new AdvancedDataBindingFilter.SystemVarComparisonEntry(
                SystemVarCharacteristicFilterEntry.SupportedSystemVars.First(),
                StatisticalValueCompareMode.GreaterThan,
                50D);
            Model.SystemVarComparison.Add(model);

            SystemVarComparisons.Add(new SystemVarComparisonEntryViewModel(_AvailableCharacteristicSystemVarFilterViewModels, model));
        }

        protected override void OnAttached()
        {
            // All model-dependent setup happens here, when the view model is attached.
            this.Initialize();
        }

        protected override void OnDetached()
        {
            // Needs the editors created by Initialize, so it relies on OnAttached having run.
            MeasurementConditions.Model.Changed -= this.FilterConditionsOnChanged;
            MeasurementValueConditions.Model.Changed -= this.FilterConditionsOnChanged;
            _AccessService?.Cleanup();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Each property change notification routed here recomputes the filter counts;
            // unchanged counts raise nothing further, so the chain stops.
            this.UpdateSelectedFiltersCount();
        }
    }
}
