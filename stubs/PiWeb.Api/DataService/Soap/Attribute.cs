// Stand-in for the data-service client library: the XML-serializable (legacy service) form of an attribute.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap
{
	public class Attribute
	{
		public ushort Key { get; set; }

		public string Value { get; set; }
	}
}
