using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// The inspection plan or measurement entity whose raw data holds the defects, images and
	/// volumes of a defect element.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DefectImageSourceType))]
	public enum DefectImageSourceType
	{
		Measurement,
		Value,
		Part,
		Characteristic,
	}
}
