/*
 * Converts between text and Guid for bindings. Blank or unparseable text becomes Guid.Empty; for
 * example, "abc" gives Guid.Empty. A Guid converts back to its default hyphenated text, and any
 * other value converts back to an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class StringToGuidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = value as string;
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return Guid.Empty;
            }

            Guid parsedGuid = Guid.Empty;

            if (Guid.TryParse(stringValue, out parsedGuid))
            {
                return parsedGuid;
            }

            return Guid.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Guid))
            {
                return string.Empty;
            }
            return ((Guid)value).ToString();
        }
    }
}
