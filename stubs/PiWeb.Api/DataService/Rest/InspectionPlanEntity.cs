// Stand-in for the data-service client library: the kind of an inspection plan path element.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum InspectionPlanEntity
	{
		Part,
		Characteristic
	}
}
