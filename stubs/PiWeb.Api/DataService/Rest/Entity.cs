// Stand-in for the data-service client library: the kinds of entities that attributes belong to.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum Entity
	{
		Part,
		Characteristic,
		Measurement,
		Value,
		Catalog,

		/// <summary>Other names the callers use for the values of measurements.</summary>
		MeasurementValue = Value,
		SampleValue = Value
	}
}
