/*
 * Holds a nullable point in time as a tooltip value whose text the formatter produces anew on each
 * read of Content.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc />
	/// <summary>
	/// A <see cref="TooltipValue{T}"/> holding a point in time.
	/// </summary>
	public class DateTimeTooltipValue : TooltipValue<DateTime?>
	{
		public DateTimeTooltipValue(DateTime? value, ITooltipValueFormatter<DateTimeTooltipValue> valueFormatter = null) : base(null, value)
		{
			ValueFormatter = valueFormatter ?? new DateTimeTooltipValueFormatter();
		}

		public ITooltipValueFormatter<DateTimeTooltipValue> ValueFormatter { get; }

		public override string Content => ValueFormatter.FormatValue(this);

		/// <summary>
		/// A null time is empty, and the default formatter then returns an empty string.
		/// </summary>
		public override Boolean IsEmpty => !Value.HasValue;

		public override Boolean Emphasize { get; set; }
	}
}
