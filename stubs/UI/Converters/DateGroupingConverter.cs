// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter: turns a date into the
// name of its year, month or calendar week, so that dates can be grouped by it.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.PiWeb.UI.Converters
{
	public class DateGroupingConverter : IValueConverter
	{
		public enum Mode
		{
			Week,
			Month,
			Year
		}

		private readonly Mode _Mode;

		public DateGroupingConverter(Mode mode)
		{
			_Mode = mode;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is DateTime date))
				return value;

			culture = culture ?? CultureInfo.CurrentCulture;
			date = date.ToLocalTime();
			switch (_Mode)
			{
				case Mode.Year:
					return date.ToString("yyyy", culture);
				case Mode.Month:
					return date.ToString("Y", culture);
				default:
					var week = culture.Calendar.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
					return string.Format(culture, "{0:00} / {1:yyyy}", week, date);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
