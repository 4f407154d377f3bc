/*
 * Lists the color modes offered for this image. Each member is tied by EnumPropertyMetadata to a
 * resource entry, and LocalizableEnumConverter turns values into localized text.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
   using System.ComponentModel;

   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

   using IngpsResources = NGPS.Element.InteractiveElements.Resources.InteractiveElementsResources;

   [EnumPropertyMetadata(ResourceType = typeof(InteractiveSelritraImageColorMode))]
   [TypeConverter(typeof(LocalizableEnumConverter))]
   public enum InteractiveSelritraImageColorMode
   {
      [EnumPropertyMetadata(Name = nameof(IngpsResources.InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenBlue), ResourceType = typeof(InteractiveSelritraImageColorMode))]
      ToleranceUsage_RedGreenBlue,

      [EnumPropertyMetadata(Name = nameof(IngpsResources.InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenRed), ResourceType = typeof(InteractiveSelritraImageColorMode))]
      ToleranceUsage_RedGreenRed,

      /// <summary>
      /// Resource names are taken with nameof, so a renamed or removed resource entry stops the
      /// build instead of leaving a missing label.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsResources.InteractiveSelritraImageColorMode_TrafficLight), ResourceType = typeof(InteractiveSelritraImageColorMode))]
      TrafficLight
   }
}
