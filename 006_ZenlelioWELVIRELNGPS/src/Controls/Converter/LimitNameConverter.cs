using System;
using System.Globalization;
using System.Windows.Data;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;


namespace Zenlelio.WELVIREL.NGPS.Controls.Converter
{
    /// <summary>
    /// Converter from <see cref="WellKnownToleranceLimits" /> to name of equivalent tolerance limit.
    /// </summary>
    public class LimitNameConverter : IMultiValueConverter
    {
        /// <summary>
        /// The <see cref="WellKnownToleranceLimits" /> value to convert.
        /// The <see cref="ToleranceLimitsConfiguration" /> to use for conversion.
        /// </summary>
        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both bindings must be present and of the right types; anything else, including a
            // value that has not loaded yet, gives null.
            if (values.Length == 2 && values[0] is WellKnownToleranceLimits limitKey && values[1] is ToleranceLimitsConfiguration configuration)
            {
                return configuration[limitKey].Name;
            }

            return default;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a name cannot be turned back into a limit key and configuration.
            throw new NotSupportedException();
        }
    }
}
