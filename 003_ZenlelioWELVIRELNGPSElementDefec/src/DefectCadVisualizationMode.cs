using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// The shape each defect gets on the CAD model.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DefectCadVisualizationMode))]
	public enum DefectCadVisualizationMode
	{
		Sphere,
		Box,
		Voxels,
	}
}
