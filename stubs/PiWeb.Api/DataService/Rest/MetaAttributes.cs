// Stand-in for the data-service client library: the keys of the attributes with a fixed meaning, by entity
// (the name of parts and characteristics, the warning limits, the measurement time, the measured value).
// The name keys are chosen by this stand-in; the others are those of WellKnownKeys.
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class MetaAttributes
	{
		public static class Part
		{
			public const ushort PartName = 1001;

			/// <summary>The part's name as a text attribute; it reads the same as <see cref="PartName"/>.</summary>
			public const ushort TxtPartName = 1002;
		}

		public static class Characteristic
		{
			public const ushort CharName = 2001;
			public const ushort WarningLimitLower = WellKnownKeys.Characteristic.LowerWarningLimit;
			public const ushort WarningLimitUpper = WellKnownKeys.Characteristic.UpperWarningLimit;
		}

		public static class Measurement
		{
			public const ushort MeasTime = WellKnownKeys.Measurement.Time;
		}

		public static class Value
		{
			public const ushort LocalValue = WellKnownKeys.Value.MeasuredValue;
		}
	}
}
