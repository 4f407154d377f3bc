/*
 * Keeps an editable list of filter condition view models in sync with a wrapped collection of
 * ConditionDescription objects. The constructor builds the definitions a condition can choose
 * from, then builds one condition view model per model entry. Edits to a condition, or adding and
 * removing conditions, go through Save, which writes the models back and raises Model.Changed with
 * this editor as sender. ModelOnChanged rebuilds the list only for changes raised by someone else.
 * Pinned attribute keys move matching conditions to the front and, when adding and removing is
 * disabled, the view shows only pinned conditions. SearchFilter reads and writes the whole set as
 * a string through ConditionDescriptionParser.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows.Data;
using System.Collections;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

#endregion

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class FilterConditionEditorViewModel : ViewModelBase<ChangeableCollectionWrapper<ConditionDescription>>, ISearchFilterViewModelBase
	{
		#region Members

		public ObservableCollection<FilterConditionViewModel> ConditionViewModels { get; } = new ObservableCollection<FilterConditionViewModel>();

		/// <summary>
		/// Not readonly because SetAttributeDefinition assigns it; it may be a filtered copy of the
		/// dictionary passed in, not that dictionary itself.
		/// </summary>
		private IDictionary<AbstractAttributeDefinition, Entity> _AttributeDefinitions;
		private readonly IDictionary<FieldDefinition, Entity> _FieldDefinitions;
		private readonly IAbstractInspectionPlanModel _InspectionPlanModel;

		private readonly ISampleValueService _SampleValueService;
		private readonly ISampleValueSortInfo _SampleValueSortInfo;
		private readonly bool _ConditionsMustBeUnique;

		/// <summary>
		/// Passed to each condition view model at creation; CreateAvailableDefinitionViewModels
		/// replaces it with a new collection rather than changing it in place.
		/// </summary>
		private ObservableCollection<ConditionDefinitionViewModel> _CurrentlyAvailableDefinitionViewModels;
		private bool _CanAddAndRemoveConditions = true;
		private bool _CanChangeOperations = true;
		private bool _CanSelectMultipleValues = true;
		private bool _CanExtendSampleValues = true;
		private bool _IsIndicatingEmptyFilter = true;
		private bool _IsRelativeDateTimeEnabled;
		private bool _IsShowingHiddenConditions;
		/// <summary>
		/// Attribute keys to pin, in display order; null is handled as an empty list by
		/// UpdatePinnedConditions.
		/// </summary>
		private IList<ushort> _PinnedDefinitions;

		#endregion

		#region Construction

		public FilterConditionEditorViewModel(ChangeableCollectionWrapper<ConditionDescription> model, IAbstractInspectionPlanModel inspectionPlanModel, IDictionary<AbstractAttributeDefinition, Entity> visibleAttributes,
			IDictionary<FieldDefinition, Entity> fieldDefinitions, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null, bool conditionsMustBeUnique = true) : base(model)
		{
			if (inspectionPlanModel == null) throw new ArgumentNullException("inspectionPlanModel");

			_InspectionPlanModel = inspectionPlanModel;

			_SampleValueService = sampleValueService;
			_SampleValueSortInfo = sampleValueSortInfo;
			_ConditionsMustBeUnique = conditionsMustBeUnique;

			SetAttributeDefinition(visibleAttributes);
			_FieldDefinitions = fieldDefinitions;

			// Needs both _AttributeDefinitions and _FieldDefinitions set, and must run before any
			// condition view model is created, because each one receives this list.
			CreateAvailableDefinitionViewModels();

			// Live filtering on IsPinned makes the view re-check its filter when a condition's
			// IsPinned changes. The view must exist before CreateConditionViewModelsFromModel,
			// whose pinning step calls Refresh on it.
			ConditionViewModelsView = new ListCollectionView(ConditionViewModels) {IsLiveFiltering = true, LiveFilteringProperties = {nameof(FilterConditionViewModel.IsPinned)}};
			CreateConditionViewModelsFromModel();

			// Subscribed last so the initial build does not pass through ModelOnChanged.
			Model.Changed += ModelOnChanged;
		}

		/// <summary>
		/// Starts from an empty model and takes the entity's definitions from the inspection plan
		/// configuration; field definitions are offered only when showFieldConditions is true.
		/// </summary>
		public FilterConditionEditorViewModel(IAbstractInspectionPlanModel inspectionPlanModel, Entity entity, ISampleValueService sampleValueService = null, ISampleValueSortInfo sampleValueSortInfo = null,
			bool showFieldConditions = false, bool conditionsMustBeUnique = true) : this(
			new ChangeableCollectionWrapper<ConditionDescription>(Enumerable.Empty<ConditionDescription>()), inspectionPlanModel, inspectionPlanModel.Configuration.GetAvailableDefinitions(entity),
			showFieldConditions ? FieldDefinitions.GetAvailableDefinitions(entity) : new Dictionary<FieldDefinition, Entity>(), sampleValueService, sampleValueSortInfo, conditionsMustBeUnique)
		{
		}

		#endregion

		#region Events

		public event EventHandler<EventArgs> Changed;

		/// <summary>
		/// Copies the editor-wide flags onto the new condition so it matches the current settings;
		/// IsPinned and Changed are set up later in Register.
		/// </summary>
		private FilterConditionViewModel CreateFilterConditionViewModel(ConditionDescription description, ushort? key = null)
		{
			FilterConditionViewModel vm;

			if (key != null)
			{
				vm = new FilterConditionViewModel(description, key.Value, _InspectionPlanModel, _CurrentlyAvailableDefinitionViewModels, _SampleValueService, _SampleValueSortInfo, true, _ConditionsMustBeUnique);
			}
			else
			{
				vm = new FilterConditionViewModel(description, _InspectionPlanModel, _CurrentlyAvailableDefinitionViewModels, _SampleValueService, _SampleValueSortInfo, true, _ConditionsMustBeUnique);
			}

			vm.CanChangeOperation = _CanChangeOperations;
			vm.CanSelectMultipleValues = _CanSelectMultipleValues;
			vm.CanExtendSampleValues = _CanExtendSampleValues;
			vm.IsRelativeDateTimeEnabled = _IsRelativeDateTimeEnabled;

			return vm;
		}

		private string BuildSearchFilterString()
		{
			// FilterNull drops null entries from Model.Collection before it is turned into a
			// string.
			return ConditionDescriptionParser.ConditionsToString(Conditions.FilterNull());
		}

		/// <summary>
		/// Runs for every registered condition's Changed event. VerifyUniqueDefinitions runs first,
		/// so if it throws, Save is not reached and the model keeps its previous contents.
		/// </summary>
		private void ConditionChanged(object sender, EventArgs eventArgs)
		{
			VerifyUniqueDefinitions();

			Save();

			RaisePropertyChanged(nameof(HasConditions));
			RaisePropertyChanged(nameof(SearchFilter));
			RaisePropertyChanged(nameof(HasHiddenConditions));
		}

		private void ConditionViewModelsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// A move only changes order, so registration and saving are skipped; this also covers
			// the moves that UpdatePinnedConditions makes.
			if (args.Action == NotifyCollectionChangedAction.Move) return;

			VerifyUniqueDefinitions();

			// On a Reset, such as Clear, OldItems is null, so cleared items are not unregistered
			// here. CreateConditionViewModelsFromModel unregisters them itself before clearing.
			if (args.OldItems != null)
				Unregister(args.OldItems.OfType<FilterConditionViewModel>());

			if (args.NewItems != null)
				Register(args.NewItems.OfType<FilterConditionViewModel>());

			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				CreateAvailableDefinitionViewModels();
			}

			Save();

			RaisePropertyChanged(nameof(HasConditions));
			RaisePropertyChanged(nameof(SearchFilter));
			RaisePropertyChanged(nameof(HasHiddenConditions));
		}

		private void CreateConditionViewModelsFromModel()
		{
			// The handler is detached so that Clear and the following Inserts do not each trigger
			// Register and Save during the rebuild.
			ConditionViewModels.CollectionChanged -= ConditionViewModelsOnCollectionChanged;
			Unregister(ConditionViewModels);
			ConditionViewModels.Clear();

			foreach (var conditionDescription in Model.Collection)
				Insert(conditionDescription);

			// With the handler detached, the Inserts above registered nothing, so every new
			// condition is subscribed here in one pass.
			Register(ConditionViewModels);

			ConditionViewModels.CollectionChanged += ConditionViewModelsOnCollectionChanged;

			// Runs after the handler is attached again, so any empty condition removed while
			// unpinning is saved. Pinned conditions are moved to the front, and those moves are
			// ignored by the handler.
			UpdatePinnedConditions(_PinnedDefinitions);
		}

		private void ExecuteAdd()
		{
			// Save leaves out models whose SearchKey is null, so an added row is written to the
			// model only once it has a SearchKey.
			Insert(new AttributeConditionDescription());
		}

		private void ExecuteDelete(FilterConditionViewModel vm)
		{
			if (vm == null) return;
			// The Remove triggers ConditionViewModelsOnCollectionChanged, which unregisters the
			// condition and saves.
			ConditionViewModels.Remove(vm);
		}

		#endregion

		#region Functions

		private IEnumerable<ConditionDefinitionViewModel> GetConditionDefinitions()
		{
			// Rows with no selected definition are skipped, so empty rows never take part in the
			// uniqueness check.
			return ConditionViewModels
				.Where(vm => vm.SelectedDefinitionViewModel != null)
				.Select(vm => vm.SelectedDefinitionViewModel);
		}

		private bool IsToBePinned(FilterConditionViewModel viewModel)
		{
			// Only attribute definitions can be pinned; a field definition gives null here and so
			// returns false.
			var attributeDefinition = (viewModel.SelectedDefinitionViewModel as AttributeConditionDefinitionViewModel)?.Definition;

			return _PinnedDefinitions != null && attributeDefinition != null && viewModel.SelectedDefinitionViewModel != null && _PinnedDefinitions.Contains(attributeDefinition.Key);
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Save passes this as sender and condition view models raise their own changes, so both
		/// are ignored; only a change raised by another party rebuilds the list.
		/// </summary>
		private void ModelOnChanged(object sender, ChangeRaisedEventArgs args)
		{
			// Prevent recursions and only react to Model changes that came from the outside
			if (args.RaisedBy != this && !ConditionViewModels.Contains<object>(args.RaisedBy))
			{
				CreateConditionViewModelsFromModel();
				RaisePropertyChanged(nameof(HasConditions));
			}
		}

		private void CreateAvailableDefinitionViewModels()
		{
			// The old collection is unsubscribed so it no longer raises AddCommand changes once it
			// is replaced.
			if (_CurrentlyAvailableDefinitionViewModels != null)
			{
				_CurrentlyAvailableDefinitionViewModels.CollectionChanged -= CurrentlyAvailableDefinitionViewModelsOnCollectionChanged;
			}

			var conditionDefinitionViewModels = new List<ConditionDefinitionViewModel>();
			conditionDefinitionViewModels.AddRange(_AttributeDefinitions.Select(kvp => new AttributeConditionDefinitionViewModel(kvp.Key, kvp.Value)));
			// Field definitions follow the attribute definitions; each one's display text is
			// looked up in QdbResources by its FieldName.
			conditionDefinitionViewModels.AddRange(_FieldDefinitions.Select(field => new FieldConditionDefinitionViewModel(field.Key, field.Value,
				ResourceHelper.Get<QdbResources>(field.Key.FieldName))));

			_CurrentlyAvailableDefinitionViewModels = new ObservableCollection<ConditionDefinitionViewModel>(conditionDefinitionViewModels);
			_CurrentlyAvailableDefinitionViewModels.CollectionChanged += CurrentlyAvailableDefinitionViewModelsOnCollectionChanged;
			HasDefinitionViewModels = _CurrentlyAvailableDefinitionViewModels.Any();
		}

		private void CurrentlyAvailableDefinitionViewModelsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// AddCommand returns a new RelayCommand on every read, so raising its change makes
			// bindings fetch a fresh command and check CanExecute again.
			RaisePropertyChanged(nameof(AddCommand));
		}

		private void Register(IEnumerable<FilterConditionViewModel> conditionViewModels)
		{
			foreach (var f in conditionViewModels)
				Register(f);
		}

		private void Register(FilterConditionViewModel filterConditionViewModel)
		{
			filterConditionViewModel.Changed += ConditionChanged;
			// When adding and removing is disabled, every registered condition is pinned;
			// otherwise only those whose attribute key is in _PinnedDefinitions.
			filterConditionViewModel.IsPinned = !_CanAddAndRemoveConditions || IsToBePinned(filterConditionViewModel);
			filterConditionViewModel.CanChangeOperation = _CanChangeOperations;
		}

		private void Save()
		{
			// The order follows ConditionViewModels, including the pinned-first order, and rows
			// without a SearchKey are left out.
			Model.Collection = ConditionViewModels
				.Select(vm => vm.Model)
				.Where(m => m.SearchKey != null);

			// Passing this marks the change as raised by this editor, so ModelOnChanged ignores
			// it.
			Model.RaiseChanged(this);
			RaiseChanged();
		}

		private void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Replaces the pinned key list and applies it to the existing conditions right away.
		/// </summary>
		public void SetPinnedDefinitions(IList<ushort> pinnedDefinitions)
		{
			_PinnedDefinitions = pinnedDefinitions;

			UpdatePinnedConditions(_PinnedDefinitions);
			RaisePropertyChanged(nameof(HasHiddenConditions));
		}

		private void Unregister(IEnumerable<FilterConditionViewModel> conditionViewModels)
		{
			foreach (var f in conditionViewModels)
				Unregister(f);
		}

		private void Unregister(FilterConditionViewModel vm)
		{
			vm.Changed -= ConditionChanged;
			vm.Cleanup();
		}

		private void UpdateConditionViewModelViewFilter()
		{
			// The pinned-only filter applies only when conditions cannot be added or removed and
			// hidden conditions are not being shown.
			if (!_CanAddAndRemoveConditions && !_IsShowingHiddenConditions)
				ConditionViewModelsView.Filter = o => ((FilterConditionViewModel)o).IsPinned;
			else
				ConditionViewModelsView.Filter = null;
		}

		private void UpdatePinnedConditions(IList<ushort> definitionsToPin)
		{
			var pinnedDefinitionKeys = definitionsToPin ?? new List<ushort>();

			// handle pinned conditions whose definitions are no longer pinned
			foreach (var pinnedConditionViewModel in ConditionViewModels.Where(vm =>
				vm.IsPinned && vm.SelectedDefinitionViewModel is AttributeConditionDefinitionViewModel atVm && !pinnedDefinitionKeys.Contains(atVm.Key))
				.ToList())
			{
				// ToList above takes a snapshot first, because removing rows while enumerating
				// ConditionViewModels would throw. Unpinned rows with a value stay in the list;
				// empty ones are dropped.
				if (!string.IsNullOrEmpty(pinnedConditionViewModel.Value))
				{
					// unpin but keep elements that have a value
					pinnedConditionViewModel.IsPinned = false;
				}
				else
				{
					// remove unpinned and empty elements
					ConditionViewModels.Remove(pinnedConditionViewModel);
				}
			}

			// create map of pinned definitions
			var keyToViewModelMap = new Dictionary<ushort, FilterConditionViewModel>();
			ConditionViewModels
				.Where(vm => vm.SelectedDefinitionViewModel is AttributeConditionDefinitionViewModel)
				.ForEach(vm => keyToViewModelMap.AddValue((vm.SelectedDefinitionViewModel as AttributeConditionDefinitionViewModel).Key, vm));

			// pin configured pinned definitions
			foreach (var key in pinnedDefinitionKeys.Reverse())
			{
				if (keyToViewModelMap.ContainsKey(key))
				{
					var index = ConditionViewModels.IndexOf(keyToViewModelMap[key]);
					ConditionViewModels.Move(index, 0);
					keyToViewModelMap[key].IsPinned = true;
				}
			}

			// Applies the current filter again after IsPinned flags and positions have changed.
			ConditionViewModelsView.Refresh();
		}

		public void Insert(ConditionDescription conditionDescription)
		{
			// When the collection handler is attached, the Add also registers and saves the new
			// condition.
			ConditionViewModels.Add(CreateFilterConditionViewModel(conditionDescription));
		}

		private void VerifyUniqueDefinitions()
		{
			// check for duplicates
			var duplicates = GetConditionDefinitions()
				.GroupBy(d => d)
				.GroupBy(d => d)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key)
				.ToArray();

			// Any duplicate aborts the caller with InvalidOperationException.
			if (duplicates.Length != 0)
				throw new InvalidOperationException("Attribute definitions have to be unique");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Adding needs add and remove to be allowed, a non-empty set of attribute definitions, and
		/// CanAddAdditionalDefinition.
		/// </summary>
		public System.Windows.Input.ICommand AddCommand => new RelayCommand(ExecuteAdd, () => CanAddAndRemoveConditions && !_AttributeDefinitions.IsNullOrEmpty() && CanAddAdditionalDefinition);

		/// <summary>
		/// Pinned conditions cannot be deleted, even when deleting is otherwise allowed.
		/// </summary>
		public System.Windows.Input.ICommand DeleteCommand => new RelayCommand<FilterConditionViewModel>(ExecuteDelete, f => f != null && CanAddAndRemoveConditions && !f.IsPinned);

		public System.Windows.Input.ICommand HideHiddenConditionsCommand => new RelayCommand(() => { IsShowingHiddenConditions = false; });

		public System.Windows.Input.ICommand ShowHiddenConditionsCommand => new RelayCommand(() => { IsShowingHiddenConditions = true; });

		public bool HasDefinitionViewModels { get; private set; }

		public bool CanAddAndRemoveConditions
		{
			get { return _CanAddAndRemoveConditions; }
			set
			{
				// Set returns false when the value is unchanged, so the command, filter and
				// hidden-state updates are skipped.
				if (!Set(ref _CanAddAndRemoveConditions, value)) return;
				RaisePropertyChanged(nameof(AddCommand));
				RaisePropertyChanged(nameof(DeleteCommand));
				RaisePropertyChanged(nameof(HasHiddenConditions));
				UpdateConditionViewModelViewFilter();
			}
		}

		public bool CanChangeOperations
		{
			get { return _CanChangeOperations; }
			set
			{
				if (!Set(ref _CanChangeOperations, value)) return;

				ConditionViewModels.ForEach(m => m.CanChangeOperation = value);
			}
		}

		public bool CanAddAdditionalDefinition
		{
			get
			{
				// only allowed if only pinned conditions and one not in use definition exists
				if (ConditionViewModels.All(m => m.IsPinned)) return true;

				return ConditionViewModels.Any(m => m.CanChangeDefinition);
			}
		}

		public bool CanSelectMultipleValues
		{
			get { return _CanSelectMultipleValues; }
			set
			{
				// Unlike CanChangeOperations, the value is pushed to every condition even when it
				// did not change.
				Set(ref _CanSelectMultipleValues, value);
				ConditionViewModels.ForEach(m => m.CanSelectMultipleValues = value);
			}
		}

		public bool CanExtendSampleValues
		{
			get { return _CanExtendSampleValues; }
			set
			{
				Set(ref _CanExtendSampleValues, value);
				ConditionViewModels.ForEach(m => m.CanExtendSampleValues = value);
			}
		}

		public ListCollectionView ConditionViewModelsView { get; }

		public IEnumerable<ConditionDescription> Conditions => Model.Collection;

		public bool HasConditions => Model.Collection.Any();
		/// <summary>
		/// Always false while conditions can be added and removed. While hidden rows are shown, any
		/// unpinned row counts. Otherwise only unpinned rows with valid content count.
		/// </summary>
		public bool HasHiddenConditions => CanAddAndRemoveConditions ? false : IsShowingHiddenConditions ? ConditionViewModels.Any(vm => vm.IsPinned == false) : ConditionViewModels.Any(vm => vm.IsPinned == false && vm.HasValidContent);

		public bool IsIndicatingEmptyFilter
		{
			get { return _IsIndicatingEmptyFilter; }
			set { Set(ref _IsIndicatingEmptyFilter, value); }
		}

		public bool IsRelativeDateTimeEnabled
		{
			get { return _IsRelativeDateTimeEnabled; }
			set { Set(ref _IsRelativeDateTimeEnabled, value); }
		}

		public bool IsShowingHiddenConditions
		{
			get { return _IsShowingHiddenConditions; }
			set
			{
				if (!Set(ref _IsShowingHiddenConditions, value)) return;
				UpdateConditionViewModelViewFilter();
			}
		}

		public string SearchFilter
		{
			get { return BuildSearchFilterString(); }
			set
			{
				// If parsing fails the model is left unchanged, but the property change is still
				// raised so a bound text box shows the current filter again. On success the
				// definition list is rebuilt before the conditions, so the new conditions receive
				// the new list.
				if (ConditionDescriptionParser.TryParse(value, _AttributeDefinitions.Keys, _FieldDefinitions.Keys, out var conditions))
				{
					Model.Collection = conditions;
					CreateAvailableDefinitionViewModels();
					CreateConditionViewModelsFromModel();
				}
				RaisePropertyChanged(nameof(SearchFilter));
			}
		}

		#endregion

		public override void Cleanup()
		{
			base.Cleanup();
			// Detaches from the model and from each condition; Unregister also calls Cleanup on
			// every condition view model.
			Model.Changed -= ModelOnChanged;
			Unregister(ConditionViewModels);
		}

		private void SetAttributeDefinition(IDictionary<AbstractAttributeDefinition, Entity> visibleAttributes)
		{
			// Only the first entry's entity is checked. When it is Measurement, a copy is made
			// that leaves out the attribute whose key is 1; otherwise the dictionary passed in is
			// used as it is.
			if (visibleAttributes.Any() && visibleAttributes.First().Value == Entity.Measurement)
			{
				_AttributeDefinitions = new Dictionary<AbstractAttributeDefinition, Entity>();
				foreach (var att in visibleAttributes.Where(att => att.Key.Key != 1))
				{
					_AttributeDefinitions.Add(att);
				}
			}
			else
			{
				_AttributeDefinitions = visibleAttributes;
			}
		}
	}
}
