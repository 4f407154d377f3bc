// Stand-in for the data-service client library: named measurement attribute keys (for the CMM inline
// export). The measurement time is the well-known key 4; the other numbers are this stand-in's own, which a database
// file for the stand-in uses for these attributes.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public enum MeasurementValueID : ushort
	{
		Date = WellKnownKeys.Measurement.Time,
		PartID = 1101,
		ManufacturingOrderID = 1102,
		PartIDFromDMIS = 1103,
		MachineDescriptionID = 1104
	}
}
