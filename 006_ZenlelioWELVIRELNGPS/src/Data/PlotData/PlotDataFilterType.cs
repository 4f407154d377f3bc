/*
 * Byte-sized, localized filter targets: measurement, characteristic or value, counted from zero.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum PlotDataFilterType : byte {
		Measurement,
		Characteristic,
		Value
	}
}
