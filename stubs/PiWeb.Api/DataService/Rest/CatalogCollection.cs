// Stand-in for the data-service client library: the catalogs of a database, looked up by uuid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class CatalogCollection : IEnumerable<Catalog>
	{
		private readonly Dictionary<Guid, Catalog> _Catalogs;

		public CatalogCollection()
			: this( Enumerable.Empty<Catalog>() )
		{ }

		public CatalogCollection( IEnumerable<Catalog> catalogs )
		{
			_Catalogs = ( catalogs ?? Enumerable.Empty<Catalog>() ).Where( c => c != null ).GroupBy( c => c.Uuid ).ToDictionary( g => g.Key, g => g.Last() );
		}

		public int Count => _Catalogs.Count;

		/// <summary>The catalog with the uuid, or null.</summary>
		public Catalog this[ Guid uuid ] => _Catalogs.TryGetValue( uuid, out var catalog ) ? catalog : null;

		/// <summary>The entry with the key in the catalog with the uuid, or null.</summary>
		public CatalogEntry this[ Guid uuid, short key ] => this[ uuid ]?[ key ];

		public IEnumerator<Catalog> GetEnumerator() => _Catalogs.Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
