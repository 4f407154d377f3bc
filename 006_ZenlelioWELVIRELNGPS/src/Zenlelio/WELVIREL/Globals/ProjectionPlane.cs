/*
 * Localized projection planes, all six axis pairs plus automatic and automatic mirrored.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Globals {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(ProjectionPlane))]
	public enum ProjectionPlane {
		XY,
		YX,
		XZ,
		ZX,
		YZ,
		ZY,
		Auto,
		AutoMirror
	}
}
