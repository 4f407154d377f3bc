// Stand-in for the data-service client library: the attribute configuration of a database.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class Configuration
	{
		public Configuration()
		{ }

		public AbstractAttributeDefinition[] PartAttributes { get; set; } = new AbstractAttributeDefinition[ 0 ];

		public AbstractAttributeDefinition[] CharacteristicAttributes { get; set; } = new AbstractAttributeDefinition[ 0 ];

		public AbstractAttributeDefinition[] MeasurementAttributes { get; set; } = new AbstractAttributeDefinition[ 0 ];

		public AbstractAttributeDefinition[] ValueAttributes { get; set; } = new AbstractAttributeDefinition[ 0 ];

		/// <summary>The columns of the catalogs (never catalog attributes themselves).</summary>
		public AttributeDefinition[] CatalogAttributes { get; set; } = new AttributeDefinition[ 0 ];

		public IEnumerable<AbstractAttributeDefinition> AllAttributes => PartAttributes.Concat( CharacteristicAttributes ).Concat( MeasurementAttributes ).Concat( ValueAttributes ).Concat( CatalogAttributes );

		public AbstractAttributeDefinition[] GetDefinitions( Entity entity )
		{
			switch( entity )
			{
				case Entity.Part: return PartAttributes;
				case Entity.Characteristic: return CharacteristicAttributes;
				case Entity.Measurement: return MeasurementAttributes;
				case Entity.Value: return ValueAttributes;
				default: return CatalogAttributes;
			}
		}

		/// <summary>The definition of the key, searched in all entities in the order part, characteristic, measurement, value, catalog.</summary>
		public AbstractAttributeDefinition GetDefinition( ushort key ) => AllAttributes.FirstOrDefault( d => d.Key == key );

		public AbstractAttributeDefinition GetDefinition( Entity entity, ushort key ) => GetDefinitions( entity ).FirstOrDefault( d => d.Key == key );

		/// <summary>The value as text for display: the description of the catalog entry for catalog attributes, local time for dates, numbers in the current culture.</summary>
		public string GetFormattedValue( ushort key, string value, CatalogCollection catalogs )
		{
			if( value == null )
				return string.Empty;
			switch( GetDefinition( key ) )
			{
				case CatalogAttributeDefinition catalogDefinition when short.TryParse( value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var entryKey ):
					return catalogs?[ catalogDefinition.Catalog ]?[ entryKey ]?.GetDescription( CatalogAttributes ) ?? value;
				case AttributeDefinition definition:
					var parsed = definition.ParseValue( value );
					return parsed is System.DateTime time ? time.ToLocalTime().ToString( System.Globalization.CultureInfo.CurrentCulture ) : System.Convert.ToString( parsed, System.Globalization.CultureInfo.CurrentCulture );
				default:
					return value;
			}
		}

		/// <summary>The description of the key's definition, or the key itself if it is not defined.</summary>
		public string GetName( ushort key ) => GetDefinition( key )?.Description ?? key.ToString();

		/// <summary>The entity the key is defined for, or null.</summary>
		public Entity? GetTypeForKey( ushort key )
		{
			foreach( var entity in new[] { Entity.Part, Entity.Characteristic, Entity.Measurement, Entity.Value, Entity.Catalog } )
			{
				if( GetDefinition( entity, key ) != null )
					return entity;
			}
			return null;
		}
	}
}
