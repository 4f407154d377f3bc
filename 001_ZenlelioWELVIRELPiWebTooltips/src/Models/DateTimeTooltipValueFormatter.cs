using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc />
	/// <remarks>
	/// Will format <see cref="DateTimeTooltipValue"/> instances with the general date and time pattern of the culture.
	/// </remarks>
	public class DateTimeTooltipValueFormatter : ITooltipValueFormatter<DateTimeTooltipValue>
	{
		protected readonly IFormatProvider FormatProvider;

		public DateTimeTooltipValueFormatter(IFormatProvider formatProvider = null)
		{
			FormatProvider = formatProvider ?? CultureInfo.CurrentCulture;
		}

		public string FormatValue(DateTimeTooltipValue value)
		{
			return value.IsEmpty ? string.Empty : value.Value.Value.ToString(FormatProvider);
		}
	}
}
