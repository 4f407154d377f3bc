// Stand-in for the data-service client library: catalog look-ups for catalog attributes.
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class CatalogCollectionExtensions
	{
		/// <summary>The catalog that the catalog attribute <paramref name="key"/> refers to, or null.</summary>
		public static Catalog GetCatalogue( this CatalogCollection catalogs, ushort key, Configuration configuration )
		{
			if( catalogs == null || configuration == null )
				return null;
			return configuration.AllAttributes.OfType<CatalogAttributeDefinition>().Where( d => d.Key == key ).Select( d => catalogs[ d.Catalog ] ).FirstOrDefault( c => c != null );
		}

		/// <summary>The entry <paramref name="entryKey"/> of the catalog that the attribute <paramref name="key"/> refers to, or null.</summary>
		public static CatalogEntry GetCatalogueEntry( this CatalogCollection catalogs, ushort key, Configuration configuration, short entryKey ) => GetCatalogue( catalogs, key, configuration )?[ entryKey ];

		/// <summary>The first entry of the attribute's catalog whose column <paramref name="column"/> (any column, if null) holds <paramref name="value"/>.</summary>
		public static CatalogEntry FindCatalogueEntryWithValue( this CatalogCollection catalogs, ushort key, ushort? column, string value, Configuration configuration )
		{
			var catalog = GetCatalogue( catalogs, key, configuration );
			if( catalog == null )
				return null;
			return catalog.CatalogEntries.FirstOrDefault( e => e.Attributes.Any( a => ( column == null || a.Key == column ) && string.Equals( a.Value, value, StringComparison.Ordinal ) ) );
		}
	}
}
