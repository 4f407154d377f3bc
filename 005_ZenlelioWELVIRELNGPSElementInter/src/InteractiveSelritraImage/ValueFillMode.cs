/*
 * Lists the fill choices for values: none, a plain color, or tolerance usage. Each member names
 * its resource entry, and LocalizableEnumConverter renders the text.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
   using System.ComponentModel;

   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

   using IngpsResources = NGPS.Element.InteractiveElements.Resources.InteractiveElementsResources;

   [TypeConverter(typeof(LocalizableEnumConverter))]
   [EnumPropertyMetadata(ResourceType = typeof(ValueFillMode))]
   public enum ValueFillMode
   {
      /// <summary>
      /// None has value 0, so an unset field of this type means no fill.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsResources.ValueFillMode_None), ResourceType = typeof(ValueFillMode))]
      None,
      
      [EnumPropertyMetadata(Name = nameof(IngpsResources.ValueFillMode_Colored), ResourceType = typeof(ValueFillMode))]
      Colored,
      
      [EnumPropertyMetadata(Name = nameof(IngpsResources.ValueFillMode_ToleranceUsage), ResourceType = typeof(ValueFillMode))]
      ToleranceUsage,
   }
}
