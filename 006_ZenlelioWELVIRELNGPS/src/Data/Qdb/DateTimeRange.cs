/*
 * Sorts timestamps into buckets of one minute, hour, day, week or month, or by weekday.
 * GetCategory gives the bucket key for a date, GetCategories lists every key from a start date's
 * bucket through an end date's bucket with display strings, and GetRange gives the inclusive start
 * and end of the bucket that holds a date. The only state is Type, which defaults to Days and is
 * the one value written by Serialize and restored by Deserialize. Week buckets start on the first
 * day of the week reported by the current culture, through ToDayOfWeekNumber.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using static Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries.Measurement;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class DateTimeRange : ISerializable
	{
		#region enumerations

		/// <summary>
		/// DayOfWeek groups by weekday regardless of the actual date; every other member stands for
		/// a contiguous calendar interval.
		/// </summary>
		public enum DateTimeRangeType
		{
			Minutes,
			Hours,
			Days,
			Weeks,
			Months,
			DayOfWeek
		}

		#endregion

		#region construction

		public DateTimeRange()
		{
		}

		public DateTimeRange(DateTimeRangeType type)
		{
			Type = type;
		}

		#endregion

		#region public members

		public DateTimeRangeType Type { get; set; } = DateTimeRangeType.Days;

		/// <summary>
		/// Minutes and DayOfWeek have no aggregation counterpart here, and any unmatched interval
		/// yields null, so callers must handle a null result.
		/// </summary>
		public static DateTimeRange GetFromAggregationInterval(AggregationInterval interval)
		{
			switch (interval)
			{
				case AggregationInterval.Hours:
					return new DateTimeRange(DateTimeRangeType.Hours);
				case AggregationInterval.Days:
					return new DateTimeRange(DateTimeRangeType.Days);
				case AggregationInterval.Weeks:
					return new DateTimeRange(DateTimeRangeType.Weeks);
				case AggregationInterval.Months:
					return new DateTimeRange(DateTimeRangeType.Months);
				default:
					return null;
			}
		}

		/// <summary>
		/// The year comes from the same DateTimeTools call rather than from date.Year, so week and
		/// year always stay consistent with each other.
		/// </summary>
		public static CalendarWeek GetWeekOfYear(System.DateTime date)
		{
			int week = DateTimeTools.GetWeekOfYear(date, out int year);

			return new CalendarWeek(year, week);
		}

		/// <summary>
		/// Equality and hash use only Week and Year, so two separately created instances for the
		/// same week match as dictionary keys or set members.
		/// </summary>
		public class CalendarWeek
		{
			public int Week;
			public int Year;

			public CalendarWeek(int year, int week)
			{
				Year = year;
				Week = week;
			}

			public override bool Equals(object obj)
			{
				CalendarWeek calendarWeek = obj as CalendarWeek;

				return calendarWeek != null &&
					   calendarWeek.Week == Week &&
					   calendarWeek.Year == Year;
			}

			public override int GetHashCode()
			{
				return Week.GetHashCode() ^ Year.GetHashCode();
			}
		}

		/// <summary>
		/// Adding 7 keeps the value non-negative before the modulo. With Monday (1) as first day,
		/// Sunday (0) gives (7+0-1)%7 = 6 and Monday gives 0.
		/// </summary>
		public static int ToDayOfWeekNumber(DayOfWeek dayOfWeek)
		{
			int firstDayOfWeek = (int)CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;

			return (7 + ((int)dayOfWeek) - firstDayOfWeek) % 7;
		}

		#endregion

		/// <summary>
		/// The first bucket is added unconditionally, even when endDate precedes startDate. The
		/// remaining buckets come from a cursor that sits on the last millisecond of each bucket.
		/// </summary>
		public Category[] GetCategories(System.DateTime startDate, System.DateTime endDate)
		{
			List<Category> categories = new List<Category>();

			if (Type != DateTimeRangeType.DayOfWeek)
			{
				categories.Add(new Category(GetCategory(startDate), QdbDataProviderHelper.GetDateTimeDisplayString(this, startDate)));

				// With Days, a start of 3 Mar 10:00 and an end of 5 Mar 08:00 set the cursor to 3
				// Mar 23:59:59.999 and the limit to 5 Mar 23:59:59.999. The loop then adds 4 and 5
				// Mar and stops at 6 Mar.
				System.DateTime? intervalStart = null;
				System.DateTime? intervalEnd = null;

				switch (Type)
				{
					case DateTimeRangeType.Minutes:
						intervalStart = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, startDate.Hour, startDate.Minute, 0).AddMinutes(1).AddMilliseconds(-1);
						intervalEnd = new System.DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, endDate.Minute, 0).AddMinutes(1).AddMilliseconds(-1);
						break;

					case DateTimeRangeType.Hours:
						intervalStart = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, startDate.Hour, 0, 0).AddHours(1).AddMilliseconds(-1);
						intervalEnd = new System.DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0).AddHours(1).AddMilliseconds(-1);
						break;
					case DateTimeRangeType.Days:
						intervalStart = new System.DateTime(startDate.Year, startDate.Month, startDate.Day).AddDays(1).AddMilliseconds(-1);
						intervalEnd = new System.DateTime(endDate.Year, endDate.Month, endDate.Day).AddDays(1).AddMilliseconds(-1);
						break;
					case DateTimeRangeType.Weeks:
						intervalStart = DateTimeTools.GetFirstDayOfWeek(CultureInfo.CurrentCulture.Calendar.AddWeeks(startDate, 1)).AddMilliseconds(-1);
						intervalEnd = DateTimeTools.GetFirstDayOfWeek(CultureInfo.CurrentCulture.Calendar.AddWeeks(endDate, 1)).AddMilliseconds(-1);
						break;
					case DateTimeRangeType.Months:
						// AddMonths in the loop clamps the day, so the cursor can drift from 31
						// Jan to 29 Feb to 29 Mar. It still stays inside the intended month, which
						// is all GetCategory needs because it truncates to the month.
						intervalStart = DateTimeTools.GetFirstDayOfMonth(startDate.AddMonths(1)).AddMilliseconds(-1);
						intervalEnd = DateTimeTools.GetFirstDayOfMonth(endDate.AddMonths(1)).AddMilliseconds(-1);
						break;
					default:
						break;
				}

				// The loop ends only by nulling the cursor once a step passes intervalEnd.
				while (intervalStart != null)
				{
					switch (Type)
					{
						case DateTimeRangeType.Minutes:
							intervalStart = intervalStart.Value.AddMinutes(1);
							break;
						case DateTimeRangeType.Hours:
							intervalStart = intervalStart.Value.AddHours(1);
							break;
						case DateTimeRangeType.Days:
							intervalStart = intervalStart.Value.AddDays(1);
							break;
						case DateTimeRangeType.Weeks:
							intervalStart = CultureInfo.CurrentCulture.Calendar.AddWeeks(intervalStart.Value, 1);
							break;
						case DateTimeRangeType.Months:
							intervalStart = intervalStart.Value.AddMonths(1);
							break;
						default:
							break;
					}

					if (intervalStart <= intervalEnd)
					{
						categories.Add(new Category(GetCategory((System.DateTime)intervalStart), QdbDataProviderHelper.GetDateTimeDisplayString(this, (System.DateTime)intervalStart)));
					}
					else
					{
						intervalStart = null;
					}
				}
			}
			else
			{
				// The weekday order comes from CurrentCulture, while the day names come from
				// CurrentUICulture.
				DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

				for (int i = 0; i < 7; i++)
				{
					// With Monday first, i = 6 gives (1+6)%7 = 0, which puts Sunday last.
					DayOfWeek dayOfWeek = (DayOfWeek)(((int)firstDayOfWeek + i) % 7);
					categories.Add(new Category(dayOfWeek, CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(dayOfWeek)));
				}
			}

			return categories.ToArray();
		}

		/// <summary>
		/// The result is a DateTime truncated to its bucket start, or a DayOfWeek value. Keys match
		/// those built by GetCategories because both use this method. Week keys carry Local kind
		/// and the others Unspecified, but DateTime equality compares ticks only.
		/// </summary>
		public object GetCategory(System.DateTime date)
		{
			object category = date;

			switch (Type)
			{
				case DateTimeRangeType.Minutes:
					category = new System.DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
					break;
				case DateTimeRangeType.Hours:
					category = new System.DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
					break;
				case DateTimeRangeType.Days:
					category = new System.DateTime(date.Year, date.Month, date.Day);
					break;
				case DateTimeRangeType.Weeks:
					// A Wednesday with Monday first gives number 2, so the key moves back two days
					// to Monday 00:00.
					category = (new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Local)).AddDays(-ToDayOfWeekNumber(date.DayOfWeek));
					break;
				case DateTimeRangeType.Months:
					category = new System.DateTime(date.Year, date.Month, 1);
					break;
				case DateTimeRangeType.DayOfWeek:
					category = date.DayOfWeek;
					break;
			}

			return category;
		}

		/// <summary>
		/// The interval ends one millisecond before the next bucket starts. DayOfWeek has no single
		/// contiguous interval, so it returns null.
		/// </summary>
		public MeasurementSearchCriteria.DateTimeInterval GetRange(System.DateTime date)
		{
			MeasurementSearchCriteria.DateTimeInterval range = null;

			switch (Type)
			{
				case DateTimeRangeType.Minutes:
					System.DateTime minutes = new System.DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, DateTimeKind.Local);
					System.DateTime minutesEnd = minutes.AddMinutes(1).AddMilliseconds(-1);

					range = new MeasurementSearchCriteria.DateTimeInterval(minutes, minutesEnd);
					break;

				case DateTimeRangeType.Hours:
					System.DateTime hours = new System.DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0, DateTimeKind.Local);
					System.DateTime endOfHours = hours.AddHours(1).AddMilliseconds(-1);

					range = new MeasurementSearchCriteria.DateTimeInterval(hours, endOfHours);
					break;

				case DateTimeRangeType.Days:
					System.DateTime days = new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Local);
					System.DateTime endOfDays = days.AddDays(1).AddMilliseconds(-1);

					range = new MeasurementSearchCriteria.DateTimeInterval(days, endOfDays);
					break;

				case DateTimeRangeType.Weeks:
					System.DateTime week = new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Local).AddDays(-ToDayOfWeekNumber(date.DayOfWeek));
					// A week spans 7 days less one millisecond from its first-day midnight.
					System.DateTime endOfWeek = week.AddDays(7).AddMilliseconds(-1);

					range = new MeasurementSearchCriteria.DateTimeInterval(week, endOfWeek);
					break;

				case DateTimeRangeType.Months:
					System.DateTime month = new System.DateTime(date.Year, date.Month, 1, 0, 0, 0, DateTimeKind.Local);
					// AddMonths handles the varying month lengths: 1 Feb becomes 1 Mar minus 1 ms.
					System.DateTime endOfMonth = month.AddMonths(1).AddMilliseconds(-1);

					range = new MeasurementSearchCriteria.DateTimeInterval(month, endOfMonth);
					break;

				case DateTimeRangeType.DayOfWeek:
					//Nothing needs to be set
					break;
			}

			return range;
		}

		public void Serialize(IWritableNode node)
		{
			node.WriteEnumElement(nameof(Type), Type);
		}

		/// <summary>
		/// Only a node named Type is accepted. Any other node returns false and leaves Type
		/// unchanged.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			if (node.Name != nameof(Type))
			{
				return false;
			}

			Type = node.ReadEnumElement<DateTimeRangeType>();
			return true;
		}
	}
}
