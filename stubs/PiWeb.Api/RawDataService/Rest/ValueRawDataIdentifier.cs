// Stand-in for the raw-data client library: the measurement and the characteristic that a value's raw data belongs to.
// (added by data6 for the raw data asset providers; owner may extend)
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public readonly struct ValueRawDataIdentifier
	{
		public ValueRawDataIdentifier( Guid measurementUuid, Guid characteristicUuid )
		{
			MeasurementUuid = measurementUuid;
			CharacteristicUuid = characteristicUuid;
		}

		public Guid MeasurementUuid { get; }

		public Guid CharacteristicUuid { get; }
	}
}
