using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="TooltipValue{T}"/> whose value is integral and thus may be formatted using <see cref="IntegerTooltipValueFormatter"/>.
	/// </summary>
	public class IntegerTooltipValue : TooltipValue<int?>
	{
		/// <summary>
		/// Constructor for <see cref="IntegerTooltipValue"/>.
		/// </summary>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="IntegerTooltipValueFormatter"/> when not assigned.
		/// </param>
		public IntegerTooltipValue(int? value, ITooltipValueFormatter<IntegerTooltipValue> valueFormatter = null) : this(null, value, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="IntegerTooltipValue"/> with <see cref="Unit"/> specified.
		/// </summary>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="unit">Specifies the <see cref="Unit"/> which will be appended to the value. <c>null</c> will result in an empty <see cref="Unit"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="IntegerTooltipValueFormatter"/> when not assigned.
		/// </param>
		public IntegerTooltipValue(int? value, string unit, ITooltipValueFormatter<IntegerTooltipValue> valueFormatter = null) : this(null, value, unit, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="IntegerTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="IntegerTooltipValueFormatter"/> when not assigned.
		/// </param>
		public IntegerTooltipValue(string label, int? value, ITooltipValueFormatter<IntegerTooltipValue> valueFormatter = null) : this(label, value, null, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="IntegerTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> and <see cref="Unit"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="unit">Specifies the <see cref="Unit"/> which will be appended to the value. <c>null</c> will result in an empty <see cref="Unit"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="IntegerTooltipValueFormatter"/> when not assigned.
		/// </param>
		public IntegerTooltipValue(string label, int? value, string unit, ITooltipValueFormatter<IntegerTooltipValue> valueFormatter = null) : base(label, value)
		{
			// A null unit is stored as an empty string, so the formatter can test for an empty
			// unit without a null check and never appends a stray separator.
			Unit = unit ?? String.Empty;
			// Each value without an explicit formatter gets its own default formatter, which
			// formats with the culture current at construction time, because that formatter
			// captures CultureInfo.CurrentCulture when it is built.
			ValueFormatter = valueFormatter ?? new IntegerTooltipValueFormatter();
		}

		/// <summary>
		/// Dedicated <see cref="TooltipValue{T}"/> instance of type <see cref="TooltipValue{T}.TValue"/> that defines how the value will actually be formatted for UI representation.
		/// </summary>
		public ITooltipValueFormatter<IntegerTooltipValue> ValueFormatter { get; }

		/// <summary>
		/// The unit of the <see cref="TooltipValue{T}.Value"/>. Will be displayed _after_ the value.
		/// </summary>
		public string Unit { get; }

		/// <inheritdoc />
		public override string Content => ValueFormatter.FormatValue(this);

		/// <inheritdoc />
		public override Boolean IsEmpty => !Value.HasValue;

		/// <inheritdoc />
		public override Boolean Emphasize { get; set; }
	}
}
