// Stand-in for the raw-data client library: reads the uuid pair "measurement uuid|characteristic uuid" that addresses
// the raw data of a value (see RawDataTargetEntity.CreateForValue).
// (for the raw data asset providers)
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public static class StringUuidTools
	{
		/// <summary>Splits "measurement uuid|characteristic uuid"; false when the text is no such pair.</summary>
		public static bool TrySplitStringUuidPair( string uuidPair, out ValueRawDataIdentifier result )
		{
			result = default;
			var parts = uuidPair?.Split( '|' );
			if( parts == null || parts.Length != 2 )
				return false;

			if( !Guid.TryParse( parts[ 0 ].Trim(), out var measurementUuid ) || !Guid.TryParse( parts[ 1 ].Trim(), out var characteristicUuid ) )
				return false;

			result = new ValueRawDataIdentifier( measurementUuid, characteristicUuid );
			return true;
		}
	}
}
