/*
 * Two tolerance colour schemes, the first being the zero default; the attributes attach
 * LocalizableEnumConverter and property metadata.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(ToleranceColorScheme))]
	public enum ToleranceColorScheme
	{
		ToleranceUsage_RedGreenBlue,
		ToleranceUsage_RedGreenRed,
	}
}
