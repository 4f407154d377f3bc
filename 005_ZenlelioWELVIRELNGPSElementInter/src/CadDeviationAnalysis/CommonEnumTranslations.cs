namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
   using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

   using IngpsProperties = NGPS.Element.InteractiveElements.Resources.InteractiveElementsResources;

   /// <summary>
   /// Both the enum and its values take localized names from the interactive elements resources for
   /// the property grid.
   /// </summary>
   [EnumPropertyMetadata(ResourceType = typeof(ColorDistribution))]
   public enum ColorDistribution
   {
      /// <summary>
      /// Colours change smoothly across the scale.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsProperties.CadDeviationAnalysis_ColorDistribution_Continuous), ResourceType = typeof(ColorDistribution))]
      Continuous,

      /// <summary>
      /// Colours change in separate steps.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsProperties.CadDeviationAnalysis_ColorDistribution_Discrete), ResourceType = typeof(ColorDistribution))]
      Discrete
   }

   /// <summary>
   /// Defines the possible color schemes for deviation visualization in the CAD deviation analysis.
   /// </summary>
   [EnumPropertyMetadata(ResourceType = typeof(ColorScheme))]
   public enum ColorScheme
   {
      /// <summary>
      /// No predefined color scheme is used.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsProperties.CadDeviationAnalysis_DevationColorScheme_None), ResourceType = typeof(ColorScheme))]
      None,

      /// <summary>
      /// A color scheme with red and green tones.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsProperties.CadDeviationAnalysis_DevationColorScheme_RedGreenRed), ResourceType = typeof(ColorScheme))]
      RedGreenRed,

      /// <summary>
      /// A color scheme with red, green, and blue tones.
      /// </summary>
      [EnumPropertyMetadata(Name = nameof(IngpsProperties.CadDeviationAnalysis_DevationColorScheme_RedGreenBlue), ResourceType = typeof(ColorScheme))]
      RedGreenBlue
   }
}
