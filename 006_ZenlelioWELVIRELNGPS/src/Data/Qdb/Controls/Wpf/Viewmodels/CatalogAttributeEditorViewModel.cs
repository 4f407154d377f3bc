/*
 * Edits a catalog-valued inspection-plan attribute in the property grid as a choice among that
 * catalog's entries. The constructor finds the grid container that wraps the model and takes its
 * item provider and inspection plan. It then builds one item per catalog entry. RefreshRequested
 * later re-derives the selection from the current values of the selected items. When the model is
 * not wrapped by such a container, no items are built and refreshes return at once.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class CatalogAttributeEditorViewModel : EnumViewModelBase<object>
	{
		#region Protected Methods

		protected override void RefreshRequested()
		{
			if (_AttributeItemProviderViewModel == null || !_AttributeItemProviderViewModel.IsInitialized)
			{
				return;
			}

			// Model.Name must be the attribute key written as a number; any other name leaves the
			// selection unchanged.
			if (!ushort.TryParse(Model.Name, out ushort attributeKey))
			{
				return;
			}

			var inspectionPlanConfiguration = _AttributeItemProviderViewModel.Configuration;

			if (inspectionPlanConfiguration.GetDefinition(attributeKey) == null)
			{
				return;
			}

			IEnumerable<IAttributeValueProviderViewModel> selectedInterfaceViewModels = _AttributeItemProviderViewModel.SelectedItems;

			// HasDifferentValues has to be set before setting SelectedItem.
			HasDifferentValues = !selectedInterfaceViewModels.Select(item => item?[attributeKey]?.Value).HasOneDistinctValue(out object selectedValue);

			// When the selected items disagree on the value, the selection is cleared instead of
			// picking one entry.
			if (HasDifferentValues)
			{
				SelectedItem = null;
				return;
			}

			// The static Equals matches the shared value against each entry's model and handles a
			// null value without throwing.
			var viewModel = Items.FirstOrDefault(item => Equals(item.Model, selectedValue));
			if (viewModel != null)
			{
				viewModel.IsSelected = true;
			}
		}

		#endregion

		#region Public Constructors

		public CatalogAttributeEditorViewModel(IPropertyConnector propertyConnector, IPropertyMetadata metadata = null) : base(propertyConnector, metadata)
		{
			// Ignore PropertyContainers which are not part of PropertyGrid, e.g. PropertyContainer of ViewModelPropertyConnector
			if (!(Model.GetWrappedObjects(1).FirstOrDefault() is AttributePropertyGridViewModelBase container))
			{
				return;
			}

			_AttributeItemProviderViewModel = container.ItemProvider;
			_InspectionPlan = container.Model;
			Items = MakeItems();
		}

		#endregion

		#region Non-Public Methods

		private IReadOnlyList<IEnumItemViewModel> MakeItems()
		{
			var itemList = new List<IEnumItemViewModel>();

			// Convert.ToUInt16 throws a FormatException or an OverflowException when Model.Name is
			// not a number in the ushort range.
			var attributeKey = System.Convert.ToUInt16(Model.Name);
			if (!(_InspectionPlan.Configuration.GetDefinition(attributeKey) is CatalogAttributeDefinition attributeDefinition))
			{
				return itemList;
			}

			var catalog = _InspectionPlan.Catalogs[attributeDefinition.Catalog];
			if (catalog == null)
			{
				return itemList;
			}

			var entries = catalog.CatalogEntries;
			var selectedValues = _AttributeItemProviderViewModel.SelectedItems;
			HasDifferentValues = !selectedValues.Select(item => item[attributeKey].Value).HasOneDistinctValue(out var value);

			foreach (var entry in entries)
			{
				// An entry starts selected only when every selected item holds that same entry.
				var isSelected = !HasDifferentValues && Equals(entry, value);
				itemList.Add(new EnumItemViewModel(entry, entry.ToString(), isSelected));
			}

			return itemList;
		}

		#endregion

		#region Private Fields

		readonly IAttributeItemProviderViewModel _AttributeItemProviderViewModel;
		readonly AbstractInspectionPlanModel _InspectionPlan;

		#endregion
	}
}
