/*
 * Lets a property grid pick one of the inspection plan's catalogs as the value of attribute 12005
 * for the selected items. The constructor takes the item provider and plan from the wrapped grid
 * view model and builds the items once. RefreshRequested later re-reads the selected items' values
 * and marks the matching catalog or clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class MeasurementValueCatalogEditorViewModel : EnumViewModelBase<object>
	{
		readonly IAttributeItemProviderViewModel _AttributeItemProviderViewModel;

		readonly AbstractInspectionPlanModel _InspectionPlan;

		public MeasurementValueCatalogEditorViewModel(IPropertyConnector propertyConnector, IPropertyMetadata metadata = null)
			: base(propertyConnector, metadata)
		{
			// Only the first object from GetWrappedObjects(1) is used; if it is not an
			// AttributePropertyGridViewModelBase, both fields stay null and Items is never set.
			var measurementPropGridViewModel = Model.GetWrappedObjects(1).FirstOrDefault() as AttributePropertyGridViewModelBase;

			if (measurementPropGridViewModel != null)
			{
				_AttributeItemProviderViewModel = measurementPropGridViewModel.ItemProvider;
				_InspectionPlan = measurementPropGridViewModel.Model;
				Items = MakeItems();
			}
		}

		private IReadOnlyList<IEnumItemViewModel> MakeItems()
		{
			var items = new List<IEnumItemViewModel>();

			ushort attributeId;
			// Returns null when Model.Name is not a ushort or the configuration has no definition
			// for it.
			if (!ushort.TryParse(Model.Name, out attributeId) || _AttributeItemProviderViewModel.Configuration.GetDefinition(attributeId)  == null)
			{
				return null;
			}

			// Any other defined attribute number is rejected with an exception.
			if (attributeId != 12005)
			{
				throw new ArgumentException(string.Format("Attempt to use {0} for another attribute than K{1}: {2}", typeof(MeasurementValueCatalogEditorViewModel), (ushort)12005, Model.Name));
			}

			var attributeItemViewModel = _AttributeItemProviderViewModel.SelectedItems;

			object currentValue;
			// A null item or a missing attribute contributes a null value to the comparison.
			HasDifferentValues = !CompareHelper.HasOneDistinctValue(attributeItemViewModel.Select(x => x?[attributeId]?.Value), out currentValue);

			foreach (Catalog catalog in _InspectionPlan.Catalogs)
			{
				var catalogId = catalog.Uuid.ToString();
				// Items are keyed by the catalog Uuid string. If every selected item holds that
				// same string, this catalog starts selected; mixed values select none.
				var isSelected = !HasDifferentValues && Equals(catalogId, currentValue);
				items.Add(new EnumItemViewModel(catalogId, catalog.Name, isSelected));
			}

			return items;
		}

		protected override void RefreshRequested()
		{
			ushort attributeId;
			// Skips the refresh until the provider exists, is initialized and the attribute is
			// defined.
			if (_AttributeItemProviderViewModel == null ||!_AttributeItemProviderViewModel.IsInitialized || !ushort.TryParse(Model.Name, out attributeId) || _AttributeItemProviderViewModel.Configuration.GetDefinition(attributeId) == null)
			{
				return;
			}

			var attributeItemViewModels = _AttributeItemProviderViewModel.SelectedItems;
			HasDifferentValues = !CompareHelper.HasOneDistinctValue(attributeItemViewModels.Select(a => a?[attributeId]?.Value), out var currentValue);

			if (HasDifferentValues)
			{
				SelectedItem = null;
				return;
			}

			// If no item matches the shared value, the selection is left unchanged.
			IEnumItemViewModel selectedItem = Items.FirstOrDefault(item => Equals(item.Model, currentValue));

			if (selectedItem != null)
				selectedItem.IsSelected = true;
		}
	}
}
