/*
 * Static accessors for localized texts, each keyed by its own property name through nameof.
 * Renaming a property therefore also renames the key it looks up. Every access looks the text up
 * again through ResourceHelper, and no result is cached. This type is the resource owner for all
 * of the keys.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.Resources
{
	/// <summary>
	/// The texts of the interactive elements. Each property gives the localized text of its own
	/// name, or the name itself where no text exists.
	/// </summary>
	public sealed class InteractiveElementsResources
	{
		/// <summary>
		/// The private constructor prevents instances; only the static members are meant for use.
		/// </summary>
		private InteractiveElementsResources()
		{
		}

		/// <summary>
		/// The key equals the property name, so this property looks up
		/// "CadDeviationAnalysis_ColorDistribution_Continuous". Every other property works the same
		/// way.
		/// </summary>
		public static string CadDeviationAnalysis_ColorDistribution_Continuous => Get(nameof(CadDeviationAnalysis_ColorDistribution_Continuous));

		public static string CadDeviationAnalysis_ColorDistribution_Discrete => Get(nameof(CadDeviationAnalysis_ColorDistribution_Discrete));

		public static string CadDeviationAnalysis_DevationColorScheme_None => Get(nameof(CadDeviationAnalysis_DevationColorScheme_None));

		public static string CadDeviationAnalysis_DevationColorScheme_RedGreenBlue => Get(nameof(CadDeviationAnalysis_DevationColorScheme_RedGreenBlue));

		public static string CadDeviationAnalysis_DevationColorScheme_RedGreenRed => Get(nameof(CadDeviationAnalysis_DevationColorScheme_RedGreenRed));

		public static string InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenBlue => Get(nameof(InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenBlue));

		public static string InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenRed => Get(nameof(InteractiveSelritraImageColorMode_ToleranceUsage_RedGreenRed));

		public static string InteractiveSelritraImageColorMode_TrafficLight => Get(nameof(InteractiveSelritraImageColorMode_TrafficLight));

		public static string MeasurementsCadVisualizationMode_Cylinder => Get(nameof(MeasurementsCadVisualizationMode_Cylinder));

		public static string MeasurementsCadVisualizationMode_Line => Get(nameof(MeasurementsCadVisualizationMode_Line));

		public static string MeasurementsCadVisualizationMode_Sphere => Get(nameof(MeasurementsCadVisualizationMode_Sphere));

		public static string MeasurementsCadVisualizationMode_Tube => Get(nameof(MeasurementsCadVisualizationMode_Tube));

		public static string ValueFillMode_Colored => Get(nameof(ValueFillMode_Colored));

		public static string ValueFillMode_None => Get(nameof(ValueFillMode_None));

		public static string ValueFillMode_ToleranceUsage => Get(nameof(ValueFillMode_ToleranceUsage));

		/// <summary>
		/// All the properties go through this method, so the resource lookup is changed in this one
		/// place.
		/// </summary>
		private static string Get(string key)
		{
			// Passing typeof(InteractiveElementsResources) selects the resource set that belongs
			// to this type.
			return ResourceHelper.Get(typeof(InteractiveElementsResources), key);
		}
	}
}
