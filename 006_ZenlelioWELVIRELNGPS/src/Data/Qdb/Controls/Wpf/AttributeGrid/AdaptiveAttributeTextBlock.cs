/*
 * Turns an attribute cell's value into display text, giving doubles as many optional decimals as
 * the row's characteristic asks for.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AdaptiveAttributeTextBlock : AttributeTableTextBlock
    {
        public AdaptiveAttributeTextBlock(AbstractAttributeDefinition definition, Func<object, IAttributeValueProviderViewModel> extractor)
            : base(definition, extractor)
        {
        }

        #region OVERRIDES OF TableTextBlockBase

        protected override string GetCellValue(object cellContext)
        {
            var attribute = cellContext as AttributeValueViewModel;
            // Null and DBNull both show as an empty cell.
            if (attribute?.Value == null || attribute.Value == DBNull.Value)
                return null;

            if (!(attribute.Value is double d))
                return Convert.ToString(attribute.Value, CultureInfo.CurrentUICulture);

            // A characteristic row is used directly; a measurement value row supplies its
            // characteristic.
            var row = RowContext as CharacteristicViewModel ?? (RowContext as MeasurementValueViewModel)?.Characteristic;
            // Uses 13 when this yields null, then clamps the count to 1..31, so 0 becomes 1 and 40
            // becomes 31.
            var decimals = Math.Min(31, Math.Max(row?.GetDecimals() ?? 13, 1));
            // Each '#' is an optional digit, so 3 decimals give '0.###': 2.5 shows as '2.5' and
            // 2.34567 as '2.346'.
            var format = "0." + new string('#', decimals);
            return d.ToString(format, CultureInfo.CurrentCulture);
        }

        #endregion
    }
}
