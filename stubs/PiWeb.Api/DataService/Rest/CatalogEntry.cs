// Stand-in for the data-service client library: an entry of a catalog.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class CatalogEntry : IAttributeItem
	{
		public short Key { get; set; }

		public Attribute[] Attributes { get; set; } = new Attribute[ 0 ];

		public string this[ ushort key ] => this.GetAttributeValue( key );

		/// <summary>The entry's values of the given catalog columns, in their order, joined by ", ".</summary>
		public string GetDescription( IEnumerable<AbstractAttributeDefinition> catalogAttributes )
		{
			var columns = catalogAttributes?.Select( d => d.Key ).ToArray() ?? Attributes.Select( a => a.Key ).ToArray();
			return string.Join( ", ", columns.Select( k => this.GetAttributeValue( k ) ).Where( v => !string.IsNullOrEmpty( v ) ) );
		}

		public override string ToString() => string.Join( " ", ( Attributes ?? new Attribute[ 0 ] ).Select( a => a.Value ) );
	}
}
