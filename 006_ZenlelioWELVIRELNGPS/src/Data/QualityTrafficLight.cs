/*
 * Localized settings for a quality traffic light: how values are classified, which color scheme is
 * used, and how the light switches.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// The criterion used to classify: page status flag, tolerance limits, tolerance usage or
	/// tolerance exceedance.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum QualityTrafficLightClassificationType {
		PageStatusFlag,
		ToleranceLimits,
		ToleranceUsage,
		ToleranceExceedance
	}

	/// <summary>
	/// A three-color or two-color scheme, or free classification.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(QualityTrafficLightColors))]
	public enum QualityTrafficLightColors {
		RedYellowGreen,
		RedGreen,
		FreeClassification
	}

	/// <summary>
	/// Classic switching, or switching by the percentage out of tolerance.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(QualityTrafficLightSwitchingBehaviour))]
	public enum QualityTrafficLightSwitchingBehaviour {
		Classic,
		PercentOOT
	}
}
