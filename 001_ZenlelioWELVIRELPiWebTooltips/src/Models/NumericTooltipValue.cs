using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="TooltipValue{T}"/> whose value is non-integral and thus may be formatted using <see cref="NumericTooltipValueFormatter"/>.
	/// </summary>
	public class NumericTooltipValue : TooltipValue<double?>
	{
		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/>.
		/// </summary>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(double? value, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : this(null, value, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/> with <see cref="Decimals"/> specified.
		/// </summary>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="decimals">Specifies the <see cref="Decimals"/> visualized for the <see cref="TooltipValue{T}.Value"/>. <c>null</c> will result in the system default.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : this(null, value, decimals, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/> with <see cref="Decimals"/> and <see cref="Unit"/> specified.
		/// </summary>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="decimals">Specifies the <see cref="Decimals"/> visualized for the <see cref="TooltipValue{T}.Value"/>. <c>null</c> will result in the system default.</param>
		/// <param name="unit">Specifies the <see cref="Unit"/> which will be appended to the value. <c>null</c> will result in an empty <see cref="Unit"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(double? value, int? decimals, string unit, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : this(null, value, decimals, unit, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(string label, double? value, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : this(label, value, null, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> and <see cref="Decimals"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="decimals">Specifies the <see cref="Decimals"/> visualized for the <see cref="TooltipValue{T}.Value"/>. <c>null</c> will result in the system default.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(string label, double? value, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : this(label, value, decimals, null, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="NumericTooltipValue"/> with <see cref="TooltipValue{T}.Label"/>, <see cref="Decimals"/> and <see cref="Unit"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The numeric <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="decimals">Specifies the <see cref="Decimals"/> visualized for the <see cref="TooltipValue{T}.Value"/>. <c>null</c> will result in the system default.</param>
		/// <param name="unit">Specifies the <see cref="Unit"/> which will be appended to the value. <c>null</c> will result in an empty <see cref="Unit"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="NumericTooltipValueFormatter"/> when not assigned.
		/// </param>
		public NumericTooltipValue(string label, double? value, int? decimals, string unit, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null) : base(label, value)
		{
			// A null unit becomes an empty string. The default numeric formatter never reads Unit,
			// so a unit only shows when a custom formatter appends it.
			Unit = unit ?? String.Empty;
			// Null is kept as is, so the formatter's DefaultPrecision can apply through the
			// precision provider.
			Decimals = decimals;
			// The default formatter uses the current culture and a default precision of 0.
			ValueFormatter = valueFormatter ?? new NumericTooltipValueFormatter();
		}

		/// <summary>
		/// Dedicated <see cref="TooltipValue{T}"/> instance of type <see cref="TooltipValue{T}.TValue"/> that defines how the value will actually be formatted for UI representation.
		/// </summary>
		public ITooltipValueFormatter<NumericTooltipValue> ValueFormatter { get; }

		/// <summary>
		/// The unit of the <see cref="TooltipValue{T}.Value"/>. Will be displayed _after_ the value.
		/// </summary>
		public string Unit { get; }

		/// <summary>
		/// <c>null</c> for system defaults, otherwise a positive integer.
		/// </summary>
		public int? Decimals { get; }

		/// <inheritdoc />
		public override string Content => ValueFormatter.FormatValue(this);

		/// <inheritdoc />
		public override Boolean IsEmpty => !Value.HasValue;

		/// <inheritdoc />
		public override Boolean Emphasize { get; set; }
	}
}
