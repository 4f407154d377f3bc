using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <summary>
	/// Class to format a value to show in tooltips
	/// </summary>
	public class UnitConverterTooltipValueFormatter : ITooltipValueFormatter<NumericTooltipValue>
	{
		/// <summary>
		/// Used only when the value carries no decimals of its own.
		/// </summary>
		private readonly int _DefaultPrecision;

		/// <summary>
		/// Initialized a new instance of the <see cref="UnitConverterTooltipValueFormatter"/> class.
		/// </summary>
		/// <param name="sourceUnit"></param>
		/// <param name="defaultPrecision"></param>
		public UnitConverterTooltipValueFormatter(TypeOfMeasureUnit sourceUnit, int defaultPrecision)
		{
			TypeOfSourceUnit = sourceUnit;
			_DefaultPrecision = defaultPrecision;
		}

		/// <inheritdoc />
		public TypeOfMeasureUnit TypeOfSourceUnit { get; }

		/// <inheritdoc />
		public bool AppendUnit { get; set; }
		/// <inheritdoc />
		public bool CorrectPrecision { get; set; }

		/// <summary>
		/// Set value to true to adjust the value if not possible in relevant unit.
		/// </summary>
		public bool AdjustValue { get; set; }

		/// <inheritdoc />
		public string FormatValue(NumericTooltipValue value)
		{
			// Empty values and values without a number render as an empty string, not as zero.
			if (value.IsEmpty || !value.Value.HasValue)
				return "";

			// A per-value decimal count overrides the default. The cast to ushort means a negative
			// precision wraps to a large number.
			int precision = value.Decimals ?? _DefaultPrecision;
			// A new converter is built for every call, so each value uses its own precision.
			UnitConverter unitConverter = new UnitConverter(TypeOfSourceUnit, (ushort)precision);

			return unitConverter.GetConvertedValue(value.Value.Value, AppendUnit, precision, CorrectPrecision, AdjustValue);
		}
	}
}
