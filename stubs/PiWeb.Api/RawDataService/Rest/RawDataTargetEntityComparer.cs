// Stand-in for the raw-data client library: compares raw data targets by entity and uuid.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public sealed class RawDataTargetEntityComparer : IEqualityComparer<RawDataTargetEntity>
	{
		public static RawDataTargetEntityComparer Default { get; } = new RawDataTargetEntityComparer();

		public bool Equals( RawDataTargetEntity x, RawDataTargetEntity y ) => x is null ? y is null : x.Equals( y );

		public int GetHashCode( RawDataTargetEntity obj ) => obj?.GetHashCode() ?? 0;
	}
}
