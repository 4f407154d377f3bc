// Stand-in for the data-service client library: attribute keys with a fixed meaning.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public static class WellKnownKeys
	{
		public static class Characteristic
		{
			public const ushort LowerSpecificationLimit = 2110;
			public const ushort UpperSpecificationLimit = 2111;
			public const ushort LowerWarningLimit = 8014;
			public const ushort UpperWarningLimit = 8015;
		}

		public static class Measurement
		{
			public const ushort Time = 4;

			/// <summary>The aggregation interval (a catalog attribute) and the aggregation time of aggregated measurements.</summary>
			public static readonly ushort[] AggregatedMeasurementKeys = { 100, 101 };
		}

		public static class Value
		{
			public const ushort MeasuredValue = 1;

			/// <summary>The statistics that aggregated values carry besides the measured value (mean, standard deviation, range, nested figures and counts).</summary>
			public static readonly ushort[] AggregatedValueKeys = { 21000, 21001, 21002, 21003, 21004, 21005, 21006, 21007, 21008, 21009, 21010, 21011, 21012 };
		}
	}
}
