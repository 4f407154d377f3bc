/*
 * Formats numeric tooltip values as the rounded number, optionally followed by the unit and a
 * bracketed decimals note, with the parts joined by single spaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using static Zenlelio.WELVIREL.PiWeb.Tooltips.Models.NumericTooltipValueFormatter;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public class ExtendedNumericTooltipValueFormatter : NumericTooltipValueFormatter
    {
        public bool AppendUnit { get; set; } = true;

        /// <summary>
        /// With no format provider given, it uses the current culture. Precision comes from
        /// UnitValue.DecimalPrecision.
        /// </summary>
        public ExtendedNumericTooltipValueFormatter(IFormatProvider formatProvider = null) : base(formatProvider ?? CultureInfo.CurrentCulture, UnitValue.DecimalPrecision)
        {
        }

        /// <summary>
        /// Off by default, unlike AppendUnit.
        /// </summary>
        public bool AppendDecimals { get; set; }

        public override string FormatValue(NumericTooltipValue value)
        {
            if (value.IsEmpty)
            {
                return "";
            }

            var roundedValue = GetRoundedValue(value);

            // A rounded value without a number still adds an empty first part, so a unit that
            // follows starts with a space.
            var list = new List<string>
            {
                roundedValue.Value?.ToString(FormatProvider) ?? ""
            };

            if (AppendUnit && !string.IsNullOrEmpty(value.Unit))
            {
                list.Add(value.Unit);
            }

            if (AppendDecimals && value.Decimals.HasValue)
            {
                // With unit "mm" and 3 decimals, the output is "<number> mm [<localized label>:
                // 3]".
                list.Add($"[{ResourceHelper.Get<ExtendedNumericTooltipValueFormatter>("Decimals")}: {value.Decimals.Value}]");
            }

            return string.Join(" ", list);
        }
    }
}
