using System;
using System.Linq;
using System.Xml;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
  /// <summary>
  /// Base class for classes that can create construct date based attribute search criteria
  /// </summary>
  public abstract class DateSearchCriteriaDescription : ISerializable
  {
    /// <summary>
    /// Constructs the search criteria on application side.
    /// </summary>
    /// <param name="lastMeasurementTime">The last measurement time is set for a PartsSearchCriteriaDescription this would be the date of the placeholder part.</param>
    public abstract GenericSearchAttributeCondition[] GetConditions( DateTime? lastMeasurementTime );

    /// <summary>
    /// Tries to extract the end date (which is exclusive) from the given search criteria description.
    /// </summary>
    /// <param name="lastMeasurementTime">The last measurement time is set for a PartsSearchCriteriaDescription this would be the date of the placeholder part.</param>
    /// <param name="limitType">An optional <see cref="RangeLimitType" />.</param>
    /// <returns>Returns the exclusive end date.</returns>
    public DateTime? GetEndDate( DateTime? lastMeasurementTime, RangeLimitType limitType = RangeLimitType.Exclusive )
    {
      DateTime? endDate = null;

      // The end bound is the first condition on attribute 4 with SmallerValue, that is an
      // exclusive upper limit. The cast assumes every attribute-4 condition is a
      // GenericSearchValueCondition.
      var endDateQueryParameter = GetConditions( lastMeasurementTime )
          .FirstOrDefault( c => c.Attribute == 4 &&
                                ( (GenericSearchValueCondition)c ).Operation == Operation.SmallerValue );

      if( endDateQueryParameter != null )
      {
        // RoundtripKind keeps the DateTimeKind given in the string, for example "Z" gives a Utc
        // value.
        endDate = XmlConvert.ToDateTime( ( (GenericSearchValueCondition)endDateQueryParameter ).Value, XmlDateTimeSerializationMode.RoundtripKind );
      }

      // For an inclusive limit one millisecond is subtracted, so an exclusive end of 00:00:00.000
      // becomes 23:59:59.999 of the day before. When there is no end date the value stays null,
      // because subtraction on a null DateTime? gives null.
      if( limitType == RangeLimitType.Inclusive )
      {
        // milliseconds are unknown to the user anyway. The chance someone created a part within less than 1 millisecond is none.
        endDate -= TimeSpan.FromMilliseconds( 1 );
      }

      return endDate;
    }

    /// <summary>
    /// Tries to extract the start date (which is inclusive) from the given search criteria description.
    /// </summary>
    /// <param name="lastMeasurementTime">The last measurement time is set for a PartsSearchCriteriaDescription this would be the date of the placeholder part.</param>
    /// <returns>Returns the inclusive start date.</returns>
    public DateTime? GetStartDate( DateTime? lastMeasurementTime )
    {
      DateTime? startDate = null;

      // The start bound is the first attribute-4 condition with GreaterValue, and it is returned
      // as it is, with no limit-type adjustment.
      var startDateQueryParameter = GetConditions( lastMeasurementTime )
          .FirstOrDefault( c => c.Attribute == 4 &&
                                ( (GenericSearchValueCondition)c ).Operation == Operation.GreaterValue );

      if( startDateQueryParameter != null )
      {
        startDate = XmlConvert.ToDateTime(
            ( (GenericSearchValueCondition)startDateQueryParameter ).Value,
            XmlDateTimeSerializationMode.RoundtripKind );
      }

      return startDate;
    }

    public abstract void Serialize( IWritableNode node );

    public abstract bool Deserialize( IReadableNode node );
  }
}
