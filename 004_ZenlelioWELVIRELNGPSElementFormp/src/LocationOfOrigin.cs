/*
 * Two choices, Standard being the default zero value; the attributes attach
 * LocalizableEnumConverter and property metadata.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(LocationOfOrigin))]
	public enum LocationOfOrigin
	{
		Standard,
		Origin
	}
}
