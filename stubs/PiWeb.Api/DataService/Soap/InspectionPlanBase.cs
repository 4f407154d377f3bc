// Stand-in for the data-service client library: the XML-serializable (legacy service) forms of parts, characteristics and measurements.
using System;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap
{
	[XmlInclude( typeof( InspectionPlanPart ) )]
	[XmlInclude( typeof( InspectionPlanCharacteristic ) )]
	[XmlInclude( typeof( DataCharacteristic ) )]
	public abstract class InspectionPlanBase
	{
		public Guid Uuid { get; set; }

		public PathInformation Path { get; set; }

		public Attribute[] Attributes { get; set; }

		public string Comment { get; set; }

		public uint Version { get; set; }

		public DateTime Timestamp { get; set; }
	}

	public class InspectionPlanPart : InspectionPlanBase
	{
		public DateTime CharChangeDate { get; set; }
	}

	public class InspectionPlanCharacteristic : InspectionPlanBase
	{ }

	public class DataCharacteristic : InspectionPlanCharacteristic
	{
		public DataValue Value { get; set; }
	}

	public class DataValue
	{
		public Attribute[] Attributes { get; set; }
	}

	public class DataMeasurement
	{
		public Guid Uuid { get; set; }

		public Guid PartUuid { get; set; }

		public Attribute[] Attributes { get; set; }

		public DateTime Created { get; set; }

		public DateTime LastModified { get; set; }

		public DataCharacteristic[] Characteristics { get; set; }
	}
}
