// Stand-in for the data-service client library: the XML-serializable (legacy service) forms of attribute definitions and field types.
using System;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap
{
	public enum AttributeType
	{
		AlphaNumeric,
		Integer,
		Float,
		DateTime
	}

	public enum FieldType
	{
		Attribute,
		Int,
		Real,
		Datetime
	}

	[XmlInclude( typeof( AttributeDefinition ) )]
	[XmlInclude( typeof( CatalogAttributeDefinition ) )]
	public abstract class AbstractAttributeDefinition
	{
		public ushort Key { get; set; }

		public string Description { get; set; }

		public bool QueryEfficient { get; set; }
	}

	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeType Type { get; set; }

		public ushort Length { get; set; }
	}

	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public Guid Catalog { get; set; }
	}
}
