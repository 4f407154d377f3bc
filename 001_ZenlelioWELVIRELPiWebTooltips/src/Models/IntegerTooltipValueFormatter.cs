using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc cref="ITooltipValueFormatter{T}" />
	/// <remarks>
	/// Will format numeric integral <see cref="TooltipValue{T}"/> instances for UI representation.
	/// </remarks>
	public class IntegerTooltipValueFormatter : ITooltipValueFormatter<IntegerTooltipValue>
	{
		/// <summary>
		/// Determines whether <see cref="IntegerTooltipValue.Unit"/> should be appended to the actual value and its <see cref="IntegerTooltipValue.Label"/>.
		/// </summary>
		public bool AppendUnit { get; set; } = true;

		/// <summary>
		/// The <see cref="IFormatProvider"/> used to format the value.
		/// </summary>
		protected readonly IFormatProvider FormatProvider;

		/// <summary>
		/// Constructor for <see cref="IntegerTooltipValueFormatter"/>.
		/// </summary>
		/// <param name="formatProvider">
		/// Optional. The <see cref="IFormatProvider"/> used to format the value.
		/// Will be <see cref="CultureInfo.CurrentCulture"/> when not specified.
		/// </param>
		public IntegerTooltipValueFormatter(IFormatProvider formatProvider = null)
		{
			// The culture is captured once, here. A later change to CurrentCulture does not affect
			// this formatter instance.
			FormatProvider = formatProvider ?? CultureInfo.CurrentCulture;
		}

		/// <inheritdoc />
		public virtual string FormatValue(IntegerTooltipValue value)
		{
			// An empty value means Value is null. It yields an empty string, not the unit alone,
			// so a missing number never shows as just "mm".
			if (value.IsEmpty)
			{
				return string.Empty;
			}

			// After the empty check Value is known to be set. The null fallback only keeps the
			// expression total.
			List<string> result = new List<string>
			{
				value.Value?.ToString(FormatProvider) ?? string.Empty
			};

			// The unit is joined with a single space, for example 42 and "mm" give "42 mm". With
			// AppendUnit off, or an empty unit, only the number is shown.
			if (AppendUnit && !string.IsNullOrEmpty(value.Unit))
			{
				result.Add(value.Unit);
			}

			return string.Join(" ", result);
		}
	}
}
