/*
 * Byte-sized ways to group data, from Measurement at zero to Value at three. They are localized,
 * and the metadata takes its resources from this enum's own type.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Data {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DataGroupingType))]
	public enum DataGroupingType : byte {
		Measurement,
		Characteristic,
		Part,
		Value
	}
}
