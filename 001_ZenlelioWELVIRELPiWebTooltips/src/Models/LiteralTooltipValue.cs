using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="TooltipValue{T}"/> whose value is a string, for displaying literal string values.
	/// </summary>
	public class LiteralTooltipValue : TooltipValue<string>
	{
		/// <summary>
		/// Constructor for <see cref="LiteralTooltipValue"/>.
		/// </summary>
		/// <param name="value">The string <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="LiteralTooltipValueFormatter"/> when not assigned.
		/// </param>
		public LiteralTooltipValue(string value, ITooltipValueFormatter<LiteralTooltipValue> valueFormatter = null) : this(null, value, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="LiteralTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The string <see cref="TooltipValue{T}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="LiteralTooltipValueFormatter"/> when not assigned.
		/// </param>
		public LiteralTooltipValue(string label, string value, ITooltipValueFormatter<LiteralTooltipValue> valueFormatter = null) : base(label, value)
		{
			// The default literal formatter returns the string unchanged, or an empty string when
			// the value is null or empty.
			ValueFormatter = valueFormatter ?? new LiteralTooltipValueFormatter();
		}

		/// <summary>
		/// Dedicated <see cref="TooltipValue{T}"/> instance of type <see cref="TooltipValue{T}.TValue"/> that defines how the value will actually be formatted for UI representation.
		/// </summary>
		public ITooltipValueFormatter<LiteralTooltipValue> ValueFormatter { get; }

		/// <inheritdoc />
		public override string Content => ValueFormatter.FormatValue(this);

		/// <inheritdoc />
		public override Boolean IsEmpty => String.IsNullOrEmpty(Value);

		/// <inheritdoc />
		public override Boolean Emphasize { get; set; }
	}
}
