// Stand-in for the data-service client library: a catalog (a list of entries that catalog attributes refer to by key).
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class Catalog
	{
		public Guid Uuid { get; set; }

		public string Name { get; set; }

		/// <summary>The keys of the catalog attributes that the entries carry.</summary>
		public ushort[] ValidAttributes { get; set; } = new ushort[ 0 ];

		public CatalogEntry[] CatalogEntries { get; set; } = new CatalogEntry[ 0 ];

		/// <summary>The entry with the key, or null.</summary>
		public CatalogEntry this[ short key ] => CatalogEntries?.FirstOrDefault( e => e.Key == key );

		/// <summary>The colour index of an entry: its position in the catalog; null if the catalog has no such entry.</summary>
		public int? GetColorIndexForEntry( short key )
		{
			var index = System.Array.FindIndex( CatalogEntries ?? new CatalogEntry[ 0 ], e => e.Key == key );
			return index < 0 ? (int?)null : index;
		}

		public override string ToString() => Name;
	}
}
