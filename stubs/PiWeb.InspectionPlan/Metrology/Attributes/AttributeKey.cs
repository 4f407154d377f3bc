// Stand-in for the outside metrology library: the attribute keys of the names, the limits, the measurement time and the
// measured value (stand-in keys, the same as in MetaAttributes and the tolerance-limit configuration).
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	public enum AttributeKey : ushort
	{
		PartName = MetaAttributes.Part.PartName,
		CharacteristicName = MetaAttributes.Characteristic.CharName,
		LowerTolerance = 2110,
		UpperTolerance = 2111,
		LowerScrapLimit = 2114,
		UpperScrapLimit = 2115,
		MaterialState = 2205,
		LowerControlLimit = 8012,
		UpperControlLimit = 8013,
		LowerWarningLimit = MetaAttributes.Characteristic.WarningLimitLower,
		UpperWarningLimit = MetaAttributes.Characteristic.WarningLimitUpper,
		MeasurementName = MetaAttributes.Measurement.MeasTime,
		ActualValue = MetaAttributes.Value.LocalValue
	}
}
