// Stand-in for the data-service client library: named attribute keys that a measurement may carry (for
// the outlier report's file names). The characteristic name uses the stand-in's key of
// MetaAttributes; the part id's number is this stand-in's own.
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public enum PiwebAttribute : ushort
	{
		PartId = 1003,
		CharacteristicName = MetaAttributes.Characteristic.CharName
	}
}
