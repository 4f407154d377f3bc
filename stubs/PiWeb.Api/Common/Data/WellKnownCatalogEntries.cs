// Stand-in for the data-service client library: the keys of catalog entries with a fixed meaning.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public static class WellKnownCatalogEntries
	{
		public static class Measurement
		{
			/// <summary>The entries of the measurement status catalog.</summary>
			public enum Status : short
			{
				Approved = 1,
				Blocked = 2
			}

			/// <summary>The entries of the aggregation interval catalog (attribute 100).</summary>
			public enum AggregationInterval : ushort
			{
				Investigation = 0,
				Batch = 1,
				Order = 2,
				Part = 3,
				Hours = 4,
				Days = 5,
				Weeks = 6,
				Months = 7,
				Daily = Days
			}
		}

		public static class Characteristic
		{
			/// <summary>The entries of the characteristic type catalog.</summary>
			public enum Type : short
			{
				NominalActual = 0,
				Attributive = 1,
				Code = 2,
				TextChar = 3,
				Appearance = 4,
				Gauging = 5,
				Attribute = Attributive,
				AT = Attributive
			}
		}
	}
}
