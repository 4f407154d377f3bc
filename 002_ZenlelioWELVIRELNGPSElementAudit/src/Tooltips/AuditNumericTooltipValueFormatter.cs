/*
 * Formats numeric tooltip values as a rounded number with an optional unit, showing "-" when the
 * value is empty or rounds to nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	public class AuditNumericTooltipValueFormatter : NumericTooltipValueFormatter
	{
		public bool AppendUnit { get; set; } = true;

		private const string DefaultValue = "-";

		public AuditNumericTooltipValueFormatter(IFormatProvider formatProvider = null)
			: base(formatProvider ?? CultureInfo.CurrentCulture, UnitValue.DecimalPrecision)
		{ }

		public override string FormatValue(NumericTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return DefaultValue;
			}

			// Rounding comes from the base formatter; a result without a value is treated like an
			// empty input.
			RoundedValue rounded = GetRoundedValue(value);
			if (!rounded.Value.HasValue)
			{
				return DefaultValue;
			}

			List<string> result = new List<string>();
			result.Add(rounded.Value?.ToString(FormatProvider));

			// The unit is added only when AppendUnit is true and the unit is not empty, so 2.5
			// with unit "mm" gives "2.5 mm".
			if (AppendUnit && !string.IsNullOrEmpty(value.Unit))
			{
				result.Add(value.Unit);
			}

			return string.Join(" ", result);
		}
	}
}
