using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// The cut-out of the detail view: a window of fixed size around the defects, the defects' own
	/// bounds with a margin, or the whole image.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DefectImageDetailScaling))]
	public enum DefectImageDetailScaling
	{
		Fixed,
		Tight,
		Full,
	}
}
