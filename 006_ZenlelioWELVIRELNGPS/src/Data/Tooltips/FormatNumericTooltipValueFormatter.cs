using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	/// <summary>
	/// Formats a numeric tooltip value with a .NET format string, e.g. "P1", which shows 0.873 as
	/// 87.3 %. The value is not rounded first, the format decides the digits; a unit follows after
	/// a space.
	/// </summary>
	public class FormatNumericTooltipValueFormatter : NumericTooltipValueFormatter
	{
		private readonly string _Format;

		public FormatNumericTooltipValueFormatter(string format, IFormatProvider formatProvider = null)
			: base(formatProvider ?? CultureInfo.CurrentCulture)
		{
			_Format = format;
		}

		public override string FormatValue(NumericTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return string.Empty;
			}

			var text = value.Value.Value.ToString(_Format, FormatProvider);
			if (!string.IsNullOrEmpty(value.Unit))
			{
				text = text + " " + value.Unit;
			}

			return text;
		}
	}
}
