// Stand-in for the data-service client library: the XML-serializable (legacy service) form of an inspection plan path.
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap
{
	public class PathInformation
	{
		public PathElement[] PathElements { get; set; } = new PathElement[ 0 ];

		[System.Xml.Serialization.XmlIgnore]
		public bool IsRoot => PathElements == null || PathElements.Length == 0;
	}

	public class PathElement
	{
		public InspectionPlanEntity Type { get; set; }

		public string Value { get; set; }
	}
}
