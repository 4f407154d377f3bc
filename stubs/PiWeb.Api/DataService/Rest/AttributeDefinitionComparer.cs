// Stand-in for the data-service client library: compares attribute definitions by what they define (key, kind,
// description, and the value type and length or the catalog).
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class AttributeDefinitionComparer : IEqualityComparer<AbstractAttributeDefinition>
	{
		public static AttributeDefinitionComparer Default { get; } = new AttributeDefinitionComparer();

		public bool Equals( AbstractAttributeDefinition x, AbstractAttributeDefinition y )
		{
			if( ReferenceEquals( x, y ) )
				return true;
			if( x == null || y == null || x.GetType() != y.GetType() || x.Key != y.Key || !string.Equals( x.Description, y.Description, StringComparison.Ordinal ) )
				return false;

			switch( x )
			{
				case AttributeDefinition a:
					var b = (AttributeDefinition)y;
					return a.Type == b.Type && a.Length == b.Length;
				case CatalogAttributeDefinition c:
					return c.Catalog == ( (CatalogAttributeDefinition)y ).Catalog;
				default:
					return true;
			}
		}

		public int GetHashCode( AbstractAttributeDefinition obj ) => obj == null ? 0 : obj.Key.GetHashCode();
	}
}
