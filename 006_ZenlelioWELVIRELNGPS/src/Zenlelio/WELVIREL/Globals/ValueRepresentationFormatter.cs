/*
 * Converts and formats measurement values from a source unit and prefix to a destination unit and
 * prefix, covering meter, inch, degrees, radians and percent with no prefix, milli, micro and
 * nano. Two lookup tables give each prefix its symbol and its scale factor, and conversion factors
 * combine a unit-to-unit factor with these scales. SetBestDestinationPrefixForValues can run
 * before FormatValue to choose a destination prefix that suits the size of the data. FormatValue
 * then rescales each value, adjusts the decimal count and appends the unit text. Two factories
 * build formatters for degree and millimeter values and switch the destination unit according to
 * the global unit settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;

namespace Zenlelio.WELVIREL.Globals
{
	public class ValueRepresentationFormatter
	{
		/// <summary>
		/// These symbols are placed in front of the unit name in DestinationDescription; a prefix
		/// not listed here gives empty text.
		/// </summary>
		readonly Dictionary<UnitPrefix, string> _SiPrefixDict = new()
		{
			{ UnitPrefix.None, string.Empty },
			{ UnitPrefix.Milli, "m" },
			{ UnitPrefix.Micro, "µ" },
			{ UnitPrefix.Nano, "n" },
		};

		/// <summary>
		/// Scale of each prefix relative to the base unit; a prefix not listed here counts as 1.
		/// </summary>
		readonly Dictionary<UnitPrefix, double> _FactorSiPrefixDict = new()
		{
			{ UnitPrefix.None, 1 },
			{ UnitPrefix.Milli, 0.001 },
			{ UnitPrefix.Micro, 0.000001 },
			{ UnitPrefix.Nano, 0.000000001 },
		};

		public ValueRepresentationFormatter(MeasuringUnit sourceMeasuringUnit, UnitPrefix sourcePrefix, MeasuringUnit destinationMeasuringUnit, UnitPrefix destinationPrefix)
		{
			SourceMeasuringUnit = sourceMeasuringUnit;
			SourcePrefix = sourcePrefix;

			DestinationMeasuringUnit = destinationMeasuringUnit;
			DestinationPrefix = destinationPrefix;
		}

		public MeasuringUnit DestinationMeasuringUnit { get; set; }
		public UnitPrefix DestinationPrefix { get; set; }
		public MeasuringUnit SourceMeasuringUnit { get; set; }
		public UnitPrefix SourcePrefix { get; set; }

		/// <summary>
		/// For example, Micro with Meter gives "µm". Every unit other than inch, degrees and
		/// radians is written as "m", Percent included.
		/// </summary>
		public string DestinationDescription
		{
			get
			{
				var unit = GetSiPrefixFromUnitPrefix(this.DestinationPrefix);
				unit += DestinationMeasuringUnit switch
				{
					MeasuringUnit.Inch => "inch",
					MeasuringUnit.Degrees => "°",
					MeasuringUnit.Radians => "rad",
					_ => "m",
				};
				return unit;
			}
		}

		/// <summary>
		/// Maps a power of ten to a prefix: [1e-9, 1e-6) gives nano and [1e-6, 1e-3) gives micro.
		/// Milli covers values up to 1 inclusive for a meter destination, but only values below 0.5
		/// for other units, so a factor of 1 gives Milli for meter and None otherwise.
		/// </summary>
		UnitPrefix GetPrefixForFactor(double factor)
		{
			if(factor.IsLessThan(0.000001) && factor.IsGreaterThanOrEqualTo(0.000000001))
			{
				return UnitPrefix.Nano;
			}
			if(factor.IsLessThan(0.001) && factor.IsGreaterThanOrEqualTo(0.000001))
			{
				return UnitPrefix.Micro;
			}
			if(DestinationMeasuringUnit == MeasuringUnit.Meter)
			{
				if(factor.IsLessThanOrEqualTo(1) && factor.IsGreaterThanOrEqualTo(0.001))
				{
					return UnitPrefix.Milli;
				}
			}
			else
			{
				if(factor.IsLessThan(0.5) && factor.IsGreaterThanOrEqualTo(0.001))
				{
					return UnitPrefix.Milli;
				}
			}
			return UnitPrefix.None;
		}

		public void SetBestDestinationPrefixForValues(IEnumerable<double> values)
		{
			// Angle and percent sources keep their current destination prefix.
			if(SourceMeasuringUnit == MeasuringUnit.Degrees
			   || this.SourceMeasuringUnit == MeasuringUnit.Radians
			   || this.SourceMeasuringUnit == MeasuringUnit.Percent)
			{
				return;
			}

			var zero = true;
			var conversionFactor = GetSourceConversionFactor();
			var max = Double.MinValue;

			// Zeros are ignored when finding the largest magnitude; if the values are empty or all
			// zero, the prefix is left unchanged.
			foreach(var value in values.Where(value => !value.IsEqualTo(0)))
			{
				zero = false;
				max = Math.Max(max, Math.Abs(value));
			}
			if(zero)
			{
				return;
			}

			// Example: a largest value of 0.05 with a millimeter source gives 0.05 × 0.001 = 5e-5,
			// and log10 of that is about -4.3. Ceiling gives -4, so the factor is 1e-4, which
			// falls in the Micro range.
			var exponent = Math.Ceiling(Math.Log10(Math.Abs(max * conversionFactor)));

			DestinationPrefix = GetPrefixForFactor(Math.Pow(10, exponent));
		}

		/// <summary>
		/// A unit-to-unit factor applies only for meter↔inch and degrees↔radians; any other pair
		/// uses 1. The result is then scaled by the source prefix, so millimeter to inch gives
		/// 39.37… × 0.001 ≈ 0.03937.
		/// </summary>
		double GetSourceConversionFactor()
		{
			var conversion = 1.0;
			//Standard-SI-Conversion
			if(SourceMeasuringUnit == MeasuringUnit.Meter && DestinationMeasuringUnit == MeasuringUnit.Inch)
			{
				conversion = 39.37007874015748;
			}
			else if(this.SourceMeasuringUnit == MeasuringUnit.Inch && this.DestinationMeasuringUnit == MeasuringUnit.Meter)
			{
				conversion = 0.0254;
			}
			else if(this.SourceMeasuringUnit == MeasuringUnit.Degrees && this.DestinationMeasuringUnit == MeasuringUnit.Radians)
			{
				conversion = Math.PI / 180;
			}
			else if(this.SourceMeasuringUnit == MeasuringUnit.Radians && this.DestinationMeasuringUnit == MeasuringUnit.Degrees)
			{
				conversion = 180 / Math.PI;
			}

			conversion *= GetFactorFromSiPrefix(SourcePrefix);
			return conversion;
		}

		/// <summary>
		/// Dividing by the destination prefix scale turns one source number directly into one
		/// destination number. For example, millimeters to micrometers gives 0.001 / 0.000001 =
		/// 1000.
		/// </summary>
		double GetFullConversionFactor()
		{
			var conversionSource = GetSourceConversionFactor();
			var factorDestinationUnit = GetFactorFromSiPrefix(DestinationPrefix);

			return conversionSource / factorDestinationUnit;
		}

		public string FormatValue(double value, bool appendUnit = true, int decimalPrecision = -1, bool correctPrecision = false)
		{
			// A negative precision selects UnitValue.DecimalPrecision, and the current UI culture
			// is used.
			return FormatValue(value, decimalPrecision >= 0 ? decimalPrecision : UnitValue.DecimalPrecision, appendUnit, correctPrecision, CultureInfo.CurrentUICulture);
		}

		public string FormatValue(double value, int decimalPrecision, bool appendUnit, bool correctPrecision, CultureInfo culture)
		{
			// Clamps the precision to 0–15 so it stays a valid "N" format digit count.
			decimalPrecision = Math.Min(15, Math.Max(0, decimalPrecision));
			var newDecimalPrecision = decimalPrecision;

			//Siprefixes
			if(this.DestinationPrefix != this.SourcePrefix)
			{
				//Calc needed decimalPrecision
				var factor = GetFactorFromSiPrefix(DestinationPrefix) / GetFactorFromSiPrefix(SourcePrefix);
				// Example: going from milli to micro gives factor 0.001, and Math.Log10 gives -3.
				// A precision of 4 then becomes 1, and the result is floored at 0. The precision
				// is changed only while the adjusted count does not exceed the default.
				if(decimalPrecision + (int)Math.Log10(factor) <= UnitValue.DecimalPrecision)
				{
					newDecimalPrecision = decimalPrecision + (int)Math.Log10(factor) >= 0 ? decimalPrecision + (int)Math.Log10(factor) : 0;
				}

				// When the prefixes differ, the value is rescaled only for inch and meter
				// destinations; an inch destination also applies the meter-to-inch factor.
				if(DestinationMeasuringUnit == MeasuringUnit.Inch)
				{
					value *= GetSourceConversionFactor() / GetFactorFromSiPrefix(DestinationPrefix);
				}
				else if(DestinationMeasuringUnit == MeasuringUnit.Meter)
				{
					value /= factor;
				}
			}
			else
			{
				// When the prefixes match, a percent destination is never converted, and a
				// destination with the same unit as the source needs no conversion.
				if(DestinationMeasuringUnit != MeasuringUnit.Percent && DestinationMeasuringUnit != SourceMeasuringUnit)
				{
					value *= GetFullConversionFactor();
				}
			}

			//correct the precision of the returned value
			if(correctPrecision)
			{
				// The provider's precision for the converted value replaces the prefix-adjusted
				// count and starts from the clamped input precision.
				newDecimalPrecision = DecimalPrecisionProvider.GetPrecision(value, decimalPrecision);
			}

			// The "N" format adds culture-specific group separators; with appendUnit, the unit
			// text follows a single space.
			return appendUnit ? value.ToString("N" + newDecimalPrecision.ToString(CultureInfo.InvariantCulture), culture) + " " + DestinationDescription : value.ToString("N" + newDecimalPrecision.ToString(CultureInfo.InvariantCulture), culture);
		}

		string GetSiPrefixFromUnitPrefix(UnitPrefix prefix)
		{
			if(!_SiPrefixDict.ContainsKey(prefix))
			{
				return string.Empty;
			}
			return _SiPrefixDict[prefix];
		}

		double GetFactorFromSiPrefix(UnitPrefix prefix)
		{
			if(!_FactorSiPrefixDict.ContainsKey(prefix))
			{
				return 1;
			}
			return _FactorSiPrefixDict[prefix];
		}

		/// <summary>
		/// The source is always degrees. The destination becomes radians only when the preferred
		/// unit is requested and the global angle setting is radians.
		/// </summary>
		public static ValueRepresentationFormatter CreateConverterForDegreeValues(bool usePreferredUnit = true)
		{
			var sourcePrefix = MeasuringUnit.Degrees;
			UnitPrefix destinationPrefix = UnitPrefix.None;
			if(usePreferredUnit && NGPS.GlobalSettings.Settings.UnitOfAngles == TypeOfMeasureUnit.AngleAsRadian)
			{
				sourcePrefix = MeasuringUnit.Radians;
				destinationPrefix = UnitPrefix.None;
			}

			return new ValueRepresentationFormatter(MeasuringUnit.Degrees, UnitPrefix.None, sourcePrefix, destinationPrefix);
		}

		/// <summary>
		/// The source is millimeters. With the preferred unit requested and the length setting in
		/// inches, the destination becomes inches with no prefix; otherwise the value stays in
		/// millimeters.
		/// </summary>
		public static ValueRepresentationFormatter CreateConverterForMillimeterValues(bool usePreferredUnit = true)
		{
			var destinationPref = MeasuringUnit.Meter;
			var destPref = UnitPrefix.Milli;
			if(usePreferredUnit && NGPS.GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch)
			{
				destinationPref = MeasuringUnit.Inch;
				destPref = UnitPrefix.None;
			}

			return new ValueRepresentationFormatter(MeasuringUnit.Meter, UnitPrefix.Milli, destinationPref, destPref);
		}
	}
}
