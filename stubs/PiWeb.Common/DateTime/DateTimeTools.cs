// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeTools: calendar helpers. Weeks are ISO
// 8601 weeks: they start on Monday, and week 1 is the week with the year's first Thursday.

namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public static class DateTimeTools
	{
		/// <summary>
		/// Returns the ISO 8601 week of <paramref name="date"/> and, in <paramref name="year"/>, the year the week belongs to.
		/// </summary>
		public static int GetWeekOfYear(this System.DateTime date, out int year)
		{
			// The Thursday of the week decides the year and the week number.
			var thursday = date.Date.AddDays(3 - DaysSinceMonday(date));
			year = thursday.Year;
			return (thursday.DayOfYear - 1) / 7 + 1;
		}

		public static int GetWeekOfYear(this System.DateTime date)
		{
			return GetWeekOfYear(date, out _);
		}

		/// <summary>
		/// Returns the Monday of ISO 8601 week <paramref name="week"/> of <paramref name="year"/>.
		/// </summary>
		public static System.DateTime FirstDateOfWeekISO8601(int year, int week)
		{
			var january4 = new System.DateTime(year, 1, 4);
			return january4.AddDays(-DaysSinceMonday(january4)).AddDays((week - 1) * 7);
		}

		/// <summary>
		/// The Monday of the week of <paramref name="date"/>, at midnight.
		/// </summary>
		public static System.DateTime GetFirstDayOfWeek(this System.DateTime date)
		{
			return date.Date.AddDays(-DaysSinceMonday(date));
		}

		public static System.DateTime GetFirstDayOfNextWeek(this System.DateTime date)
		{
			return GetFirstDayOfWeek(date).AddDays(7);
		}

		public static System.DateTime GetFirstDayOfMonth(this System.DateTime date)
		{
			return new System.DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
		}

		public static System.DateTime GetFirstDayOfNextMonth(this System.DateTime date)
		{
			return GetFirstDayOfMonth(date).AddMonths(1);
		}

		/// <summary>
		/// The day of <paramref name="date"/> at midnight.
		/// </summary>
		public static System.DateTime GetFirstHourOfDay(this System.DateTime date)
		{
			return date.Date;
		}

		public static System.DateTime GetFirstHourOfNextDay(this System.DateTime date)
		{
			return date.Date.AddDays(1);
		}

		/// <summary>
		/// The last millisecond of the day of <paramref name="date"/>.
		/// </summary>
		public static System.DateTime GetEndOfDay(this System.DateTime date)
		{
			return date.Date.AddDays(1).AddMilliseconds(-1);
		}

		private static int DaysSinceMonday(System.DateTime date)
		{
			return ((int)date.DayOfWeek + 6) % 7;
		}
	}
}
