/*
 * Formats a date-time tooltip value as left-aligned, padded short date and time columns, giving
 * empty text when there is no value.
 */
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	public class AuditDateTimeTooltipValueFormatter : ITooltipValueFormatter<DateTimeTooltipValue>
	{
		public string FormatValue(DateTimeTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return "";
			}

			// Padding to 10 and 7 characters keeps the date and time columns aligned across lines.
			return string.Format("{0,-10} {1,-7}", value.Value?.ToShortDateString(), value.Value?.ToShortTimeString());
		}
	}
}
