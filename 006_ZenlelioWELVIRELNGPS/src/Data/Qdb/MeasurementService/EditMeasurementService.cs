/*
 * Tracks which measurement group is selected for editing, moves that selection, creates
 * measurements, writes typed attribute values into the current measurement, and commits or reverts
 * changes through the measurement store. The selection lives in SelectedMeasurementUuids, and the
 * last non-empty selector passed to Update lives in _CurrentSearchCriteriaSelector. Every
 * selection change ends in Update, which checks the selection against the current measurements and
 * raises SelectedMeasurementUuidsChanged. Value changes reported by the measurement service also
 * run Update, with the Empty selector, so the stored selector is reused. Attribute values pass
 * through GetTypedValue, which first maps catalogue entries to numeric keys for attributive
 * measured values and then converts by attribute type or resolves a catalogue entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	public class EditMeasurementService : IEditMeasurementService
	{
		#region Private members

		/// <summary>
		/// Shared zero-length array assigned when a selection step finds no measurement group.
		/// </summary>
		private static readonly Guid[] EmptyUuids = new Guid[0];
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly IMeasurementService _MeasurementService;
		private readonly IDataBindingService _DataBindingService;
		private readonly IEditMeasurementServiceDependencies _EditMeasurementServiceDependencies;
		private readonly IMeasurementStore _MeasurementStore;
		/// <summary>
		/// Last non-empty selector given to Update; it stays null until the first such call, and
		/// Update does nothing while it is null.
		/// </summary>
		private SearchCriteriaSelector _CurrentSearchCriteriaSelector;

		#endregion Private members

		#region Constructor

		public EditMeasurementService(IMeasurementStore measurementStore,
			IInspectionPlanLookupService inspectionPlanLookupService,
			ISearchCriteriaManager searchCriteriaManager,
			IMeasurementService measurementService,
			IDataBindingService dataBindingService,
			IEditMeasurementServiceDependencies editMeasurementServiceDependencies)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_EditMeasurementServiceDependencies = editMeasurementServiceDependencies ?? throw new ArgumentNullException(nameof(editMeasurementServiceDependencies));
			_MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));

			// Any change to measurement values reruns selection reconciliation, so the selection
			// follows measurements that were added or removed elsewhere.
			_MeasurementService.MeasurementValuesChanged += OnMeasurementValuesChanged;
			HighlightCurrentMeasurement = true;
		}

		private void OnMeasurementValuesChanged(object sender, MeasurementValuesChangedEventArgs args)
		{
			// Empty leaves _CurrentSearchCriteriaSelector as it is, so the check runs against the
			// last real selector, while the event is raised with Empty.
			Update(SearchCriteriaSelector.Empty);
		}

		/// <summary>
		/// Keeps the selection only if the group found by the last selected UUID holds exactly the
		/// selected UUIDs. Otherwise it selects the last group. Example: with 5 groups and the last
		/// UUID at index 2, group 2 is kept if its UUID set matches; if not, group 4 is selected.
		/// </summary>
		private void UpdateSelectedMeasurementUuids()
		{
			// If the current search selector is not present in the search criteria manager anymore
			// we keep the old selected measurement uuids unchanged.
			if (_CurrentSearchCriteriaSelector?.IsDefaultLayer(_SearchCriteriaManager) != true)
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(_CurrentSearchCriteriaSelector);
			if (currentMeasurements == null)
				return;

			var newMeasurementIndex = currentMeasurements.Count - 1;
			if (SelectedMeasurementUuids.Length > 0)
			{
				var selectionIndex = currentMeasurements.IndexOf(SelectedMeasurementUuids.Last());
				if (selectionIndex >= 0)
					newMeasurementIndex = selectionIndex;
			}

			var newSelectedMeasurement = currentMeasurements[newMeasurementIndex];
			// SetEquals ignores order and duplicates, so a reordered but identical group does not
			// count as a change.
			if (newSelectedMeasurement == null || !new HashSet<Guid>(SelectedMeasurementUuids).SetEquals(newSelectedMeasurement.Select(m => m.UUID)))
				SelectedMeasurementUuids = currentMeasurements[currentMeasurements.Count - 1]?.Measurements.Select(m => m.UUID).ToArray() ?? new Guid[0];
		}

		/// <summary>
		/// True when any hyper reference on the element is an editable-measurement action.
		/// </summary>
		public static bool HasEditableMeasurementHyperRefAction(Element.Element element)
		{
			return element.HyperRef.Any(href => href is EditableMeasurementHyperRefAction);
		}

		#endregion Private metods

		#region Private Events

		private void RaiseChanged(SearchCriteriaSelector searchCriteriaSelector)
		{
			// Subscribers receive the selector passed to Update, which may be Empty even though a
			// stored selector was used.
			SelectedMeasurementUuidsChanged?.Invoke(this, new SearchCriteriaSelectorEventArgs(searchCriteriaSelector));
		}

		#endregion Private Events

		#region Private Methods

		/// <summary>
		/// A string is matched against entry descriptions: blank or whitespace-only text gives
		/// null, and text that matches nothing throws. Any other value is converted to a 16-bit
		/// index, e.g. 3 gives catalogue[3], and it throws when the conversion fails or no entry
		/// exists at that index.
		/// </summary>
		private static CatalogEntry GetCatalogueEntry(Catalog catalogue, AttributeDefinition[] catalogColumns, object value)
		{
			if (catalogue == null)
				return null;

			var stringValue = value as string;
			if (stringValue != null)
			{
				if (stringValue.Trim().Length > 0)
				{
					//Try to get the value by its description
					var catalogEntry = catalogue.CatalogEntries.FirstOrDefault(entry => stringValue == entry.GetDescription(catalogColumns));
					if (catalogEntry != null)
						return catalogEntry;

					throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidCatalogueValue", stringValue, catalogue.Name));
				}
			}
			else
			{
				short index;
				if (Zenlelio.WELVIREL.PiWeb.Common.Util.TryConvert.ToInt16(value, out index) && catalogue[index] != null)
					return catalogue[index];
				else
					throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidCatalogueEntryIndex", index, catalogue.Name));
			}

			return null;
		}

		/// <summary>
		/// Creates the typed values according to this QueryAttribute[] Configuration
		/// </summary>
		/// <param name="dataBindingSource"></param>
		/// <param name="key">The key of the attributes definition</param>
		/// <param name="value">the missing typed value</param>
		/// <returns>Typed value on success, and untyped value on failure</returns>
		private object GetTypedValue(IDataBindingSource dataBindingSource, ushort key, object value)
		{
			// Without a configuration nothing can be typed, so the value is dropped as null.
			if (_InspectionPlanLookupService.Configuration == null)
				return null;

			// Unknown attribute keys throw instead of being stored untyped.
			var definition = _InspectionPlanLookupService.Configuration.GetDefinition(key);
			if (definition == null)
				throw new ArgumentException(ResourceHelper.Format<QdbResources>("InvalidAttributeKey", key));

			// For the measured value of an attributive characteristic, this turns a catalogue
			// entry into its numeric key, so the AttributeDefinition branch below converts a
			// number.
			value = ConvertCatalogEntryToCatalogIndexForAttributiveCharacteristics(dataBindingSource, key, value);

			var attrDef = definition as AttributeDefinition;
			if (attrDef != null)
			{
				if (value == null)
					return null;

				string valueAsString = value as string;
				// Only the empty string counts as no value; whitespace goes on to the type
				// conversion.
				if (valueAsString != null && string.IsNullOrEmpty(valueAsString))
					return null;

				switch (attrDef.Type)
				{
					case AttributeType.String:
						return Convert.ToString(value);
					case AttributeType.Date:
						var dateTime = Convert.ToDateTime(value);
						// The ticks are kept and only the kind is set to Local, so no time-zone
						// shift is applied; a value read as 12:00 stays 12:00.
						return new DateTime(dateTime.Ticks, DateTimeKind.Local);
					case AttributeType.Float:
						// Convert parses strings with the current culture and throws when the
						// value cannot be converted.
						return Convert.ToDouble(value);
					case AttributeType.Integer:
						return Convert.ToInt32(value);
					default:
						return null;
				}
			}
			// Any definition that is not an AttributeDefinition is handled as a catalogue
			// attribute; a ready CatalogEntryDescription is returned as its entry without lookup.
			var cEntryDescription = value as CatalogEntryDescription;
			if (cEntryDescription != null)
				return cEntryDescription.Entry;

			// If Catalogs is null the catalogue is null and the result is null; a definition that
			// is not a CatalogAttributeDefinition fails the cast.
			return GetCatalogueEntry(
				_InspectionPlanLookupService.Catalogs?[((CatalogAttributeDefinition)definition).Catalog],
				_InspectionPlanLookupService.Configuration?.CatalogAttributes,
				value);
		}

		/// <summary>
		/// Special handling for Attributive Characteristics: PiWeb expects
		/// the measurement attribute "measurement value" to be of type double/integer.
		/// However, catalogue entries are provided in the inspection plan.
		/// Due to the (older) inspection plan structure and in order to improve usability,
		/// default measurements are created with the catalogue entry of the first row,
		/// ignoring its assigned value. If the row values were used, the first row
		/// (highest tolerance) would be "embedded" inside the attributive characteristic's
		/// tolerance and hence propagated to its parent characteristics.
		/// AMS (R16) expects the attribute to be the integer key of the as specified in the inspection plan.
		/// </summary>
		private object ConvertCatalogEntryToCatalogIndexForAttributiveCharacteristics(IDataBindingSource dataBindingSource, ushort key, object value)
		{
			// Only the measured-value key is remapped; every other key passes through unchanged.
			if (key != WellKnownKeys.Value.MeasuredValue || _InspectionPlanLookupService.Configuration == null)
				return value;

			var cEntryDescription = value as CatalogEntryDescription;
			if (cEntryDescription != null)
			{
				// Example: a description whose entry key is 2 becomes 2.0.
				return Convert.ToDouble(cEntryDescription.Entry.Key);
			}

			if (dataBindingSource == null)
				return value;

			// Only the first bound entity decides whether the characteristic is attributive.
			var characteristic = _DataBindingService.GetEntities(dataBindingSource, false).FirstOrDefault();
			if (characteristic != null && characteristic.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.AT)
			{
				var catalogUuid = characteristic.GetMeasurementValueCatalogUuid();
				if (catalogUuid != null)
				{
					var catalog = _InspectionPlanLookupService.Catalogs[catalogUuid.Value];
					// A string that names no entry in the characteristic's catalogue throws from
					// GetCatalogueEntry rather than passing through.
					var catalogEntry = GetCatalogueEntry(catalog, _InspectionPlanLookupService.Configuration.CatalogAttributes, value);
					if (catalogEntry != null)
						return Convert.ToDouble(catalogEntry.Key);
				}
			}

			return value;
		}

		/// <summary>
		/// Replaces the selection with the UUIDs of the group at selectedIndex, or with an empty
		/// array if that entry is null, then runs Update with a selector for the element's page.
		/// </summary>
		private void SelectMeasurementIndex(Element.Element element, IMeasurementViewCollection pageData, int selectedIndex)
		{
			if (element?.Page == null)
				return;

			SelectedMeasurementUuids = pageData[selectedIndex]?.Measurements.Select(m => m.UUID).ToArray() ?? EmptyUuids;

			Update(SearchCriteriaSelector.Create(element.Page, element));
		}

		#endregion Private Methods

		#region IEditMeasService Methods

		/// <summary>
		/// UUIDs of the measurements in the selected group; the last one serves as the anchor for
		/// every index lookup in this class.
		/// </summary>
		public Guid[] SelectedMeasurementUuids
		{
			get;
			private set;
		} = new Guid[0];

		public bool HighlightCurrentMeasurement
		{
			get;
			set;
		}

		public bool HasChanges
		{
			get
			{
				return _MeasurementStore.HasChanges;
			}
		}

		public event EventHandler<SearchCriteriaSelectorEventArgs> SelectedMeasurementUuidsChanged;

		/// <summary>
		/// The Empty selector leaves the stored selector in place; any other selector replaces it
		/// before reconciliation and the event.
		/// </summary>
		public void Update(SearchCriteriaSelector searchCriteriaSelector)
		{
			if (searchCriteriaSelector != SearchCriteriaSelector.Empty)
				_CurrentSearchCriteriaSelector = searchCriteriaSelector;

			if (_CurrentSearchCriteriaSelector == null)
				return;

			UpdateSelectedMeasurementUuids();

			RaiseChanged(searchCriteriaSelector);
		}

		/// <summary>
		/// Returns -1 when input is not allowed or no measurements exist. With a selection it
		/// returns the last UUID's position, which is -1 if that UUID is gone. Without a selection
		/// it returns the last index, e.g. 3 for 4 groups.
		/// </summary>
		public int GetSelectedMeasurementIndex(IDataBindingSource dataBindingSource)
		{
			if (!IsMeasurementInputAllowed(dataBindingSource))
				return -1;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(dataBindingSource);
			if (currentMeasurements == null)
				return -1;

			if (Enumerable.Any(SelectedMeasurementUuids))
				return currentMeasurements.IndexOf(SelectedMeasurementUuids.Last());

			return currentMeasurements.Count - 1;
		}

		public bool IsMeasurementInputAllowed(IDataBindingSource dataBindingSource)
		{
			// A layer returned by GetAmsLayer means history is shown, and history is read-only
			// here.
			var showHistory = _SearchCriteriaManager.GetAmsLayer(dataBindingSource.SearchCriteriaSelector) != null;

			// Measurements grouped by attribute are also closed to input.
			return !showHistory && _MeasurementService.GetAllMeasurements(dataBindingSource)?.GroupingType != GroupingType.Attribute;
		}

		public void SelectMeasurement(Element.Element element, int measurementIndex)
		{
			// Direct selection is ignored until something is selected, so it cannot start a
			// selection.
			if (element?.Page == null || !SelectedMeasurementUuids.Any() || !IsMeasurementInputAllowed(element))
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(element);
			if (currentMeasurements == null)
				return;

			SelectMeasurementIndex(element, currentMeasurements, measurementIndex);
		}

		public void SelectNextMeasurement(Element.Element element)
		{
			if (element?.Page == null || _SearchCriteriaManager.IsAms(element) || SelectedMeasurementUuids.Length == 0)
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(element);
			if (currentMeasurements == null)
				return;

			// Clamped to the last group: with 5 groups and the selection at 4 it stays at 4. If
			// the anchor UUID is missing, IndexOf gives -1 and the result is 0.
			var idx = Math.Min(currentMeasurements.IndexOf(SelectedMeasurementUuids.Last()) + 1, currentMeasurements.Count - 1);
			SelectMeasurementIndex(element, currentMeasurements, idx);
		}

		public void SelectPreviousMeasurement(Element.Element element)
		{
			if (element?.Page == null || _SearchCriteriaManager.IsAms(element) || SelectedMeasurementUuids.Length == 0)
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(element);
			if (currentMeasurements == null)
				return;

			// Clamped at 0; a missing anchor gives max(0, -2) = 0, so the first group is selected.
			var idx = Math.Max(0, currentMeasurements.IndexOf(SelectedMeasurementUuids.Last()) - 1);
			SelectMeasurementIndex(element, currentMeasurements, idx);
		}

		public void SelectLastMeasurement(Element.Element element)
		{
			if (element?.Page == null || _SearchCriteriaManager.IsAms(element))
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(element);
			if (currentMeasurements == null)
				return;

			SelectMeasurementIndex(element, currentMeasurements, currentMeasurements.Count - 1);
		}

		public void SelectFirstMeasurement(Element.Element element)
		{
			if (element?.Page == null || _SearchCriteriaManager.IsAms(element))
				return;

			var currentMeasurements = _MeasurementService.GetAllMeasurements(element);
			if (currentMeasurements == null)
				return;

			SelectMeasurementIndex(element, currentMeasurements, 0);
		}

		public void SetMeasurementAttribute(Element.Element element, ushort? key, object value)
		{
			if (element?.Page == null || !key.HasValue)
				return;

			if (!IsMeasurementInputAllowed(element))
				return;

			var parentPartUuid = element.GetParentPartUuid(_InspectionPlanLookupService, _MeasurementService);
			if (parentPartUuid == null)
				return;

			// GetTypedValue may throw for an unknown key or an invalid catalogue value before
			// anything is set; a missing current measurement makes the call a no-op.
			_MeasurementService.GetCurrentMeasurement(element)?.SetValue(key.Value, parentPartUuid.Value, GetTypedValue(element, key.Value, value));
		}

		public void CreateMeasurement(Element.Element element, bool initializeWithPreviousAttributes)
		{
			if (element?.Page == null || _SearchCriteriaManager.IsAms(element))
				return;

			var partUuid = element.GetParentPartUuid(_InspectionPlanLookupService, _MeasurementService);
			// Unlike SetMeasurementAttribute, which returns quietly, creation requires a single
			// parent part and throws when it cannot be determined.
			if (partUuid == null)
				throw new InvalidOperationException(ResourceHelper.Get<QdbResources>("PartSelectionAmbiguous"));

			// Attributes are copied from the first selected measurement that belongs to the same
			// part; otherwise the new measurement starts without attributes.
			var initialAttributes = initializeWithPreviousAttributes ? SelectedMeasurementUuids.Select(id => _MeasurementService[id]).Where(m => m != null && m.PartUuid == partUuid.Value).Select(m => m.Attributes).FirstOrDefault() : null;
			var measurementUuid = Guid.NewGuid();
			var measurement = new Measurement(measurementUuid, partUuid.Value, (MeasurementValue[])null, initialAttributes) { Time = DateTime.Now };

			// The handler is detached while adding, so the change event cannot run Update with the
			// old selection before the new measurement is selected.
			_MeasurementService.MeasurementValuesChanged -= OnMeasurementValuesChanged;
			_MeasurementStore.Add(new[] { measurement });
			_MeasurementService.MeasurementValuesChanged += OnMeasurementValuesChanged;

			var searchCriteriaSelector = SearchCriteriaSelector.Create(element.Page, element);

			var currentMeasurements = _MeasurementService.GetAllMeasurements(searchCriteriaSelector);
			// When the page has no measurement view yet, default views are created for it and the
			// lookup is retried once.
			if (currentMeasurements == null)
			{
				_EditMeasurementServiceDependencies.InitializeDefaultMeasurementViewsForPages(new[] { element.Page });
				currentMeasurements = _MeasurementService.GetAllMeasurements(searchCriteriaSelector);
			}

			var newMeasurement = currentMeasurements?[currentMeasurements.IndexOf(measurementUuid)];
			if (newMeasurement != null)
				SelectedMeasurementUuids = newMeasurement.Measurements.Select(m => m.UUID).ToArray();
			else
				SelectedMeasurementUuids = EmptyUuids;

			// Reconciles the new selection and notifies subscribers with the page selector.
			Update(searchCriteriaSelector);
		}

		public void CommitChanges()
		{
			_MeasurementStore.Commit();
		}

		public void RevertChanges(Page page)
		{
			// RevertChanges returns without touching the store when it reports no pending changes.
			if (!HasChanges)
				return;

			_MeasurementStore.RevertChanges();
		}

		#endregion IEditMeasService Methods
	}
}
