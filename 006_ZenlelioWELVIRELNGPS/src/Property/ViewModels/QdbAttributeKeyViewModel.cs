/*
 * Builds the choice list for a ushort attribute key. The list holds an optional "None" entry with
 * key 0, followed by the attribute definitions for the metadata's entity from a connected
 * inspection-plan service, sorted by description and limited to catalog attributes when
 * CatalogsOnly is set. The service is taken from the first wrapped object when that object is an
 * Element. The list is built once in the constructor. RefreshRequested only re-selects the item
 * matching the shared value, falls back to the first item, and clears the selection when the
 * values differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
  public class QdbAttributeKeyViewModel : EnumViewModelBase<ushort>
  {
    #region constructors

    public QdbAttributeKeyViewModel(IPropertyConnector<ushort> model, IPropertyMetadata metadata = null)
      : base(model, metadata)
    {
      var items = new List<IEnumItemViewModel>();
      HasDifferentValues = !ModelT.Values.HasOneDistinctValue(out var selectedValue);

      var service = Model.GetWrappedObjects(1).FirstOrDefault() as Element.Element;

      var qdbAttributeMetadata = metadata as QdbAttributePropertyMetadataAttribute;
      // Without this metadata type no items are added, and the list stays empty.
      if( qdbAttributeMetadata != null)
      {
        if (qdbAttributeMetadata.SupportNone)
        {
          items.Add(new EnumItemViewModel((ushort)0, ResourceHelper.Get<QdbAttributeKeyViewModel>("None"), HasDifferentValues == false && selectedValue == 0));
        }

        if ( service?.InspectionPlanService != null && service.InspectionPlanService.IsConnected )
        {
          items.AddRange(service.InspectionPlanService.Configuration.GetDefinitions(qdbAttributeMetadata.Entity).Where(d => !qdbAttributeMetadata.CatalogsOnly || d is PiWeb.Api.DataService.Rest.CatalogAttributeDefinition).OrderBy(a => a.Description).Select(d => new EnumItemViewModel(d.Key, d.Description, selectedValue == d.Key)));
        }

        // When the values agree but no item matches, for example a stored key 42 missing from the
        // definitions or a disconnected service, the "None" entry is selected. It is always first
        // here because SupportNone added it.
        if ( qdbAttributeMetadata.SupportNone && HasDifferentValues == false )
        {
          if (items.All(item => item.IsSelected == false))
          {
            items.First().IsSelected = true;
          }
        }
      }

      Items = items;

      Refresh();
    }

    #endregion

    #region methods

    protected override void RefreshRequested()
    {
      HasDifferentValues = !ModelT.Values.HasOneDistinctValue(out var selectedValue);

      if (!HasDifferentValues)
      {
        // If the shared value has no matching item, the first item is selected; with an empty
        // list, SelectedItem becomes null.
        SelectedItem = Items.FirstOrDefault(item => item.Model.Equals(selectedValue)) ?? Items.FirstOrDefault();
      }
      else
      {
        SelectedItem = null;
      }
    }

    #endregion
  }
}
