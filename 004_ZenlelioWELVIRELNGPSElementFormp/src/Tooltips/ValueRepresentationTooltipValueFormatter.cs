/*
 * Adapts a ValueRepresentationFormatter to the tooltip value formatter interface, appending the
 * unit unless AppendUnit is cleared.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <inheritdoc />
	public class ValueRepresentationTooltipValueFormatter : ITooltipValueFormatter<NumericTooltipValue>
	{
		/// <inheritdoc />
		public bool AppendUnit { get; set; } = true;

		/// <inheritdoc />
		public ValueRepresentationTooltipValueFormatter(ValueRepresentationFormatter valueRepresentationFormatter)
		{
			ValueRepresentationFormatter = valueRepresentationFormatter;
		}

		/// <inheritdoc />
		public ValueRepresentationFormatter ValueRepresentationFormatter { get; }

		/// <inheritdoc />
		public bool CorrectPrecision { get; set; }

		/// <inheritdoc />
		public string FormatValue(NumericTooltipValue value)
		{
			// An empty value, or one without a number, produces an empty string.
			if (value.IsEmpty || !value.Value.HasValue)
				return "";

			// When the value carries no Decimals, -1 is passed on as the precision.
			int decimalPrecision = value.Decimals ?? -1;

			return ValueRepresentationFormatter.FormatValue(value.Value.Value, AppendUnit, decimalPrecision, CorrectPrecision);
		}
	}
}
