// Stand-in for the raw-data client library: the measurement and the characteristic that a value's raw data belongs to.
// (for the raw data asset providers)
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
