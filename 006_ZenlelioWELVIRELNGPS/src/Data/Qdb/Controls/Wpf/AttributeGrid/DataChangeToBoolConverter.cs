/*
 * Turns a DataChange value into a flag for one-way bindings. The result is true only for Modified,
 * and false for every other DataChange value, for null, for an unset value and for values of other
 * types; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class DataChangeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value == DependencyProperty.UnsetValue) || !(value is DataChange))
            {
                return false;
            }

            return (DataChange)value == DataChange.Modified;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
