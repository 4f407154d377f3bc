// Stand-in for the raw-data client library: the kinds of entities that raw data (files) belong to.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public enum RawDataEntity
	{
		Part,
		Characteristic,
		Measurement,
		Value
	}
}
