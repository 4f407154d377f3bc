// Stand-in for the data-service client library: compares sort orders of measurement queries by their attribute,
// direction and entity (for MeasurementSearchCriteriaComparer).
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Common
{
	public sealed class OrderComparer : IEqualityComparer<Order>
	{
		public static OrderComparer Default { get; } = new OrderComparer();

		public bool Equals( Order x, Order y )
		{
			if( ReferenceEquals( x, y ) )
				return true;
			return x != null && y != null && x.Attribute == y.Attribute && x.Direction == y.Direction && x.Entity == y.Entity;
		}

		public int GetHashCode( Order obj ) => obj == null ? 0 : obj.Attribute.GetHashCode() ^ ( (int)obj.Direction << 16 ) ^ ( (int)obj.Entity << 20 );
	}
}
