/*
 * Three tolerance drawing styles; the attributes attach LocalizableEnumConverter and property
 * metadata whose resource type is this enum.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(BarplotToleranceStyle))]
	public enum BarplotToleranceStyle
	{
		Step,
		ConnectedStep,
		Curve
	}
}
