/*
 * Converts a tick count, given as a long or a double, into a DateTime for one-way WPF bindings;
 * any other input yields null.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf
{
    using System;
    using System.Windows.Data;

    public class TicksToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is long || value is double)
            {
                // A double is rounded to the nearest whole tick, and a tick count outside the
                // DateTime range throws.
                return new DateTime(System.Convert.ToInt64(value));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
