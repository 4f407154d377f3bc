// Stand-in for the raw-data client library: the entity that raw data belongs to. A value is addressed as "measurement uuid|characteristic uuid".
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public sealed class RawDataTargetEntity : IEquatable<RawDataTargetEntity>
	{
		public RawDataTargetEntity()
		{ }

		public RawDataTargetEntity( RawDataEntity entity, string uuid )
		{
			Entity = entity;
			Uuid = uuid;
		}

		public RawDataEntity Entity { get; set; }

		public string Uuid { get; set; }

		public static RawDataTargetEntity CreateForPart( Guid partUuid ) => new RawDataTargetEntity( RawDataEntity.Part, partUuid.ToString() );

		public static RawDataTargetEntity CreateForCharacteristic( Guid characteristicUuid ) => new RawDataTargetEntity( RawDataEntity.Characteristic, characteristicUuid.ToString() );

		public static RawDataTargetEntity CreateForMeasurement( Guid measurementUuid ) => new RawDataTargetEntity( RawDataEntity.Measurement, measurementUuid.ToString() );

		public static RawDataTargetEntity CreateForValue( Guid measurementUuid, Guid characteristicUuid ) => new RawDataTargetEntity( RawDataEntity.Value, measurementUuid + "|" + characteristicUuid );

		public bool Equals( RawDataTargetEntity other ) => other is not null && Entity == other.Entity && string.Equals( Uuid, other.Uuid, StringComparison.OrdinalIgnoreCase );

		public override bool Equals( object obj ) => Equals( obj as RawDataTargetEntity );

		public override int GetHashCode() => ( Uuid?.ToLowerInvariant().GetHashCode() ?? 0 ) ^ (int)Entity;

		public override string ToString() => $"{Entity} {Uuid}";
	}
}
