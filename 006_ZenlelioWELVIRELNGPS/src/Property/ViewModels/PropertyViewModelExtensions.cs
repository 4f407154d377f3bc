/*
 * Registers default copy and paste actions on property view models whose value is a serializable
 * class, in one overload for typed connectors and one for untyped connectors that cast the value
 * to T. Copy needs a single shared, non-null value and stores it on the clipboard. Paste needs
 * clipboard data for T and assigns the retrieved value only when it is not null. In both,
 * performExecute separates the availability check from the action itself.
 */
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
  public static class PropertyViewModelExtensions
  {
    public static void RegisterDefaultCopyPasteActions<T>(this PropertyViewModelCommonBase<IPropertyConnector<T>> propertyViewModel) where T : class, ISerializable
    {
      propertyViewModel.RegisterCopyPasteActions(performExecute =>
      {
        var canCopy = !propertyViewModel.HasDifferentValues && propertyViewModel.Model.Value != null;
        if (canCopy && performExecute)
        {
          SerializableClipboardHelper.Store(propertyViewModel.Model.Value);
        }

        return canCopy;
      }, performExecute =>
      {
        // Availability depends only on the clipboard; if the retrieved value is null the model is
        // left unchanged, yet true is still returned.
        var canPaste = SerializableClipboardHelper.HasDataFor<T>();
        if (canPaste && performExecute)
        {
          var value = SerializableClipboardHelper.Get<T>(true);
          if (value != null)
          {
            propertyViewModel.Model.Value = value;
          }
        }

        return canPaste;
      });
    }

    public static void RegisterDefaultCopyPasteActions<T>(this PropertyViewModelCommonBase<IPropertyConnector> propertyViewModel) where T : class, ISerializable
    {
      propertyViewModel.RegisterCopyPasteActions(performExecute =>
      {
        var canCopy = !propertyViewModel.HasDifferentValues && propertyViewModel.Model.Value != null;
        if (canCopy && performExecute)
        {
          // The untyped model value is cast to T, so a value of another type throws
          // InvalidCastException here.
          SerializableClipboardHelper.Store((T)propertyViewModel.Model.Value);
        }

        return canCopy;
      }, performExecute =>
      {
        var canPaste = SerializableClipboardHelper.HasDataFor<T>();
        if (canPaste && performExecute)
        {
          var value = SerializableClipboardHelper.Get<T>(true);
          if (value != null)
          {
            propertyViewModel.Model.Value = value;
          }
        }

        return canPaste;
      });
    }
  }
}
