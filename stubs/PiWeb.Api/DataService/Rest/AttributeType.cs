// Stand-in for the data-service client library: the value types of attribute definitions.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum AttributeType
	{
		AlphaNumeric,
		Integer,
		Float,
		DateTime
	}
}
