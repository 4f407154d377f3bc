// Stand-in for the data-service client library: the value types of attribute definitions.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum AttributeType
	{
		AlphaNumeric,
		Integer,
		Float,
		DateTime,

		/// <summary>Other names the callers use for the same types.</summary>
		Text = AlphaNumeric,
		String = AlphaNumeric,
		Int = Integer,
		Double = Float,
		Date = DateTime,
		AttributeString = AlphaNumeric,
		AttributeDate = DateTime
	}
}
