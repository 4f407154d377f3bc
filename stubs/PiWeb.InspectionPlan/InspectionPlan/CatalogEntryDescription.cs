// Stand-in for the outside inspection plan library: a catalog entry together with the catalog attributes that describe it.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CatalogEntryDescription
	{
		private readonly AbstractAttributeDefinition[] _CatalogAttributes;

		public CatalogEntryDescription( CatalogEntry entry, IEnumerable<AbstractAttributeDefinition> catalogAttributes )
		{
			Entry = entry;
			_CatalogAttributes = catalogAttributes?.ToArray() ?? new AbstractAttributeDefinition[ 0 ];
		}

		public CatalogEntry Entry { get; }

		public override bool Equals( object obj ) => obj is CatalogEntryDescription other && other.Entry?.Key == Entry?.Key;

		public override int GetHashCode() => Entry?.Key.GetHashCode() ?? 0;

		/// <summary>The description of the entry, its attributes in the order of the catalog attributes.</summary>
		public override string ToString() => Entry?.GetDescription( _CatalogAttributes ) ?? string.Empty;
	}
}
