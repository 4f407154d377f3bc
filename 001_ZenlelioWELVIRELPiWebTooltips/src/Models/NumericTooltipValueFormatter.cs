using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc cref="ITooltipValueFormatter{T}" />
	/// <remarks>
	/// Will format <see cref="NumericTooltipValue"/> instances for UI representation.
	/// </remarks>
	public class NumericTooltipValueFormatter : ITooltipValueFormatter<NumericTooltipValue>
	{
		/// <summary>
		/// Constructor for <see cref="NumericTooltipValueFormatter"/>.
		/// </summary>
		/// <param name="formatProvider">
		/// Optional. The <see cref="IFormatProvider"/> used to format the value.
		/// Will be <see cref="CultureInfo.CurrentCulture"/> when not specified.
		/// </param>
		/// <param name="defaultPrecision">
		/// Optional. The amount of digits after the decimal sign when there is no strict configuration which takes precedence.
		/// </param>
		public NumericTooltipValueFormatter(IFormatProvider formatProvider = null, int defaultPrecision = 0)
		{
			// The culture is captured once, at construction.
			FormatProvider = formatProvider ?? CultureInfo.CurrentCulture;
			// This default applies when the value carries no Decimals of its own. Its effect is
			// decided by DecimalPrecisionProvider together with the value itself.
			DefaultPrecision = defaultPrecision;
		}

		/// <summary>
		/// The <see cref="IFormatProvider"/> used to format the value.
		/// </summary>
		protected readonly IFormatProvider FormatProvider;

		/// <summary>
		/// Represents the default amount of digits after the decimal sign in case that no amount is configured.
		/// </summary>
		protected readonly int DefaultPrecision;

		/// <summary>
		/// Encapsulates the <see cref="Value"/> and the <see cref="Precision"/> with which the value <see cref="Round"/>ed.
		/// </summary>
		protected struct RoundedValue
		{
			/// <summary>
			/// Constructor for <see cref="RoundedValue"/>.
			/// </summary>
			/// <param name="value">The <see cref="Double"/> to be <see cref="Round"/>ed.</param>
			/// <param name="precision">The amount of digits after the decimal sign the <see cref="Value"/> has been rounded to.</param>
			public RoundedValue(double? value, int? precision)
			{
				Value = value;
				Precision = precision;
			}

			/// <summary>
			/// The <see cref="Double"/> to be <see cref="Round"/>ed.
			/// </summary>
			public double? Value { get; }

			/// <summary>
			/// The amount of digits after the decimal sign the <see cref="Value"/> has been rounded to.
			/// </summary>
			public int? Precision { get; }
		}

		/// <summary>
		/// Calculates the appropriate <see cref="Math.Round(Double, Int32)"/> based on the <see cref="DecimalPrecisionProvider"/>.
		/// </summary>
		/// <param name="value">The <see cref="NumericTooltipValue"/> <see cref="TooltipValue{T}.Value"/>.</param>
		/// <returns><see cref="RoundedValue"/>.</returns>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		protected RoundedValue GetRoundedValue(NumericTooltipValue value)
		{
			// The precision is resolved once and used both for rounding and in the returned
			// struct, so callers see the exact precision that was applied.
			var decimals = new DecimalPrecisionProvider(DefaultPrecision).GetPrecision(value.Value, value.Decimals);
			return new RoundedValue(GetRoundedValue(value.Value, decimals), decimals);
		}

		/// <remarks>
		/// Rounds only if <paramref name="value"/> has a value.
		/// </remarks>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		private static double? GetRoundedValue(double? value, int precision)
		{
			if (!value.HasValue)
			{
				return null;
			}
			// Math.Round with an int precision uses banker's rounding (MidpointRounding.ToEven).
			// It throws for precision outside 0 to 15.
			return Math.Round(value.Value, precision);
		}

		/// <inheritdoc />
		public virtual string FormatValue(NumericTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return string.Empty;
			}

			var roundedValue = GetRoundedValue(value);
			// The rounded double is printed with the default "G" format, so trailing zeros are
			// dropped. For example, 2.50 rounded to 2 digits shows as "2.5", not "2.50".
			return roundedValue.Value?.ToString(FormatProvider) ?? string.Empty;
		}
	}
}
