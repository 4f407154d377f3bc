// Stand-in for the data-service client library: a characteristic together with its value in one measurement.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class DataCharacteristic : InspectionPlanCharacteristic
	{
		public DataValue Value { get; set; }
	}
}
