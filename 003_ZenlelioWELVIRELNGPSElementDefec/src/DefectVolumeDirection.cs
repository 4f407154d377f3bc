using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// The slice direction of a volume element; with Dynamic the viewer picks it.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DefectVolumeDirection))]
	public enum DefectVolumeDirection
	{
		Dynamic,
		X,
		Y,
		Z,
	}
}
