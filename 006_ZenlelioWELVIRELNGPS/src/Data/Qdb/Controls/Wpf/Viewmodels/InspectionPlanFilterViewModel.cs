/*
 * Edits a characteristic filter model for an inspection plan. It mirrors the model's criteria into
 * bindable flags and a condition editor, and writes user changes back to the model. Refresh copies
 * the model into this state, and UpdatePreview rebuilds criteria and virtual attribute filters
 * from that state and writes them back. Attach subscribes to the Changed events of the model and
 * the editor. Both methods detach first, so that their own writes cannot trigger each other, and
 * _IsAttached makes UpdatePreview a no-op in that window. With a null or disconnected plan, the
 * constructor stops early and leaves the editor and the parts-only model null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Zenlelio.WELVIREL.Collections;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using ICommand = Zenlelio.WELVIREL.PiWeb.UI.Commanding.ICommand;
using Command = Zenlelio.WELVIREL.PiWeb.UI.Commanding.Command;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using IMessenger = Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessenger;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class InspectionPlanFilterViewModel : ViewModelBase<Filter>, ISampleValueService, IDisposable
	{
		/// <summary>
		/// Criteria on the control key appear as the OnlyControlCharacteristics checkbox rather
		/// than as editor rows. Criteria on the tolerance key are hidden from the editor but
		/// carried over by GetFilterCriterias.
		/// </summary>
		private const ushort ControlCharacteristicKey = 2006;
		private const ushort ToleranceRefinementAcceptanceKey = 2342;

		/// <summary>
		/// The dispatcher is captured at construction, so event callbacks are marshalled to the
		/// thread that created this instance.
		/// </summary>
		private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;
		private readonly IAbstractInspectionPlanModel _InspectionPlanModel;

		private IDisposable _Subscription;

		private bool _OnlyControlCharacteristics;
		private bool _OnlyOverlayCharacteristics;
		private bool _OnlyCharacteristicsWithDepth;
		private int _Depth;
		private bool _OnlyToleratedCharacteristics;
		private string _Path;
		private bool _IsAttached;

		public InspectionPlanFilterViewModel(Filter model, IAbstractInspectionPlanModel inspectionPlan, bool overlayFilterEnabled) : base(model)
		{
			_InspectionPlanModel = inspectionPlan;
			OverlayFilterEnabled = overlayFilterEnabled;

			// On this early return Refresh never runs, so _IsAttached stays false and the property
			// setters never write to the model.
			if (_InspectionPlanModel == null || !_InspectionPlanModel.IsConnected)
				return;

			PartsOnlyModel = new FilteringInspectionPlanModel(_InspectionPlanModel, new Filter()) { ShowPartsOnly = true };

			// Each visible characteristic attribute, apart from the two hidden keys, becomes a
			// selectable criterion mapped to Entity.Characteristic.
			FilterConditionEditorViewModel = new FilterConditionEditorViewModel(
				new ChangeableCollectionWrapper<ConditionDescription>(Enumerable.Empty<ConditionDescription>()),
				_InspectionPlanModel,
				GetInspectionPlanFilterCriterias(_InspectionPlanModel).ToDictionary(d => d, d => Entity.Characteristic),
				new Dictionary<FieldDefinition, Entity>(),
				this,
				null,
				true);

			ControlCharacteristicsFilterEnabled = _InspectionPlanModel.IsConnected && _InspectionPlanModel.Configuration.GetDefinition(ControlCharacteristicKey) != null;
			// Refresh loads the model's current state and ends with Attach, which enables
			// UpdatePreview.
			Refresh();
		}

		/// <summary>
		/// A new Command is built on every read of this property.
		/// </summary>
		public ICommand ResetCommand => new Command(ExecuteReset);
		public IMessenger Messenger => MessengerInstance;

		public FilteringInspectionPlanModel PartsOnlyModel { get; }
		public FilterConditionEditorViewModel FilterConditionEditorViewModel { get; }

		public bool ControlCharacteristicsFilterEnabled { get; }

		public bool OnlyControlCharacteristics
		{
			get => _OnlyControlCharacteristics;
			set
			{
				// Set returns true only when the value changes. UpdatePreview then does nothing
				// while detached, which is the case inside Refresh.
				if (Set(ref _OnlyControlCharacteristics, value))
					UpdatePreview();
			}
		}

		public bool OverlayFilterEnabled { get; }

		public bool OnlyOverlayCharacteristics
		{
			get => _OnlyOverlayCharacteristics;
			set
			{
				if (Set(ref _OnlyOverlayCharacteristics, value))
					UpdatePreview();
			}
		}

		public bool OnlyCharacteristicsWithDepth
		{
			get => _OnlyCharacteristicsWithDepth;
			set
			{
				if (Set(ref _OnlyCharacteristicsWithDepth, value))
					UpdatePreview();
			}
		}

		public int Depth
		{
			get => _Depth;
			set
			{
				if (Set(ref _Depth, value))
					UpdatePreview();
			}
		}

		public bool OnlyToleratedCharacteristics
		{
			get => _OnlyToleratedCharacteristics;
			set
			{
				if (Set(ref _OnlyToleratedCharacteristics, value))
					UpdatePreview();
			}
		}

		/// <summary>
		/// Writes straight to Model.Root and raises PropertyChanged, but it does not call
		/// UpdatePreview.
		/// </summary>
		public PathInformation RootPart
		{
			get => Model.Root;
			set
			{
				if (Model.Root != value)
				{
					Model.Root = value;
					RaisePropertyChanged();
				}
			}
		}

		public string Path
		{
			get => _Path;
			set
			{
				if (Set(ref _Path, value))
					UpdatePreview();
			}
		}

		private void ExecuteReset()
		{
			if (FilterConditionEditorViewModel == null)
				return;

			ClearFilter();
		}

		private void Attach()
		{
			// The previous subscription is disposed first, so repeated Attach calls never stack
			// event handlers.
			_Subscription?.Dispose();
			_Subscription = new CompositeDisposable
			{
				Observable.FromEventPattern(Model, nameof(Model.Changed)).ObserveOn(_Dispatcher).Subscribe(e => Refresh()),
				Observable.FromEventPattern(FilterConditionEditorViewModel, nameof(FilterConditionEditorViewModel.Changed)).ObserveOn(_Dispatcher).Subscribe(e => UpdatePreview())
			};
			_IsAttached = true;
		}

		private void Detach()
		{
			_Subscription?.Dispose();
			_IsAttached = false;
		}

		private AbstractAttributeDefinition[] GetInspectionPlanFilterCriterias(IAbstractInspectionPlanModel model)
		{
			var attributeDefinitionCollection = new List<AbstractAttributeDefinition>();
			foreach (var definition in model.Configuration.CharacteristicAttributes)
			{
				if (Common.VerifyConfiguration.IsVisible(definition) &&
				    definition.Key != ToleranceRefinementAcceptanceKey &&
				    definition.Key != ControlCharacteristicKey)
					attributeDefinitionCollection.Add(definition);
			}

			return attributeDefinitionCollection.ToArray();
		}

		/// <summary>
		/// Resets the model to the default criteria with a null root and path and no virtual
		/// filters, then reloads the flags. When updatePreview is true, it then writes the flags
		/// back, so the root is recomputed from them.
		/// </summary>
		private void ClearFilter(bool updatePreview = true)
		{
			var characteristicCriterias = QdbDataProviderHelper.GetDefaultInspectionPlanFilterCriteria(_InspectionPlanModel);
			var virtualAttributeFilters = new VirtualAttributeFilter[0];
			SetFilter(null, null, characteristicCriterias, virtualAttributeFilters);
			Refresh();

			if (updatePreview)
				UpdatePreview();
		}

		private void Refresh()
		{
			// Detaching first stops the flag writes below from calling UpdatePreview, which would
			// rewrite the model while it is being read.
			Detach();
			try
			{
				// Starts false on each reload. A control-key criterion with value "1" sets it true
				// and one with "0" keeps it false; any other value falls through to the editor as
				// an ordinary condition.
				OnlyControlCharacteristics = false;
				FilterConditionEditorViewModel.ConditionViewModels.Clear();
				foreach (var condition in Model.CharacteristicCriterias)
				{
					if (condition.Definition == null)
						continue;

					if (condition.Definition.Key == ControlCharacteristicKey)
					{
						if (condition.Value == "0" || condition.Value == "1")
						{
							OnlyControlCharacteristics = condition.Value == "1";
							continue;
						}
					}

					// Tolerance-key criteria stay out of the editor. They remain in
					// Model.CharacteristicCriterias, and GetFilterCriterias copies them back from
					// there.
					if (condition.Definition.Key != ToleranceRefinementAcceptanceKey)
						FilterConditionEditorViewModel.Insert(condition);
				}
			}
			catch
			{
				// On any exception the editor is emptied, but the virtual filter flags and the
				// path below are still loaded.
				FilterConditionEditorViewModel.ConditionViewModels.Clear();
			}

			var depthFilterCriteria = Model.VirtualAttributeFilters.OfType<CharacteristicDepthFilter>().FirstOrDefault();
			OnlyCharacteristicsWithDepth = depthFilterCriteria != null;
			// Without a depth filter, the depth defaults to 1, so enabling the checkbox later
			// starts from depth 1.
			Depth = depthFilterCriteria?.CharacteristicDepth ?? 1;
			Path = Model.CharacteristicPath;

			OnlyToleratedCharacteristics = Model.VirtualAttributeFilters.OfType<ToleratedCharacteristicsFilter>().FirstOrDefault() != null;
			OnlyOverlayCharacteristics = Model.VirtualAttributeFilters.OfType<OverlayEntityFilter>().FirstOrDefault() != null;
			Attach();
		}

		private void UpdatePreview()
		{
			if (!_IsAttached)
				return;

			Detach();

			// Model event handling is switched off while SetFilter writes its four properties,
			// then switched back on before re-attaching.
			Model.DisableEventHandling();

			var characteristicCriterias = GetFilterCriterias();
			var virtualAttributeFilters = GetVirtualAttributeFilters();
			// The root is kept only when it is not the default root, or when any criterion or
			// virtual filter exists. For example, if RootPart.IsRoot is true and there are no
			// conditions or flags, the root is written as null.
			var filterRoot = !IsDefaultInspectionPlanFilterRootPart(RootPart) || !characteristicCriterias.IsNullOrEmpty() || !virtualAttributeFilters.IsNullOrEmpty() ? RootPart : null;
			SetFilter(filterRoot, Path, characteristicCriterias, virtualAttributeFilters);

			Model.EnableEventHandling(false);
			Attach();
		}

		private bool IsDefaultInspectionPlanFilterRootPart(PathInformation part)
		{
			return part != null && part.IsRoot;
		}

		private AttributeConditionDescription[] GetFilterCriterias()
		{
			var attributeConditionDescriptions = new List<AttributeConditionDescription>();

			foreach (var characteristicCriteria in Model.CharacteristicCriterias)
			{
				// Tolerance-key criteria are copied from the current model because the editor
				// never holds them.
				if (characteristicCriteria.Definition?.Key == ToleranceRefinementAcceptanceKey)
					attributeConditionDescriptions.Add(characteristicCriteria);
			}
			attributeConditionDescriptions.AddRange(FilterConditionEditorViewModel.Conditions.OfType<AttributeConditionDescription>());

			// The Equal "1" condition on the control key is added only if the configuration
			// defines that key.
			if (OnlyControlCharacteristics && ControlCharacteristicsFilterEnabled && _InspectionPlanModel.IsConnected)
				attributeConditionDescriptions.Add(new AttributeConditionDescription(_InspectionPlanModel.Configuration.GetDefinition(ControlCharacteristicKey), Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation.Equal, "1"));

			return attributeConditionDescriptions.ToArray();
		}

		private VirtualAttributeFilter[] GetVirtualAttributeFilters()
		{
			var virtualAttributeFilters = new List<VirtualAttributeFilter>();

			if (OnlyCharacteristicsWithDepth)
				virtualAttributeFilters.Add(CharacteristicDepthFilter.Create(Depth));

			if (OnlyToleratedCharacteristics)
				virtualAttributeFilters.Add(new ToleratedCharacteristicsFilter());

			if (OnlyOverlayCharacteristics)
				virtualAttributeFilters.Add(new OverlayEntityFilter());

			return virtualAttributeFilters.ToArray();
		}

		private void SetFilter(PathInformation root, string path, AttributeConditionDescription[] characteristicCriterias, VirtualAttributeFilter[] virtualAttributeFilters)
		{
			Model.Root = root;
			Model.CharacteristicPath = path;
			Model.CharacteristicCriterias = characteristicCriterias;
			Model.VirtualAttributeFilters = virtualAttributeFilters;
		}

		/// <summary>
		/// rootPart and extendedSearch are ignored. The values come from the plan's catalogs for
		/// the definition and are returned as an already completed task.
		/// </summary>
		public Task<SampleValue[]> GetSampleValuesAsync(AbstractAttributeDefinition definition, PathInformation rootPart, bool extendedSearch = false)
		{
			return Task.FromResult(QdbDataProviderHelper.GetCatalogAttributeSampleValues(_InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs, definition));
		}

		/// <summary>
		/// Disposing the subscription stops the Refresh and UpdatePreview callbacks from the model
		/// and the editor.
		/// </summary>
		public void Dispose()
		{
			_Subscription?.Dispose();
		}
	}
}
