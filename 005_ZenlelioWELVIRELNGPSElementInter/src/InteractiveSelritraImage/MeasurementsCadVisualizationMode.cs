/*
 * Lists the shapes offered for drawing measurements. Each member names its resource entry through
 * EnumPropertyMetadata, and LocalizableEnumConverter renders the localized text.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
   using System.ComponentModel;

   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

   using IngpsResources = NGPS.Element.InteractiveElements.Resources.InteractiveElementsResources;

   [EnumPropertyMetadata(ResourceType = typeof(MeasurementsCadVisualizationMode))]
   [TypeConverter(typeof(LocalizableEnumConverter))]
   public enum MeasurementsCadVisualizationMode
   {
      /// <summary>
      /// Sphere is the first member and so has value 0, the default for an unset field of this
      /// type.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsResources.MeasurementsCadVisualizationMode_Sphere), ResourceType = typeof(MeasurementsCadVisualizationMode))]
      Sphere,

      [EnumPropertyMetadata(Name = nameof(IngpsResources.MeasurementsCadVisualizationMode_Cylinder), ResourceType = typeof(MeasurementsCadVisualizationMode))]
      Cylinder,

      [EnumPropertyMetadata(Name = nameof(IngpsResources.MeasurementsCadVisualizationMode_Line), ResourceType = typeof(MeasurementsCadVisualizationMode))]
      Line,

      [EnumPropertyMetadata(Name = nameof(IngpsResources.MeasurementsCadVisualizationMode_Tube), ResourceType = typeof(MeasurementsCadVisualizationMode))]
      Tube,
   }
}
