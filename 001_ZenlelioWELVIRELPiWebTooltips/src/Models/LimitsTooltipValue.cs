using System;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="TooltipValue{T}"/> directly based upon a <see cref="Tolerance"/>.
	/// </summary>
	public class LimitsTooltipValue : TooltipValue<Tolerance>
	{
		/// <summary>
		/// Constructor for <see cref="LimitsTooltipValue"/>.
		/// </summary>
		/// <param name="key">The key of the <see cref="LimitsTooltipValue"/>. <see cref="Common.WellKnownToleranceLimits"/>.</param>
		/// <param name="value">The <see cref="Tolerance"/> which <see cref="TooltipValue{T}.Value"/> will be set to.</param>
		/// <param name="decimals">Optional. The amount of digits after the decimal sign that will be visualized.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="LimitsTooltipValueFormatter"/> when not assigned.
		/// </param>
		public LimitsTooltipValue(WellKnownToleranceLimits key, Tolerance value, int? decimals = null, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null) : this(null, key, value, decimals, valueFormatter)
		{
		}

		/// <summary>
		/// Constructor for <see cref="LimitsTooltipValue"/> with <see cref="TooltipValue{T}.Label"/> specified.
		/// </summary>
		/// <param name="label">The <see cref="TooltipValue{T}.Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="key">The key of the <see cref="LimitsTooltipValue"/>. <see cref="Common.WellKnownToleranceLimits"/>.</param>
		/// <param name="value">The <see cref="Tolerance"/> which <see cref="TooltipValue{T}.Value"/> will be set to.</param>
		/// <param name="decimals">Optional. The amount of digits after the decimal sign that will be visualized.</param>
		/// <param name="valueFormatter">
		/// Optional. Determines formatting options for the value.
		/// Will be <see cref="LimitsTooltipValueFormatter"/> when not assigned.
		/// </param>
		public LimitsTooltipValue(string label, WellKnownToleranceLimits key, Tolerance value, int? decimals = null, ITooltipValueFormatter<LimitsTooltipValue> valueFormatter = null) : base(label, value)
		{
			// Key is stored as given. Nothing here checks it against the tolerance or uses it for
			// formatting.
			Key = key;
			// Null decimals leave the precision choice to the formatter's default precision.
			Decimals = decimals;
			// The default formatter uses the current culture and a default precision of 3.
			ValueFormatter = valueFormatter ?? new LimitsTooltipValueFormatter();
		}

		/// <summary>
		/// Dedicated <see cref="TooltipValue{T}"/> instance of type <see cref="TooltipValue{T}.TValue"/> that defines how the value will actually be formatted for UI representation.
		/// </summary>
		public ITooltipValueFormatter<LimitsTooltipValue> ValueFormatter { get; }

		/// <summary>
		/// Represents the key of the <see cref="LimitsTooltipValue"/>. <see cref="Common.WellKnownToleranceLimits"/>
		/// </summary>
		public WellKnownToleranceLimits Key { get; }

		/// <summary>
		/// The amount of digits after the decimal sign that will be visualized.
		/// </summary>
		public int? Decimals { get; }

		/// <inheritdoc />
		public override string Content => ValueFormatter.FormatValue(this);

		/// <inheritdoc />
		public override Boolean IsEmpty => Value.IsUnbounded;

		/// <inheritdoc />
		public override Boolean Emphasize { get; set; }
	}
}
