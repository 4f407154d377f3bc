using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// What defects are grouped by: their measurement, their characteristic, or the value of a
	/// formula evaluated for each defect.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DefectGroupingMode))]
	public enum DefectGroupingMode
	{
		Measurement,
		Characteristic,
		Property,
	}
}
