/*
 * Holds an optional start and end time for a measurement date search, writes and reads them as XML
 * elements, and turns them into search conditions on the measurement time attribute. A missing
 * bound adds no condition, so with both null GetConditions returns an empty array and with one
 * bound the range is open at the other end.
 */
using System;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class TimeSpanDateSearchCriteriaDescription : DateSearchCriteriaDescription, IExtendedSerializable
    {
        private DateTime? _EndTime;
        private DateTime? _StartTime;

        public DateTime? EndTime
        {
            get => _EndTime;
            set => _EndTime = value;
        }

        public DateTime? StartTime
        {
            get => _StartTime;
            set => _StartTime = value;
        }

        public void BeginDeserialization( Version version )
        {
            // Both bounds are reset first so that an element missing from the stored data ends as
            // null instead of keeping an earlier value.
            StartTime = null;
            EndTime = null;
        }

        public void EndDeserialization( Version version )
        {

        }

        public override void Serialize( IWritableNode node )
        {
            if( StartTime.HasValue )
            {
                node.WriteDateTimeElement( nameof( StartTime ), StartTime.Value );
            }

            if( EndTime.HasValue )
            {
                node.WriteDateTimeElement( nameof( EndTime ), EndTime.Value );
            }
        }


        public override bool Deserialize( IReadableNode node )
        {
            switch( node.Name )
            {
                case nameof( StartTime ):
                    // An empty element reads as null rather than as a date.
                    StartTime = !node.IsEmpty ? node.ReadDateTimeElement() : (DateTime?)null;
                    break;

                case nameof( EndTime ):
                    EndTime = !node.IsEmpty ? node.ReadDateTimeElement() : (DateTime?)null;
                    break;

                default:
                    return false;
            }

            return true;
        }


        public override GenericSearchAttributeCondition[] GetConditions( DateTime? lastMeasurementTime )
        {
            var startTime = StartTime;
            var endTime = EndTime;

            var conditions = new System.Collections.Generic.List<GenericSearchAttributeCondition>();

            // Bounds given in reverse are swapped in the local copies only, leaving the properties
            // as set: start 10:00 and end 09:00 search from 09:00 to 10:00.
            if( startTime.HasValue && endTime.HasValue && startTime.Value > endTime.Value )
            {
                var temp = startTime.Value;
                startTime = endTime;
                endTime = temp;
            }

            if( startTime.HasValue )
            {
                var condition = new GenericSearchAttributeCondition { Operation = Operation.GreaterThanOrEqual, Value = XmlConvert.ToString( startTime.Value, XmlDateTimeSerializationMode.RoundtripKind ), Attribute = PiWeb.Api.Common.Data.WellKnownKeys.Measurement.Time };
                conditions.Add( condition );
            }

            if( endTime.HasValue )
            {
                // The end is made inclusive by adding one millisecond and using LessThan: an end
                // of 12:00:00.000 gives the condition below 12:00:00.001. RoundtripKind keeps the
                // DateTime's Kind in the text, for example a trailing Z for UTC.
                var condition = new GenericSearchAttributeCondition { Operation = Operation.LessThan, Value = XmlConvert.ToString( endTime.Value.AddMilliseconds( 1 ), XmlDateTimeSerializationMode.RoundtripKind ), Attribute = PiWeb.Api.Common.Data.WellKnownKeys.Measurement.Time };
                conditions.Add( condition );
            }

            return conditions.ToArray();
        }
    }

}
