using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
	/// <summary>
	/// How a grouping key picks its colour: by the order in which keys occur, or the key itself read
	/// as the colour's index.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(ColorSchemeIndexMode))]
	public enum ColorSchemeIndexMode
	{
		ByOccurence,
		ByIndex,
	}
}
