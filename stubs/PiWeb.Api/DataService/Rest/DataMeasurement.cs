// Stand-in for the data-service client library: a measurement with its measured values.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class DataMeasurement : SimpleMeasurement
	{
		public DataCharacteristic[] Characteristics { get; set; } = new DataCharacteristic[ 0 ];
	}
}
