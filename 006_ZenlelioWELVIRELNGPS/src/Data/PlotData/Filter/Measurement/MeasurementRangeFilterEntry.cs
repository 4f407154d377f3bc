/*
 * Selects measurements whose time falls in a relative window, or describes a range counted in
 * measurements. From and To are offsets in the chosen unit, and the constructor keeps them in
 * order. BeginFilterOperation turns them into an absolute DateTimeInterval anchored at the
 * reference date, which is the time of construction unless Initialize sets it. IsValid checks each
 * measurement's time against that interval and EndFilterOperation discards it, so IsValid filters
 * by time only between those two calls. GetPreview runs the same begin and end pair to build
 * localized start and end text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement
{
  public class MeasurementRangeFilterEntry : MeasurementFilterEntry, IExtendedSerializable
  {
    /// <summary>
    /// Null outside a Begin/End pair and for the Measurements range type; while it is null, IsValid
    /// passes every measurement.
    /// </summary>
    private DateTimeInterval _Interval;
    /// <summary>
    /// Captured when the instance is created, so a long-lived entry anchors to its creation time
    /// unless Initialize is called.
    /// </summary>
    private System.DateTime _ReferenceDate = System.DateTime.Now;

    public MeasurementRangeFilterEntry()
    {
      this.RangeType = MeasurementRangeType.Measurements;
    }

    public MeasurementRangeFilterEntry(int from,
                                int to,
                                MeasurementRangeType rangeType)
    {
      // Swaps the arguments if they are given in reverse, so From <= To after this constructor;
      // for example, (0, -5) becomes From -5 and To 0.
      this.From = from <= to ? from : to;
      this.To = from <= to ? to : from;
      this.RangeType = rangeType;
    }

    public int From { get; private set; }
    public int To { get; private set; }
    public MeasurementRangeType RangeType { get; private set; }

    public void Initialize(System.DateTime referenceDate)
    {
      this._ReferenceDate = referenceDate;
    }

    public override string GetName()
    {
      var localizableEnumConverter = new LocalizableEnumConverter(typeof(MeasurementRangeType));
      var name = localizableEnumConverter.ConvertToString(this.RangeType);

      return string.Format("{0} [{1}-{2}]", name, this.From, this.To);
    }

    public override void BeginFilterOperation()
    {
      // Measurement-count ranges return before base.BeginFilterOperation and leave _Interval null.
      if (this.RangeType == MeasurementRangeType.Measurements)
      {
        return;
      }
      base.BeginFilterOperation();

      System.DateTime? fromDateTime = null;
      System.DateTime? toDateTime = null;

      switch (this.RangeType)
      {
        case MeasurementRangeType.Minutes:
          // The reference time is truncated to the minute and moved to the start of the next
          // minute, so offset 0 ends with the current minute. Example: with a reference of
          // 10:37:25, From -5 and To 0, the anchor is 10:38:00 and the interval runs from 10:33:00
          // to 10:37:59.999.
          var minutesReferenceDate = new System.DateTime(this._ReferenceDate.Year,
            this._ReferenceDate.Month,
            this._ReferenceDate.Day,
            this._ReferenceDate.Hour,
            this._ReferenceDate.Minute,
            0,
            DateTimeKind.Local).AddMinutes(1);
          fromDateTime = minutesReferenceDate.AddMinutes(this.From);
          // Subtracting one millisecond makes To an inclusive end just before the next unit
          // boundary, which matches the inclusive <= in IsValid.
          toDateTime = minutesReferenceDate.AddMinutes(this.To).AddMilliseconds(-1);
          break;
        case MeasurementRangeType.Hours:
          var hoursReferenceDate = new System.DateTime(this._ReferenceDate.Year,
            this._ReferenceDate.Month,
            this._ReferenceDate.Day,
            this._ReferenceDate.Hour,
            0,
            0,
            DateTimeKind.Local).AddHours(1);
          // Same truncate-and-advance pattern at the hour; From is added through the current
          // culture's calendar, while To uses DateTime.AddHours.
          fromDateTime = CultureInfo.CurrentCulture.Calendar.AddHours(hoursReferenceDate,
                                                                          this.From);
          toDateTime = hoursReferenceDate.AddHours(this.To).AddMilliseconds(-1);
          break;
        case MeasurementRangeType.Days:
          // The anchor is midnight after the reference day, so From -1 and To 0 cover today from
          // 00:00 to 23:59:59.999.
          var daysReferenceDate =
            new System.DateTime(this._ReferenceDate.Year, this._ReferenceDate.Month, this._ReferenceDate.Day, 0, 0, 0, DateTimeKind.Local).AddDays(1);
          fromDateTime = daysReferenceDate.AddDays(this.From);
          toDateTime = daysReferenceDate.AddDays(this.To)
                                            .AddMilliseconds(-1);
          break;
        case MeasurementRangeType.Weeks:
          // Steps back from the reference day by the number that DateTimeRange.ToDayOfWeekNumber
          // returns, then adds one week through the current culture's calendar; SpecifyKind keeps
          // the result Local.
          var weeksReferenceDate = System.DateTime.SpecifyKind(
                                      CultureInfo.CurrentCulture.Calendar.AddWeeks(
                                        new System.DateTime(
                                          this._ReferenceDate.Year,
                                          this._ReferenceDate.Month,
                                          this._ReferenceDate.Day, 0, 0, 0, DateTimeKind.Local)
                                          .AddDays(-DateTimeRange.ToDayOfWeekNumber(
                                                     this._ReferenceDate.DayOfWeek)), 1), DateTimeKind.Local);
          fromDateTime = System.DateTime.SpecifyKind(
                                CultureInfo.CurrentCulture.Calendar.AddWeeks(
                                                 weeksReferenceDate, this.From),
                                                 DateTimeKind.Local);
          toDateTime = System.DateTime.SpecifyKind(
                                      CultureInfo.CurrentCulture.Calendar.AddWeeks(weeksReferenceDate, this.To),
                                      DateTimeKind.Local).AddMilliseconds(-1);
          break;
        case MeasurementRangeType.Months:
          // The anchor is the first day of the month after the reference month; with a March
          // reference, From -2 and To 0 cover February 1 through March 31 at 23:59:59.999.
          var monthsReferenceDate =
            new System.DateTime(this._ReferenceDate.Year, this._ReferenceDate.Month, 1, 0, 0, 0,
              DateTimeKind.Local)
              .AddMonths(1);

          fromDateTime = monthsReferenceDate.AddMonths(this.From);
          toDateTime = monthsReferenceDate.AddMonths(this.To).AddMilliseconds(-1);
          break;
      }

      // Both values stay null for an unhandled RangeType, which leaves _Interval null so that
      // IsValid accepts all measurements.
      if (fromDateTime.HasValue && toDateTime.HasValue)
      {
        this._Interval = new DateTimeInterval(fromDateTime.Value, toDateTime.Value);
      }
    }

    public override void EndFilterOperation()
    {
      base.EndFilterOperation();
      // Dropping the interval makes IsValid pass everything again until the next
      // BeginFilterOperation.
      this._Interval = null;
    }

    public override bool IsValid(GroupedMeasurement measurement)
    {
      // Measurements without a time pass, as do all measurements while no interval is set; both
      // bounds are inclusive.
      return this._Interval == null || measurement.Time == null ||
                 (measurement.Time.Value >= this._Interval.From &&
                  measurement.Time.Value <= this._Interval.To);
    }

    public string GetPreview()
    {
      string dummy, dummy2;
      return this.GetPreview(out dummy, out dummy2);
    }

    public string GetPreview(out string from, out string to)
    {
      var fromBuilder = new StringBuilder();
      var toBuilder = new StringBuilder();

      // Computes the interval only for formatting; EndFilterOperation below releases it again.
      this.BeginFilterOperation();

      if (this._Interval != null)
      {
        fromBuilder.Append(ResourceHelper.Get<MeasurementRangeFilterEntry>("Start")).Append(" ");
        toBuilder.Append(ResourceHelper.Get<MeasurementRangeFilterEntry>("End")).Append(" ");

        switch (this.RangeType)
        {
          case MeasurementRangeType.Hours:
          case MeasurementRangeType.Minutes:
            fromBuilder.Append(this._Interval.From.ToString("t"));
            toBuilder.Append(this._Interval.To.ToString("t"));
            break;
          case MeasurementRangeType.Days:
            fromBuilder.Append(this._Interval.From.ToString("D"));
            toBuilder.Append(this._Interval.To.ToString("D"));
            break;
          case MeasurementRangeType.Weeks:
            fromBuilder.Append(ResourceHelper.Format<QdbResources>("WeekOfYear", DateTimeTools.GetWeekOfYear(this._Interval.From))).Append(": ").Append(this._Interval.From.ToShortDateString());
            toBuilder.Append(ResourceHelper.Format<QdbResources>("WeekOfYear", DateTimeTools.GetWeekOfYear(this._Interval.To))).Append(": ").Append(this._Interval.To.ToShortDateString());
            break;
          case MeasurementRangeType.Months:
            fromBuilder.Append(this._Interval.From.ToString("y"));
            toBuilder.Append(this._Interval.To.ToString("y"));
            break;
          default:
            fromBuilder.Append(this._Interval.From.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture));
            toBuilder.Append(this._Interval.To.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture));
            break;
        }
      }
      else if (this.RangeType == MeasurementRangeType.Measurements)
      {
        // An offset of -1 or above reads as the last measurement and -2 as the one before it.
        // Lower values are passed to CurrentMeasurementOffset as offset + 1, so From -5 formats
        // with -4.
        if (this.From >= -1)
        {
          fromBuilder.Append(ResourceHelper.Get<QdbResources>("LastMeasurement"));
        }
        else if (this.From == -2)
        {
          fromBuilder.Append(ResourceHelper.Get<QdbResources>("LastlastMeasurement"));
        }
        else
        {
          fromBuilder.Append(ResourceHelper.Format<QdbResources>("CurrentMeasurementOffset", this.From + 1));
        }

        if (this.To >= -1)
        {
          toBuilder.Append(ResourceHelper.Get<QdbResources>("LastMeasurement"));
        }
        else if (this.To == -2)
        {
          toBuilder.Append(ResourceHelper.Get<QdbResources>("LastlastMeasurement"));
        }
        else
        {
          toBuilder.Append(ResourceHelper.Format<QdbResources>("CurrentMeasurementOffset", this.To + 1));
        }
      }

      this.EndFilterOperation();

      from = fromBuilder.ToString();
      to = toBuilder.ToString();

      // The from and to texts are also returned through the out parameters.
      return ResourceHelper.Format<MeasurementRangeFilterEntry>("FilterPreview", from, to);
    }

    public override bool Equals(object obj)
    {
      var other = obj as MeasurementRangeFilterEntry;
      return other != null && System.Object.Equals(this.From, other.From) && System.Object.Equals(this.To, other.To) &&
             this.RangeType == other.RangeType;
    }

    public override int GetHashCode()
    {
      return this.From.GetHashCode() ^ this.To.GetHashCode() ^ this.RangeType.GetHashCode();
    }

    public override void Serialize(IWritableNode node)
    {
      base.Serialize(node);
      node.WriteIntegerElement("From", this.From);
      node.WriteIntegerElement("To", this.To);
      node.WriteEnumElement("RangeType", this.RangeType);
    }

    public override bool Deserialize(IReadableNode node)
    {
      if (base.Deserialize(node))
      {
        return true;
      }

      switch (node.Name)
      {
        case "RangeType":
          this.RangeType = node.ReadEnumElement<MeasurementRangeType>();
          return true;

        case "From":
          this.From = node.ReadIntegerElement();
          return true;

        case "To":
          this.To = node.ReadIntegerElement();
          return true;

        default:
          return false;
      }
    }

    public void BeginDeserialization(System.Version version)
    {
      // Defaults are applied before elements are read, so a document lacking From, To or RangeType
      // yields -1, -1 and Measurements, which previews as the last measurement.
      this.From = this.To = -1;
      this.RangeType = MeasurementRangeType.Measurements;
    }

    public void EndDeserialization(System.Version version)
    {
    }
  }
}
