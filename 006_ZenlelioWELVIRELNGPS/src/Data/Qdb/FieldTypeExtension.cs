/*
 * Maps attribute definitions to the data service field type, in two matching versions for the REST
 * and the SOAP model types. Catalog attribute definitions map to Attribute, plain definitions map
 * by their attribute type, and any other definition or attribute type throws ArgumentException.
 */
using System;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	using Soap = Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap;

	public static class FieldTypeExtension
	{
		/// <summary>
		/// Alphanumeric attributes share the Attribute field type with catalog attributes, while
		/// Integer, Float and DateTime become Int, Real and Datetime.
		/// </summary>
		public static Rest.FieldType GetFieldType( this Rest.AbstractAttributeDefinition attributeDefinition )
		{
			if (attributeDefinition is Rest.CatalogAttributeDefinition)
				return Rest.FieldType.Attribute;

			var definition = attributeDefinition as Rest.AttributeDefinition;
			// Reached for any definition type other than the two known ones; a null argument also
			// gets here, and calling GetType on it throws NullReferenceException.
			if (definition == null)
				throw new ArgumentException( "Unsupported attribute definition type: " + attributeDefinition.GetType() );

			switch (definition.Type)
			{
				case Rest.AttributeType.AlphaNumeric:
					return Rest.FieldType.Attribute;
				case Rest.AttributeType.Integer:
					return Rest.FieldType.Int;
				case Rest.AttributeType.Float:
					return Rest.FieldType.Real;
				case Rest.AttributeType.DateTime:
					return Rest.FieldType.Datetime;
				default:
					throw new ArgumentException( "Unsupported attribute definition type: " + definition.Type );
			}
		}

		/// <summary>
		/// Same mapping as the REST overload, written separately because the SOAP definitions and
		/// enums are distinct types.
		/// </summary>
		public static Soap.FieldType GetFieldType( this Soap.AbstractAttributeDefinition attributeDefinition )
		{
			if (attributeDefinition is Soap.CatalogAttributeDefinition)
				return Soap.FieldType.Attribute;

			var definition = attributeDefinition as Soap.AttributeDefinition;
			if (definition == null)
				throw new ArgumentException( "Unsupported attribute definition type: " + attributeDefinition.GetType() );

			switch (definition.Type)
			{
				case Soap.AttributeType.AlphaNumeric:
					return Soap.FieldType.Attribute;
				case Soap.AttributeType.Integer:
					return Soap.FieldType.Int;
				case Soap.AttributeType.Float:
					return Soap.FieldType.Real;
				case Soap.AttributeType.DateTime:
					return Soap.FieldType.Datetime;
				default:
					throw new ArgumentException( "Unsupported attribute definition type: " + definition.Type );
			}
		}
	}
}
