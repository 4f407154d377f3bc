/*
 * Offers a property-grid dropdown of defect color providers. The constructor asks a reflection
 * scanner for the concrete, browsable subclasses of DefectColorProviderBase in this assembly and
 * creates one instance of each. It wraps each instance as an item named after the provider and
 * sorts the items by name. Selection is compared by runtime type rather than by instance, so
 * several edited values count as one choice when they share a class. RefreshRequested repeats that
 * check and selects the matching item, or clears the selection when the values differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Property.ViewModels
{
   public class DefectColorProviderPropertyViewModel : EnumViewModelBase<DefectColorProviderBase>
   {
      #region constructors

      public DefectColorProviderPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
         : base(model, metadata)
      {
         // The type comparer treats two provider instances of the same class as one value, so
         // several edited objects holding the same provider kind show a single selection instead
         // of "different values".
         HasDifferentValues = !Model.Values.HasOneDistinctValue(out object selectedValue, TypeComparer);

         Type[] scanResult = new DefectColorProviderScanner().Scan();
         var items = new List<IEnumItemViewModel>();
         // Activator.CreateInstance needs a public parameterless constructor; a scanned type
         // without one throws here and the whole view model fails to build.
         foreach (Type t in scanResult)
            items.Add(MakeItem((DefectColorProviderBase)Activator.CreateInstance(t), selectedValue));

         items = items.OrderBy(i => i.Name).ToList();
         Items = items;
      }

      #endregion

      private static readonly TypeComparer<object> TypeComparer = new TypeComparer<object>();

      protected override void RefreshRequested()
      {
         HasDifferentValues = !Model.Values.HasOneDistinctValue(out object selectedValue, TypeComparer);

         if (!HasDifferentValues)
         {
            Type selectedModelType = selectedValue?.GetType();
            // Items hold fresh instances made in the constructor, not the model's own objects, so
            // the match is by type; a null value or an unscanned type leaves SelectedItem null.
            SelectedItem = Items.FirstOrDefault(item => item.Model.GetType() == selectedModelType);
         }
         else
            SelectedItem = null;
      }

      #region private methods

      private static IEnumItemViewModel MakeItem(DefectColorProviderBase defectColorProvider, object selectedValue)
      {
         // The last argument pre-selects the item whose class equals the class of the current
         // single value.
         return new EnumItemViewModel(defectColorProvider, defectColorProvider.Name, null, defectColorProvider.Name,
            selectedValue != null && selectedValue.GetType() == defectColorProvider.GetType());
      }

      #endregion

      #region DefectColorProviderPropertyViewModel

      #region DefectColorProviderScanner 

      /// <summary>
      /// Scanner for all DefectColorProviderBase
      /// </summary>
      private class DefectColorProviderScanner : Scanner
      {
         /// <inheritdoc />
         protected override Type[] ScanAssembly(System.Reflection.Assembly assembly)
         {
            // A type is listed only if it carries a BrowsableAttribute (inherited ones count) and
            // the first one found says true; a type with no attribute at all is excluded.
            return assembly.GetTypes()
               .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(DefectColorProviderBase)))
               .Select(t => new
               {
                  t, atts = (System.ComponentModel.BrowsableAttribute[])t.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true)
               })
               .Where(d => d.atts.Length > 0)
               .Where(d => d.atts[0].Browsable)
               .Select(d => d.t).ToArray();
         }

         /// <summary>
         /// Only the assembly that contains this view model is searched, so providers defined
         /// elsewhere never appear.
         /// </summary>
         protected override System.Reflection.Assembly[] ScannableAssemblies => new System.Reflection.Assembly[] { GetType().Assembly };
      }

      #endregion

      #endregion
   }
}
