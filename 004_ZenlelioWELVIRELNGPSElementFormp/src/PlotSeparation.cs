/*
 * None, the default, or separation by measurement or segment; the attributes attach
 * LocalizableEnumConverter and property metadata.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(PlotSeparation))]
	public enum PlotSeparation
	{
		None,
		ByMeasurement,
		BySegment
	}
}
