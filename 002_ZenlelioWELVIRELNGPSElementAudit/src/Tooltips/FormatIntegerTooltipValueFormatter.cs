using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	/// <summary>
	/// Formats an integer tooltip value with a .NET format string, e.g. "#", which shows 0 as
	/// nothing. The unit follows after a space as with the base formatter.
	/// </summary>
	public class FormatIntegerTooltipValueFormatter : IntegerTooltipValueFormatter
	{
		private readonly string _Format;

		public FormatIntegerTooltipValueFormatter(string format, IFormatProvider formatProvider = null)
			: base(formatProvider ?? CultureInfo.CurrentCulture)
		{
			_Format = format;
		}

		public override string FormatValue(IntegerTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return string.Empty;
			}

			var text = value.Value.Value.ToString(_Format, FormatProvider);
			if (AppendUnit && !string.IsNullOrEmpty(value.Unit))
			{
				text = text + " " + value.Unit;
			}

			return text;
		}
	}
}
