/*
 * Looks up a catalog for a two-value binding whose first value is a catalog UUID string and whose
 * second is a catalog collection. It returns the catalog, or just its name when the target is a
 * string, and converts back to the UUID string only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Converts from catalog UUID and explicit catalog to catalog or catalog name.
    /// </summary>
    public class UuidToCatalogConverter : IMultiValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A wrong value count, a non-string or unparsable UUID, or a second value that is not
            // a catalog collection gives null; an unmatched UUID gives null too.
            if (values.Length != 2 ||
                !(values[0] is string uuidString) ||
                !Guid.TryParse(uuidString, out var uuid) ||
                !(values[1] is IEnumerable<Catalog> catalogs))
            {
                return null;
            }

            var catalog = catalogs.FirstOrDefault(c => c.Uuid == uuid);

            if (targetType == typeof(string))
                return catalog?.Name;

            return catalog;
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (!(value is Catalog catalog))
                return null;

            return new object[] { catalog.Uuid.ToString() };
        }
    }
}
