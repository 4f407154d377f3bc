// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Converters.RelativeDateTimeConverter: turns a date into
// its distance from today (today, yesterday, this week, ...), so that dates can be grouped by it.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.PiWeb.UI.Converters
{
	public class RelativeDateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is DateTime date))
				return value;

			culture = culture ?? CultureInfo.CurrentCulture;
			var day = date.ToLocalTime().Date;
			var today = DateTime.Today;
			var startOfWeek = today.AddDays(-(((int)today.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7));

			if (day > today)
				return "Future";
			if (day == today)
				return "Today";
			if (day == today.AddDays(-1))
				return "Yesterday";
			if (day >= startOfWeek)
				return "This week";
			if (day >= startOfWeek.AddDays(-7))
				return "Last week";
			if (day.Year == today.Year && day.Month == today.Month)
				return "This month";
			if (day.Year == today.Year)
				return "This year";

			return "Older";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
