// Stand-in for the data-service client library: the kinds of entities that attributes belong to.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum Entity
	{
		Part,
		Characteristic,
		Measurement,
		Value,
		Catalog
	}
}
