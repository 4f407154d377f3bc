// Stand-in for the data-service client library: parts, characteristics and measurements between their REST and legacy (XML) forms.
using System.Linq;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Soap = Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters
{
	public static class SoapConverter
	{
		private static Soap.Attribute[] ToSoap( Rest.Attribute[] attributes ) => attributes?.Select( a => new Soap.Attribute { Key = a.Key, Value = a.Value } ).ToArray();

		private static Rest.Attribute[] ToRest( Soap.Attribute[] attributes ) => ( attributes ?? new Soap.Attribute[ 0 ] ).Select( a => new Rest.Attribute( a.Key, a.Value ) ).ToArray();

		private static T Fill<T>( T soap, Rest.InspectionPlanBase rest ) where T : Soap.InspectionPlanBase
		{
			soap.Uuid = rest.Uuid;
			soap.Path = rest.Path.ToSoap();
			soap.Attributes = ToSoap( rest.Attributes );
			soap.Comment = rest.Comment;
			soap.Version = rest.Version;
			soap.Timestamp = rest.Timestamp;
			return soap;
		}

		private static T Fill<T>( T rest, Soap.InspectionPlanBase soap ) where T : Rest.InspectionPlanBase
		{
			rest.Uuid = soap.Uuid;
			rest.Path = soap.Path.ToRest();
			rest.Attributes = ToRest( soap.Attributes );
			rest.Comment = soap.Comment;
			rest.Version = soap.Version;
			rest.Timestamp = soap.Timestamp;
			return rest;
		}

		public static Soap.InspectionPlanBase ToSoap( this Rest.InspectionPlanBase item )
		{
			switch( item )
			{
				case null: return null;
				case Rest.InspectionPlanPart part: return Fill( new Soap.InspectionPlanPart { CharChangeDate = part.CharChangeDate }, item );
				case Rest.DataCharacteristic characteristic: return ToSoap( characteristic );
				default: return Fill( new Soap.InspectionPlanCharacteristic(), item );
			}
		}

		public static Rest.InspectionPlanBase ToRest( this Soap.InspectionPlanBase item )
		{
			switch( item )
			{
				case null: return null;
				case Soap.InspectionPlanPart part: return Fill( new Rest.InspectionPlanPart { CharChangeDate = part.CharChangeDate }, item );
				case Soap.DataCharacteristic characteristic: return ToRest( characteristic );
				default: return Fill( new Rest.InspectionPlanCharacteristic(), item );
			}
		}

		public static Soap.DataValue ToSoap( this Rest.DataValue value ) => value == null ? null : new Soap.DataValue { Attributes = ToSoap( value.Attributes ) };

		public static Rest.DataValue ToRest( this Soap.DataValue value ) => value == null ? null : new Rest.DataValue( ToRest( value.Attributes ) );

		public static Soap.DataCharacteristic ToSoap( this Rest.DataCharacteristic characteristic ) => characteristic == null ? null : Fill( new Soap.DataCharacteristic { Value = characteristic.Value.ToSoap() }, characteristic );

		public static Rest.DataCharacteristic ToRest( this Soap.DataCharacteristic characteristic ) => characteristic == null ? null : Fill( new Rest.DataCharacteristic { Value = characteristic.Value.ToRest() }, characteristic );

		public static Soap.DataMeasurement ToSoap( this Rest.DataMeasurement measurement )
		{
			return measurement == null ? null : new Soap.DataMeasurement
			{
				Uuid = measurement.Uuid,
				PartUuid = measurement.PartUuid,
				Attributes = ToSoap( measurement.Attributes ),
				Created = measurement.Created,
				LastModified = measurement.LastModified,
				Characteristics = measurement.Characteristics?.Select( c => c.ToSoap() ).ToArray()
			};
		}

		public static Rest.DataMeasurement ToRest( this Soap.DataMeasurement measurement )
		{
			return measurement == null ? null : new Rest.DataMeasurement
			{
				Uuid = measurement.Uuid,
				PartUuid = measurement.PartUuid,
				Attributes = ToRest( measurement.Attributes ),
				Created = measurement.Created,
				LastModified = measurement.LastModified,
				Characteristics = ( measurement.Characteristics ?? new Soap.DataCharacteristic[ 0 ] ).Select( c => c.ToRest() ).ToArray()
			};
		}
	}
}
