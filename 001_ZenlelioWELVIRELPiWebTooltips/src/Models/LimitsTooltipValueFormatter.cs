using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc cref="ITooltipValueFormatter{T}" />
	/// <remarks>
	/// Will format <see cref="LimitsTooltipValue"/> instances for UI representation.
	/// </remarks>
	public class LimitsTooltipValueFormatter : ITooltipValueFormatter<LimitsTooltipValue>
	{
		/// <summary>
		/// Constructor for <see cref="LimitsTooltipValueFormatter"/>.
		/// </summary>
		/// <param name="formatProvider">
		/// Optional. The <see cref="IFormatProvider"/> used to format the value.
		/// Will be <see cref="CultureInfo.CurrentCulture"/> when not specified.
		/// </param>
		/// <param name="defaultPrecision">
		/// Optional. The amount of digits after the decimal sign when there is no strict configuration which takes precedence.
		/// </param>
		public LimitsTooltipValueFormatter(IFormatProvider formatProvider = null, int defaultPrecision = 3)
		{
			FormatProvider = formatProvider ?? CultureInfo.CurrentCulture;
			DefaultPrecision = defaultPrecision;
		}

		/// <summary>
		/// The <see cref="IFormatProvider"/> used to format the value.
		/// </summary>
		protected readonly IFormatProvider FormatProvider;

		/// <summary>
		/// Represents the default amount of digits after the decimal sign for the <see cref="Tolerance"/>" in case that no amount is configured.
		/// </summary>
		protected readonly int DefaultPrecision;

		/// <summary>
		/// Both bounds are formatted with one shared precision. The larger of the two precisions
		/// wins, so neither bound loses digits.
		/// </summary>
		private int GetPrecision(Tolerance tolerance, int? decimals)
		{
			// A new provider is created on every call, seeded with this formatter's default
			// precision.
			var decimalPrecisionProvider = new DecimalPrecisionProvider(DefaultPrecision);
			var lowerPrecision = decimalPrecisionProvider.GetPrecision(tolerance.LowerTol, decimals);
			var upperPrecision = decimalPrecisionProvider.GetPrecision(tolerance.UpperTol, decimals);
			// For example, a lower bound needing 2 digits and an upper bound needing 4 are both
			// shown with 4.
			return Math.Max(lowerPrecision, upperPrecision);
		}

		/// <inheritdoc cref="ITooltipValueFormatter{T}.FormatValue" />
		public string FormatValue(LimitsTooltipValue value)
		{
			// An unbounded tolerance is not short-circuited here. Its text comes entirely from
			// Tolerance.ToString.
			var decimals = GetPrecision(value.Value, value.Decimals);
			return value.Value.ToString(FormatProvider, decimals);
		}
	}
}
