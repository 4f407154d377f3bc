// Stand-in for the data-service client library: the kind of an inspection plan path element.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum InspectionPlanEntity
	{
		Part,
		Characteristic,

		/// <summary>Older names of characteristic path elements: a feature holds measurement points, which are characteristics too.</summary>
		MeasurementPoint = Characteristic,
		Feature = Characteristic,
		ManualCharacteristic = Characteristic,
		Char = Characteristic,
		Point = Characteristic,
		/// <summary>The part that groups characteristics.</summary>
		Group = Part
	}
}
