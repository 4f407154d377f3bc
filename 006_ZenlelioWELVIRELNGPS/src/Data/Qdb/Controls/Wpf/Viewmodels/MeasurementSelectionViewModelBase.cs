/*
 * Edits a search-criteria model of type T that decides which measurements are used. The criteria
 * are a search strategy, a last-N count, a date range, one attribute condition, a list of filter
 * conditions and a list of individually picked measurement ids. The constructor checks the
 * inspection plan, builds shared state and calls LoadBase, which copies the model into fields and
 * child view models. User edits go through properties, commands and child events into Save, which
 * writes the fields back and raises Model.Changed with this view model as the source.
 * ModelOnChanged reloads only for changes from other sources, and a settings change can re-pick
 * the strategy and rebuild the filter editor.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using global::GalaSoft.MvvmLight.CommandWpf;
	using Zenlelio.WELVIREL.Collections;
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
	using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

	/// <summary>
	/// Derived classes supply the concrete criteria model. They can change what is loaded and saved
	/// by overriding CreateMissingPinnedConditions, GetFilterConditions, Save and the virtual flag
	/// properties.
	/// </summary>
	public abstract class MeasurementSelectionViewModelBase<T> : ViewModelBase<T>, IDisposable
		where T : class, ISearchCriteriaDescription
	{
		private bool _IsSingleMeasurementSelectionEnabled = true;

		private DateSearchCriteriaViewModel _DateSearchCriteriaViewModel;

		private FilterConditionEditorViewModel _FilterConditionEditorViewModel;

		private FilterConditionViewModel _FilterConditionViewModel;

		private readonly MeasurementTableViewModel _MeasurementTableViewModel;

		private readonly QdbSelectionControlSettings _Settings;

		private readonly AbstractInspectionPlanModel _InspectionPlanModel;

		/// <summary>
		/// Written to Model.SpecificSelection.IsLimitingSearchResult on every Save. The restriction
		/// command sets it to true, the plain selection command sets it to false, and clearing the
		/// selection resets it to false.
		/// </summary>
		private bool _IsLimitingSearchResult;

		private int _LastNValue;

		/// <summary>
		/// Ids of the individually picked measurements. LoadBase and the table selection handler
		/// replace the whole instance rather than editing it, and Save stores an empty list as null
		/// in the model.
		/// </summary>
		private ObservableCollection<Guid> _SpecificSelectionGuids = new ObservableCollection<Guid>();

		private MeasurementSearchStrategy _SelectedSearchStrategy;

		/// <summary>
		/// Computed once in the constructor and passed to every filter view model and editor
		/// created here, so they all offer the same attribute definitions.
		/// </summary>
		private readonly Dictionary<AbstractAttributeDefinition, Entity> _VisibleAttributes;

		/// <summary>
		/// Throws ArgumentNullException for a null inspection plan and ArgumentException if the
		/// plan is not connected. The order of steps matters: _VisibleAttributes and the
		/// placeholder _FilterConditionViewModel must exist before LoadBase, because LoadBase
		/// passes the attributes on and may call SelectAttributeDefinition on that view model.
		/// </summary>
		protected MeasurementSelectionViewModelBase(
			T model,
			AbstractInspectionPlanModel inspectionPlanModel,
			IMeasurementAccessService measurementAccessService,
			QdbSelectionControlSettings settings = null,
			bool valueAttributesSupported = false,
			bool aggregationIntervalAttributeVisible = true,
			bool considerSelectionOrder = true)
			: base(model)
		{
			if (inspectionPlanModel == null)
			{
				throw new ArgumentNullException(nameof(inspectionPlanModel));
			}

			if (!inspectionPlanModel.IsConnected)
			{
				throw new ArgumentException("InspectionPlanModel must be initialized.", nameof(inspectionPlanModel));
			}

			// Without caller settings, a default instance is built from the design-mode flag.
			_Settings = settings ?? new QdbSelectionControlSettings(IsInDesignMode);
			_InspectionPlanModel = inspectionPlanModel;
			// The limit is 32767 unless the server reports Int32 support for result limits, in
			// which case it becomes 2147483647.
			MaxLastNValue = Int16.MaxValue;

			if (FeatureSwitch.Analyze(inspectionPlanModel.Connection, inspectionPlanModel.ServiceInformation).MeasurementLimitResultInt32Support)
			{
				MaxLastNValue = Int32.MaxValue;
			}

			MeasurementAccessService = measurementAccessService;
			_MeasurementTableViewModel = new MeasurementTableViewModel(_InspectionPlanModel)
			{
				CanSelectOrder = considerSelectionOrder
			};

			_MeasurementTableViewModel.SelectedItemsChanged += MeasurementsTableDialog_SelectedMeasurementsOnChanged;
			_VisibleAttributes =
				GetVisibleAttributes(valueAttributesSupported, aggregationIntervalAttributeVisible);
			// Placeholder with an empty condition. LoadFilterCondition replaces it only under the
			// ByAttribute strategy, so for other strategies this instance remains the target of
			// LoadFilterConditionSettings.
			_FilterConditionViewModel = CreateFilterConditionViewModel(new AttributeConditionDescription());

			Model.Changed += ModelOnChanged;
			LoadBase(Model);
			_Settings.PropertyChanged += SettingsOnPropertyChanged;
		}

		/// <summary>
		/// Each read of these command properties returns a new RelayCommand instance.
		/// </summary>
		public ICommand ClearSelectedIndividualMeasurementsCommand => new RelayCommand(ExecuteClearSelectedIndividualMeasurements);

		public IMeasurementAccessService MeasurementAccessService { get; }

		public ICommand SelectIndividualMeasurementRestrictionCommand => new RelayCommand(ExecuteSelectIndividualMeasurementRestriction);

		public ICommand SelectIndividualMeasurementsCommand => new RelayCommand(ExecuteSelectIndividualMeasurements);

		public bool CanEditFilterConditions => SelectedSearchStrategy != MeasurementSearchStrategy.Specific;

		public virtual bool CanOverrideSettings => false;

		/// <summary>
		/// Individual measurements can be picked only when the strategy is not Specific and the
		/// settings enable single measurements.
		/// </summary>
		public bool CanSelectIndividualMeasurements => 
			_SelectedSearchStrategy != MeasurementSearchStrategy.Specific 
			&& Settings.EnableSingleMeasurements;

		public DateSearchCriteriaViewModel DateSearchCriteriaViewModel
		{
			get
			{
				return _DateSearchCriteriaViewModel;
			}

			private set
			{
				Set(ref _DateSearchCriteriaViewModel, value);
			}
		}

		public FilterConditionEditorViewModel FilterConditionEditorViewModel
		{
			get
			{
				return _FilterConditionEditorViewModel;
			}

			private set
			{
				Set(ref _FilterConditionEditorViewModel, value);
			}
		}

		public FilterConditionViewModel FilterConditionViewModel
		{
			get { return _FilterConditionViewModel; }
			set { Set(ref _FilterConditionViewModel, value); }
		}

		public bool HasIndividualMeasurementsSelected => !_SpecificSelectionGuids.IsNullOrEmpty();

		/// <summary>
		/// An empty collection gives 0, and so would a null one through the IsNullOrEmpty check.
		/// </summary>
		public int IndividualMeasurementSelectionCount => _SpecificSelectionGuids.IsNullOrEmpty() ? 0 : _SpecificSelectionGuids.Count;

		public virtual bool IsInheritingIndividualMeasurements => false;

		public virtual bool IsInheritingSearchStrategy => false;

		/// <summary>
		/// Every assignment saves and broadcasts the change, because Save runs whether or not Set
		/// reports a change.
		/// </summary>
		public int LastNValue
		{
			get { return _LastNValue; }
			set
			{
				Set(ref _LastNValue, value);
				Save(true);
			}
		}

		public int MaxLastNValue { get; }

		/// <summary>
		/// Exposes the base MessengerInstance. The selection commands use it to ask for the
		/// measurement table window.
		/// </summary>
		public new IMessenger Messenger => MessengerInstance;

		/// <summary>
		/// Assigning the current value does nothing. Any other value clears the individually picked
		/// measurements, raises the dependent Can* properties and saves with a broadcast.
		/// </summary>
		public MeasurementSearchStrategy SelectedSearchStrategy
		{
			get { return _SelectedSearchStrategy; }
			set
			{
				if (value == _SelectedSearchStrategy)
				{
					return;
				}

				_SelectedSearchStrategy = value;
				ClearIndividualMeasurements();

				if (_SelectedSearchStrategy == MeasurementSearchStrategy.ByAttribute)
				{
					// Returning to ByAttribute reloads or creates the single attribute condition.
					// Model.SearchStrategy is updated first because LoadFilterCondition reads it;
					// Save runs below.
					Model.SearchStrategy = _SelectedSearchStrategy;
					if (Model.SpecificSelection == null)
					{
						Model.SpecificSelection = new SpecificSelectionCriteria();
					}

					LoadFilterCondition(Model);
				}

				RaisePropertyChanged(nameof(SelectedSearchStrategy));
				RaisePropertyChanged(nameof(CanSelectIndividualMeasurements));
				RaisePropertyChanged(nameof(CanEditFilterConditions));

				Save(true);
			}
		}

		public QdbSelectionControlSettings Settings => _Settings;

		public bool IsSingleMeasurementSelectionEnabled
		{
			get => _IsSingleMeasurementSelectionEnabled;
			set => Set(ref _IsSingleMeasurementSelectionEnabled, value);
		}

		public void Dispose()
		{
			Cleanup();
		}

		/// <summary>
		/// Runs the base cleanup first, then cleans up the access service and the three child view
		/// models. It then detaches from the model and settings, and finally detaches from and
		/// disposes the measurement table. Dispose only forwards here.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			MeasurementAccessService?.Cleanup();
			FilterConditionEditorViewModel.Cleanup();
			FilterConditionViewModel.Cleanup();
			DateSearchCriteriaViewModel.Cleanup();

			Model.Changed -= ModelOnChanged;
			_Settings.PropertyChanged -= SettingsOnPropertyChanged;

			if (_MeasurementTableViewModel != null)
			{
				_MeasurementTableViewModel.SelectedItemsChanged -= MeasurementsTableDialog_SelectedMeasurementsOnChanged;
				_MeasurementTableViewModel.Dispose();
			}
		}

		/// <summary>
		/// Resets the picked ids, the limiting flag and the table's selection without saving, so
		/// each caller runs Save itself when the model must follow.
		/// </summary>
		private void ClearIndividualMeasurements()
		{
			_SpecificSelectionGuids.Clear();
			_IsLimitingSearchResult = false;
			_MeasurementTableViewModel.SelectMeasurements(null);
			RaisePropertyChanged(nameof(HasIndividualMeasurementsSelected));
			RaisePropertyChanged(nameof(IndividualMeasurementSelectionCount));
		}

		/// <summary>
		/// Detaches the old editor's model first so that a replaced editor no longer writes into
		/// Model. The editor receives the saved conditions plus pinned placeholders, with
		/// duplicates removed by Union. For example, if keys 4 and 5 are pinned and a saved
		/// condition already uses key 4, only a placeholder for 5 is added.
		/// </summary>
		private void CreateFilterConditionEditorViewModel()
		{
			if (_FilterConditionEditorViewModel != null)
			{
				_FilterConditionEditorViewModel.Model.Changed -= FilterConditionsModelOnChanged;
			}

			var filterConditions = Model.FilterConditions;
			var missingPinnedConditions = CreateMissingPinnedConditions();
			var conditionDescriptions = filterConditions.Union(missingPinnedConditions);
			var changeableFilterConditions = new ChangeableCollectionWrapper<ConditionDescription>(conditionDescriptions);

			FilterConditionEditorViewModel = new FilterConditionEditorViewModel(
				changeableFilterConditions,
				_InspectionPlanModel,
				_VisibleAttributes,
				new Dictionary<FieldDefinition, Entity>(),
				MeasurementAccessService,
				_Settings,
				true)
			{
				IsIndicatingEmptyFilter = false,
				CanAddAndRemoveConditions = _Settings.EnableAdvancedFilter
			};

			FilterConditionEditorViewModel.Model.Changed += FilterConditionsModelOnChanged;
			// Pinned definitions are applied after the editor's change handler is attached.
			FilterConditionEditorViewModel.SetPinnedDefinitions(_Settings.SimpleSelectionAttributes);
		}

		private FilterConditionViewModel CreateFilterConditionViewModel(AttributeConditionDescription conditionDescription)
		{
			return new FilterConditionViewModel(
				conditionDescription,
				_InspectionPlanModel,
				_VisibleAttributes,
				MeasurementAccessService,
				_Settings)
				{ CanChangeOperation = true };
		}

		/// <summary>
		/// Builds one empty condition (Operation.None, null value) for each pinned attribute key in
		/// the settings. A key is skipped if a saved condition already uses it, or if no visible
		/// definition has that key. SingleOrDefault throws InvalidOperationException if two visible
		/// definitions share a key.
		/// </summary>
		protected virtual IEnumerable<AttributeConditionDescription> CreateMissingPinnedConditions()
		{
			var savedFilterConditions = Model.FilterConditions;

			var missingPinnedConditions = new List<AttributeConditionDescription>();
			var pinnedAttributes = _Settings.SimpleSelectionAttributes;

			foreach (var pinnedAttribute in pinnedAttributes)
			{
				if (savedFilterConditions.Any(c => c.Definition != null && c.Definition.Key == pinnedAttribute))
				{
					continue;
				}

				var pinnedDefinition = _VisibleAttributes.Keys.SingleOrDefault(d => d.Key == pinnedAttribute);
				if (pinnedDefinition == null)
				{
					continue;
				}

				missingPinnedConditions.Add(new AttributeConditionDescription(pinnedDefinition, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation.None, null));
			}

			return missingPinnedConditions;
		}

		private void ExecuteClearSelectedIndividualMeasurements()
		{
			ClearIndividualMeasurements();
			Save(true);
		}

		/// <summary>
		/// Loads the table with the restriction search criteria and the primary key settings. It
		/// then reselects the current ids with the selection handler detached, so this preselection
		/// does not save or broadcast. If there is no access service, the window is still requested
		/// with the table as it stands.
		/// </summary>
		private void ExecuteSelectIndividualMeasurementRestriction()
		{
			if (MeasurementAccessService != null)
			{
				_MeasurementTableViewModel.Initialize(
					MeasurementAccessService.MeasurementAccessHandler,
					MeasurementAccessService.GetIndividualMeasurementRestrictionSearchCriteria(),
					Model.GetEffectivePrimaryMeasurementKey(),
					Model.PrimaryMeasurementKeySettings.MergeCondition,
					Model.PrimaryMeasurementKeySettings.MasterPart);
				_MeasurementTableViewModel.SelectedItemsChanged -= MeasurementsTableDialog_SelectedMeasurementsOnChanged;
				_MeasurementTableViewModel.SelectMeasurements(_SpecificSelectionGuids);
				_MeasurementTableViewModel.SelectedItemsChanged += MeasurementsTableDialog_SelectedMeasurementsOnChanged;
			}

			// The limiting flag is set while the dialog is open and restored only when the
			// result is not true. A confirmed selection goes through the selection-changed
			// handler, so the flag stays true.
			var isLimitingSearchResultValue = _IsLimitingSearchResult;
			_IsLimitingSearchResult = true;
			Messenger.Send(new RequestViewMessage(this, _MeasurementTableViewModel, result =>
			{
				if (result != true)
					_IsLimitingSearchResult = isLimitingSearchResultValue;
			}, asWindow: true));
		}

		/// <summary>
		/// Works like the restriction command but uses the individual measurement search criteria.
		/// </summary>
		private void ExecuteSelectIndividualMeasurements()
		{
			if (MeasurementAccessService != null)
			{
				_MeasurementTableViewModel.Initialize(
					MeasurementAccessService.MeasurementAccessHandler,
					MeasurementAccessService.GetIndividualMeasurementSearchCriteria(),
					Model.GetEffectivePrimaryMeasurementKey(),
					Model.PrimaryMeasurementKeySettings.MergeCondition,
					Model.PrimaryMeasurementKeySettings.MasterPart);
				_MeasurementTableViewModel.SelectedItemsChanged -= MeasurementsTableDialog_SelectedMeasurementsOnChanged;
				_MeasurementTableViewModel.SelectMeasurements(_SpecificSelectionGuids);
				_MeasurementTableViewModel.SelectedItemsChanged += MeasurementsTableDialog_SelectedMeasurementsOnChanged;
			}

			var isLimitingSearchResultValue = _IsLimitingSearchResult;
			// The flag is cleared while the window is open. If the result is not true, the earlier
			// value is restored, so a cancelled dialog leaves the previous mode in place.
			_IsLimitingSearchResult = false;
			Messenger.Send(new RequestViewMessage(this, _MeasurementTableViewModel, result =>
			{
				if (result != true)
					_IsLimitingSearchResult = isLimitingSearchResultValue;
			}, asWindow: true));
		}

		/// <summary>
		/// Copies the editor's valid conditions into the model and re-raises Model.Changed with the
		/// original source. Because that source is the editor or one of its condition view models,
		/// ModelOnChanged skips a full reload.
		/// </summary>
		private void FilterConditionsModelOnChanged(object sender, ChangeRaisedEventArgs e)
		{
			Model.FilterConditions = GetFilterConditions();
			Model.RaiseChanged(e.RaisedBy);
		}

		/// <summary>
		/// Keeps only AttributeConditionDescription entries whose IsValid() returns true, so other
		/// condition types and invalid entries are not saved.
		/// </summary>
		protected virtual List<AttributeConditionDescription> GetFilterConditions()
		{
			return FilterConditionEditorViewModel
					.Model
					.Collection
					.OfType<AttributeConditionDescription>()
					.Where(c => c.IsValid())
					.ToList();
		}

		/// <summary>
		/// The aggregation interval flag is negated before it goes to
		/// AggregationDefinitions.GetKeys. Value attributes are added to the entity types only when
		/// valueAttributesSupported is true; otherwise only measurement attributes are returned.
		/// </summary>
		private Dictionary<AbstractAttributeDefinition, Entity> GetVisibleAttributes(
			bool valueAttributesSupported, 
			bool aggregationIntervalAttributeVisible)
		{
			var attributeKeys = AggregationDefinitions.GetKeys(!aggregationIntervalAttributeVisible);
			var entityTypes = valueAttributesSupported
				? new HashSet<Entity>
				{
					Entity.Measurement,
					Entity.Value
				}
				: new HashSet<Entity>
				{
					Entity.Measurement
				};

			return _InspectionPlanModel.Configuration.GetVisibleAttributeDefinitionsForEntityTypes(entityTypes, attributeKeys);
		}

		/// <summary>
		/// Rebuilds all view model state from the model in a fixed order. The strategy is loaded
		/// first because LoadFilterCondition and LoadFilterConditionSettings depend on it, and the
		/// editor is created after the attribute condition. RaisePropertyChanged with an empty name
		/// tells bindings that every property may have changed.
		/// </summary>
		protected void LoadBase(T model)
		{
			_SelectedSearchStrategy = model.SearchStrategy;

			DateSearchCriteriaViewModel = new DateSearchCriteriaViewModel(model, MeasurementAccessService);

			_SpecificSelectionGuids.Clear();

			// The ids are cleared first, then replaced only when the model holds some, so a model
			// without ids leaves the list empty.
			if (model.SpecificSelection != null && !model.SpecificSelection.SpecificMeasUuidSearch.IsNullOrEmpty())
			{
				_SpecificSelectionGuids = new ObservableCollection<Guid>(model.SpecificSelection.SpecificMeasUuidSearch);
			}

			// Without LastMeasurements in the model, the current _LastNValue is kept.
			if (model.LastMeasurements != null)
			{
				_LastNValue = model.LastMeasurements.Count;
			}

			LoadFilterCondition(model);
			CreateFilterConditionEditorViewModel();
			LoadFilterConditionSettings();

			RaisePropertyChanged(string.Empty);
		}

		/// <summary>
		/// Requires Model.SpecificSelection to be non-null, because the chosen default condition is
		/// written straight into it.
		/// </summary>
		private void SetToDefaultFilterCondition()
		{
			FilterConditionViewModel = CreateFilterConditionViewModel(new AttributeConditionDescription());
			_FilterConditionViewModel.SelectAttributeDefinition(Settings.InitialSpecificSelectionCriteriaKey);
			_FilterConditionViewModel.SelectValidDefinition();
			Model.SpecificSelection.SpecificAttributeConditionSearch = _FilterConditionViewModel.Model as AttributeConditionDescription;
		}

		/// <summary>
		/// Acts only for the ByAttribute strategy, and then expects model.SpecificSelection to be
		/// non-null. It reuses the saved attribute condition if there is one, and otherwise builds
		/// the default condition from the settings.
		/// </summary>
		private void LoadFilterCondition(T model)
		{
			if (model.SearchStrategy != MeasurementSearchStrategy.ByAttribute)
			{
				return;
			}

			if (model.SpecificSelection.SpecificAttributeConditionSearch != null)
			{
				FilterConditionViewModel = CreateFilterConditionViewModel(model.SpecificSelection.SpecificAttributeConditionSearch);
			}
			else
			{
				SetToDefaultFilterCondition();
			}

			RaisePropertyChanged(nameof(FilterConditionViewModel));
		}

		/// <summary>
		/// An empty table selection gives a new empty list. Otherwise the selected ids are copied,
		/// the count properties are raised and the model is saved with a broadcast.
		/// </summary>
		private void MeasurementsTableDialog_SelectedMeasurementsOnChanged(object sender, EventArgs e)
		{
			_SpecificSelectionGuids = _MeasurementTableViewModel.SelectedMeasurements.Length == 0
				? new ObservableCollection<Guid>()
				: new ObservableCollection<Guid>(_MeasurementTableViewModel.SelectedMeasurements);

			RaisePropertyChanged(nameof(HasIndividualMeasurementsSelected));
			RaisePropertyChanged(nameof(IndividualMeasurementSelectionCount));
			Save(true);
		}

		/// <summary>
		/// Changes raised by this view model or by any of its child view models are ignored,
		/// because Save and FilterConditionsModelOnChanged raise them. Only changes from other
		/// sources trigger a full LoadBase.
		/// </summary>
		private void ModelOnChanged(object sender, ChangeRaisedEventArgs e)
		{
			var dependentViewModels = new object[] { FilterConditionViewModel, FilterConditionEditorViewModel, DateSearchCriteriaViewModel };
			dependentViewModels = dependentViewModels.Union(FilterConditionEditorViewModel.ConditionViewModels).ToArray();

			if (e.RaisedBy == this || dependentViewModels.Contains(e.RaisedBy))
			{
				return;
			}

			LoadBase(Model);
		}

		/// <summary>
		/// Creates LastMeasurements and SpecificSelection on demand, then writes every field into
		/// the model. Broadcasting with this view model as the source lets ModelOnChanged recognise
		/// the change and skip a reload.
		/// </summary>
		protected virtual void Save(bool broadcastChange = true)
		{
			Model.SearchStrategy = _SelectedSearchStrategy;

			if (Model.LastMeasurements == null)
			{
				Model.LastMeasurements = new LastNMeasurements();
			}

			Model.LastMeasurements.Count = _LastNValue;

			if (Model.SpecificSelection == null)
			{
				Model.SpecificSelection = new SpecificSelectionCriteria();
			}

			Model.SpecificSelection.IsLimitingSearchResult = _IsLimitingSearchResult;
			Model.SpecificSelection.SpecificMeasUuidSearch = _SpecificSelectionGuids.Count == 0
				? null
				: _SpecificSelectionGuids.ToArray();
			Model.SpecificSelection.SpecificAttributeConditionSearch = _FilterConditionViewModel.Model as AttributeConditionDescription;

			if (broadcastChange)
			{
				Model.RaiseChanged(this);
			}
		}

		/// <summary>
		/// Collects the enabled strategies in the order LastN, ByDate, ByAttribute, Specific. If
		/// the current strategy is not among them, the first enabled one is chosen, or LastN if
		/// none is enabled. For example, with only date and attribute criteria enabled and LastN
		/// selected, the strategy becomes ByDate.
		/// </summary>
		private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			var enabledSearchStrategies = new List<MeasurementSearchStrategy>();
			if (Settings.EnableLastMeasurementSearchCriteria)
			{
				enabledSearchStrategies.Add(MeasurementSearchStrategy.LastN);
			}

			if (Settings.EnableDateSearchCriteria)
			{
				enabledSearchStrategies.Add(MeasurementSearchStrategy.ByDate);
			}

			if (Settings.EnableMeasurementAttributeCriteria)
			{
				enabledSearchStrategies.Add(MeasurementSearchStrategy.ByAttribute);
			}

			if (Settings.EnableMeasurementSelectionCriteria)
			{
				enabledSearchStrategies.Add(MeasurementSearchStrategy.Specific);
			}

			if (!enabledSearchStrategies.Contains(SelectedSearchStrategy))
			{
				SelectedSearchStrategy = enabledSearchStrategies.Any()
					? enabledSearchStrategies[0]
					: MeasurementSearchStrategy.LastN;
			}


			// The initial condition key is reapplied and the editor rebuilt, so pinned attributes
			// and CanAddAndRemoveConditions follow the new settings.
			LoadFilterConditionSettings();
			CreateFilterConditionEditorViewModel();
			RaisePropertyChanged(nameof(Settings));
			RaisePropertyChanged(nameof(CanSelectIndividualMeasurements));
		}

		/// <summary>
		/// Preselects the initial key from the settings only when the strategy is not ByAttribute
		/// and the model holds no attribute condition. A condition that was loaded or saved is left
		/// untouched.
		/// </summary>
		private void LoadFilterConditionSettings()
		{
			var isSpecificCriteriaConditionUndefined = Model.SearchStrategy != MeasurementSearchStrategy.ByAttribute && Model.SpecificSelection?.SpecificAttributeConditionSearch == null;
			if (!isSpecificCriteriaConditionUndefined)
			{
				return;
			}

			FilterConditionViewModel.SelectAttributeDefinition(_Settings.InitialSpecificSelectionCriteriaKey);
		}
	}
}
