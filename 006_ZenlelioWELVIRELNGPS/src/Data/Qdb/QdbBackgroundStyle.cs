/*
 * Localized settings for background styling from measurement data. The data source can be all
 * fetched measurements, the current measurement or a bound variable. The tendency reference is
 * either the nominal value or the middle of tolerance. Each enum also names itself as the resource
 * type for its property metadata.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(QdbBackgroundStyleDataSourceType))]
	public enum QdbBackgroundStyleDataSourceType {
		AllFetchedMeasurements,
		CurrentMeasurement,
		BoundVariable
	}

	/// <summary>
	/// Nominal is zero, so it is the default reference.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(QdbBackgroundStyleTendencyReference))]
	public enum QdbBackgroundStyleTendencyReference {
		Nominal,
		MiddleOfTolerance
	}
}
