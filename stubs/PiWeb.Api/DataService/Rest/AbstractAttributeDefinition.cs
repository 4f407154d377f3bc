// Stand-in for the data-service client library: attribute definitions of the database configuration.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public abstract class AbstractAttributeDefinition
	{
		protected AbstractAttributeDefinition()
		{ }

		protected AbstractAttributeDefinition( ushort key, string description, bool queryEfficient )
		{
			Key = key;
			Description = description;
			QueryEfficient = queryEfficient;
		}

		public ushort Key { get; set; }

		public string Description { get; set; }

		public bool QueryEfficient { get; set; }

		/// <summary>The attribute's value as the type of this definition (number, time, text, or the catalog entry); the text if it does not parse.</summary>
		public object GetParsedAttributeValue( CatalogCollection catalogs, Attribute attribute )
		{
			if( attribute?.Value == null )
				return null;
			switch( this )
			{
				case CatalogAttributeDefinition catalogDefinition:
					return short.TryParse( attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var entryKey ) ? (object)catalogs?[ catalogDefinition.Catalog ]?[ entryKey ] : null;
				case AttributeDefinition definition:
					return definition.ParseValue( attribute.Value );
				default:
					return attribute.Value;
			}
		}

		public override string ToString() => $"{Key} ({Description})";
	}

	public class AttributeDefinition : AbstractAttributeDefinition
	{
		public AttributeDefinition()
		{ }

		public AttributeDefinition( ushort key, string description, AttributeType type, ushort length, bool queryEfficient = false )
			: base( key, description, queryEfficient )
		{
			Type = type;
			Length = length;
			LengthSpecified = length > 0;
		}

		public AttributeType Type { get; set; }

		public ushort Length { get; set; }

		/// <summary>Whether the definition limits the length of its values.</summary>
		public bool LengthSpecified { get; set; }

		/// <summary>The value in the service's invariant text form as the type of this definition; the text itself if it does not parse.</summary>
		internal object ParseValue( string value )
		{
			switch( Type )
			{
				case AttributeType.Integer when int.TryParse( value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i ):
					return i;
				case AttributeType.Float when double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d ):
					return d;
				case AttributeType.DateTime when DateTime.TryParse( value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t ):
					return t;
				default:
					return value;
			}
		}
	}

	public class CatalogAttributeDefinition : AbstractAttributeDefinition
	{
		public CatalogAttributeDefinition()
		{ }

		public CatalogAttributeDefinition( ushort key, string description, Guid catalog, bool queryEfficient = false )
			: base( key, description, queryEfficient )
		{
			Catalog = catalog;
		}

		/// <summary>The uuid of the catalog whose entries are the values of this attribute.</summary>
		public Guid Catalog { get; set; }
	}
}
