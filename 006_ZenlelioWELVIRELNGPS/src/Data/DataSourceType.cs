/*
 * Sets whether bound data uses all fetched measurements or only the last one.
 * AllFetchedMeasurements is zero, so it is the default.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Data {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(DataSourceType))]
	public enum DataSourceType {
		AllFetchedMeasurements,
		LastMeasurement
	}
}
