/*
 * Converts and formats measured values from a source unit, given as an enum or parsed from a unit
 * string, into the length or angle unit chosen in the global settings. The constructor fixes the
 * destination unit, the kind of measure and the unit label once. GetConvertedValue then sends
 * lengths to a numeric mm or inch conversion and angles to FormatValueAsAngle, which rounds and
 * picks one formatter per source and destination pair among decimal degrees, radians and
 * degree-minute-second text. Output uses DecimalPrecision unless a length precision is passed, and
 * a unit label may be appended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using static Zenlelio.WELVIREL.NGPS.GlobalSettings;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;

namespace Zenlelio.WELVIREL.Globals
{
    public class UnitConverter
    {
        /// <summary>
        /// The string goes through ParseSourceUnit, so unrecognised or empty text yields a
        /// converter with measure None that formats values without conversion.
        /// </summary>
        public UnitConverter(string sourceUnitAsString, ushort decimalPrecision = 4)
            : this(ParseSourceUnit(sourceUnitAsString), decimalPrecision)
        {
        }

        public UnitConverter(TypeOfMeasureUnit sourceUnit, ushort decimalPrecision = 4)
        {
            TypeOfSourceUnit = sourceUnit;
            // Precision is clamped by DecimalPrecisionValidator before use; every formatting path
            // reads it unless a caller passes its own length precision.
            DecimalPrecision = (ushort)DecimalPrecisionValidator.ClampPrecision(decimalPrecision);

            // Destination unit, measure and label are fixed here from the global settings, so a
            // settings change takes effect only in converters built afterwards.
            TypeOfDestinationUnit = GetDestinationUnit(TypeOfSourceUnit);
            TypeOfMeasure = GetDestinationMeasure(TypeOfSourceUnit);
            DestinationUnitAsString = GetDestinationUnitString(TypeOfDestinationUnit);
        }

        #region Properties

        public string DestinationUnitAsString { get; }
        public TypeOfMeasureUnit TypeOfSourceUnit { get; }
        public TypeOfMeasureUnit TypeOfDestinationUnit { get; }
        public TypeOfMeasure TypeOfMeasure { get; }
        public ushort DecimalPrecision { get; }

        #endregion

        #region Const Field

        /// <summary>
        /// 25.4 mm per inch; it also gives MmToWpf, about 3.7795 pixels per millimetre, and
        /// WpfToMm, about 0.2646 millimetres per pixel.
        /// </summary>
        private const double InchToMmFactor = 25.4;

        /// <summary>
        /// WPF device independent pixels (1/96 inch) per millimetre.
        /// </summary>
        public const double MmToWpf = 96.0 / InchToMmFactor;

        /// <summary>
        /// Millimetres per WPF device independent pixel.
        /// </summary>
        public const double WpfToMm = InchToMmFactor / 96.0;

        /// <summary>
        /// The unit sets compare case-insensitively, so MM or DEG match; for output, First() on a
        /// set supplies the label that is written.
        /// </summary>
        private static readonly HashSet<string> MetricLengthUnits =
            new HashSet<string>(new[] { "mm" },
                StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> ImperialLengthUnits =
            new HashSet<string>(new[] { "inch", "\"" },
                StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> DecimalDegreeUnits =
            new HashSet<string>(new[] { "°", "deg" },
                StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> RadianUnits =
            new HashSet<string>(new[] { "rad", "°\"'" },
                StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> DegreeMinuteSecondUnits =
            new HashSet<string>(new[] { "arcsec" },
                StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Angles are rounded to at least this many decimals before conversion, even when
        /// DecimalPrecision is lower.
        /// </summary>
        private const ushort MinimumAnglePrecision = 6;
        #endregion

        #region Methods

        /// <summary>
        /// Checks the sets in a fixed order and returns the first match; no string is in two sets,
        /// so the order does not change the result. Null, empty or unknown text gives None.
        /// </summary>
        private static TypeOfMeasureUnit ParseSourceUnit(string sourceUnit)
        {
            if (string.IsNullOrEmpty(sourceUnit))
            {
                return TypeOfMeasureUnit.None;
            }

            if (MetricLengthUnits.Contains(sourceUnit))
            {
                return TypeOfMeasureUnit.LengthAsMm;
            }

            if (ImperialLengthUnits.Contains(sourceUnit))
            {
                return TypeOfMeasureUnit.LengthAsInch;
            }

            if (DecimalDegreeUnits.Contains(sourceUnit))
            {
                return TypeOfMeasureUnit.AngleAsDecimalDegree;
            }

            if (DegreeMinuteSecondUnits.Contains(sourceUnit))
            {
                return TypeOfMeasureUnit.AngleAsDegreeMinuteSecond;
            }

            if (RadianUnits.Contains(sourceUnit))
            {
                return TypeOfMeasureUnit.AngleAsRadian;
            }

            return TypeOfMeasureUnit.None;
        }

        /// <summary>
        /// Lengths and angles take their unit from the global settings whatever the source unit is,
        /// so a mm source may also have a mm destination and need no conversion; enum values not
        /// listed throw InvalidEnumArgumentException.
        /// </summary>
        private static TypeOfMeasureUnit GetDestinationUnit(TypeOfMeasureUnit sourceUnit)
        {
            switch (sourceUnit)
            {
                case TypeOfMeasureUnit.LengthAsMm:
                case TypeOfMeasureUnit.LengthAsInch:
                    return Settings.UnitOfLengths;

                case TypeOfMeasureUnit.AngleAsDecimalDegree:
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:
                case TypeOfMeasureUnit.AngleAsRadian:
                    return Settings.UnitOfAngles;

                case TypeOfMeasureUnit.None:
                    return TypeOfMeasureUnit.None;

                default:
                    throw new InvalidEnumArgumentException(nameof(TypeOfSourceUnit), (int)sourceUnit, typeof(TypeOfMeasureUnit));
            }
        }

        private static TypeOfMeasure GetDestinationMeasure(TypeOfMeasureUnit sourceUnit)
        {
            switch (sourceUnit)
            {
                case TypeOfMeasureUnit.LengthAsMm:
                case TypeOfMeasureUnit.LengthAsInch:
                    return TypeOfMeasure.Length;

                case TypeOfMeasureUnit.AngleAsDecimalDegree:
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:
                case TypeOfMeasureUnit.AngleAsRadian:
                    return TypeOfMeasure.Angle;

                case TypeOfMeasureUnit.None:
                    return TypeOfMeasure.None;

                default:
                    throw new InvalidEnumArgumentException(nameof(TypeOfSourceUnit), (int)sourceUnit, typeof(TypeOfMeasureUnit));
            }
        }

        /// <summary>
        /// Degree-minute-second gets no label because those strings already carry the degree,
        /// minute and second marks.
        /// </summary>
        private static string GetDestinationUnitString(TypeOfMeasureUnit sourceUnit)
        {
            switch (sourceUnit)
            {
                case TypeOfMeasureUnit.LengthAsMm:
                    return MetricLengthUnits.First();

                case TypeOfMeasureUnit.LengthAsInch:
                    return ImperialLengthUnits.First();

                case TypeOfMeasureUnit.AngleAsDecimalDegree:
                    return DecimalDegreeUnits.First();

                case TypeOfMeasureUnit.AngleAsRadian:
                    return RadianUnits.First();

                case TypeOfMeasureUnit.None:
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:
                    return string.Empty;

                default:
                    throw new InvalidEnumArgumentException(nameof(TypeOfDestinationUnit), (int)sourceUnit, typeof(TypeOfMeasureUnit));
            }
        }

        private static double ConvertMmToInch(double value)
        {
            return value / InchToMmFactor;
        }

        private static double ConvertInchToMm(double value)
        {
            return value * InchToMmFactor;
        }

        /// <summary>
        /// Converts to degrees without AdjustAngle, so π/2 becomes 90 and then "90° 0' 0"".
        /// </summary>
        private static string FormatRadianToDegreeMinuteSecond(double value)
        {
            return FormatDecimalDegreeToDegreeMinuteSecond(value * 180.0 / Math.PI);
        }

        /// <summary>
        /// A degree-minute-second source is divided by 3600 with no angle adjustment, so 5400 gives
        /// 1.5; a radian source is converted to degrees and passed through AdjustAngle when
        /// adjustAngle is set.
        /// </summary>
        private string FormatDegreeMinuteSecondToDecimalDegree(double value, bool adjustAngle = true, IFormatProvider provider = null)
        {
            switch (TypeOfSourceUnit)
            {
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:

                    value /= 3600;
                    break;

                case TypeOfMeasureUnit.AngleAsRadian:

                    value = adjustAngle ? Angle.AdjustAngle(Angle.Rad2Deg(value)) : Angle.Rad2Deg(value);
                    break;
            }

            return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString(DecimalPrecision, true), provider);
        }

        /// <summary>
        /// A degree-minute-second source is divided by 3600 first; any other source is taken as
        /// degrees. The result goes to radians and through AdjustAngleRadiant when adjustAngle is
        /// set, so 648000 gives 180 and then π.
        /// </summary>
        private string FormatDegreeMinuteSecondToRadian(double value, bool adjustAngle = true, IFormatProvider provider = null)
        {
            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond)
            {
                value /= 3600;
            }

            value = adjustAngle ? Angle.AdjustAngleRadiant(Angle.Deg2Rad(value)) : Angle.Deg2Rad(value);

            return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString(DecimalPrecision, true), provider);
        }

        /// <summary>
        /// Reaches decimal degrees the same way as FormatDegreeMinuteSecondToDecimalDegree, then
        /// writes degrees, minutes and seconds; 3661 gives 1.016944 and then "1° 1' 1"".
        /// </summary>
        private string FormatDegreeMinuteSecondToFormattedDegreeMinuteSecond(double value, bool adjustAngle = true)
        {
            switch (TypeOfSourceUnit)
            {
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:

                    value /= 3600;
                    break;

                case TypeOfMeasureUnit.AngleAsRadian:

                    value = adjustAngle ? Angle.AdjustAngle(Angle.Rad2Deg(value)) : Angle.Rad2Deg(value);
                    break;
            }

            return FormatDecimalDegreeToDegreeMinuteSecond(value);
        }

        private static string FormatDecimalDegreeToDegreeMinuteSecond(double value)
        {
            // The parts are computed on the magnitude and the sign is restored as a leading minus;
            // zero and positive values get none.
            int sign = Math.Sign(value);
            value = Math.Abs(value);

            var deg = (int)value;
            var dec = (Math.Abs(value - deg) * 60);

            var min = (int)dec;
            // Convert.ToInt16 rounds to the nearest whole second, so a fraction just under a
            // minute can yield 60.
            var sec = Convert.ToInt16(Math.Abs(dec - min) * 60);

            // Carries a rounded 60 seconds into the minutes and 60 minutes into the degrees:
            // 10.99999 gives 10 degrees, 59 minutes and 59.964 seconds, which rounds to 60 and
            // ends as "11° 0' 0"".
            if (sec != 0 && sec % 60 == 0)
            {
                min += 1;

                if (min % 60 == 0)
                {
                    deg += 1;
                    min = 0;
                }
                sec = 0;
            }

            var minus = (sign >= 0 ? "" : "-");

            return new StringBuilder("" + minus + deg)
                .Append("° ")
                .Append(min)
                .Append("' ")
                .Append(sec)
                .Append("\"")
                .ToString();
        }

        private string FormatRadianToDecimalDegree(double value, bool adjustAngle = true, IFormatProvider provider = null)
        {
            value = adjustAngle ? Angle.AdjustAngle(Angle.Rad2Deg(value)) : Angle.Rad2Deg(value);

            return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString(DecimalPrecision, true), provider);
        }

        private string FormatDecimalDegreeToRadian(double value, bool adjustAngle = true, IFormatProvider provider = null)
        {
            value = adjustAngle ? Angle.AdjustAngleRadiant(Angle.Deg2Rad(value)) : Angle.Deg2Rad(value);

            return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString(DecimalPrecision, true), provider);
        }

        /// <summary>
        /// Formats through FormatValueAsAngle and appends the destination label: a space and the
        /// radian label, or the degree label with no space. Degree-minute-second and None get no
        /// label, and any other destination throws.
        /// </summary>
        private string GetConvertedAngleValue(double value, bool appendUnit, bool adjustAngle = true)
        {
            if (!appendUnit)
            {
                return FormatValueAsAngle(value, adjustAngle);
            }

            var builder = new StringBuilder().Append(FormatValueAsAngle(value, adjustAngle));
            switch (TypeOfDestinationUnit)
            {
                case TypeOfMeasureUnit.AngleAsRadian:

                    builder.Append(" ").Append(RadianUnits.First());
                    break;

                case TypeOfMeasureUnit.AngleAsDecimalDegree:

                    builder.Append(DecimalDegreeUnits.First());
                    break;

                case TypeOfMeasureUnit.None:
                case TypeOfMeasureUnit.AngleAsDegreeMinuteSecond:
                    return builder.ToString();
                default:
                    throw new InvalidEnumArgumentException(nameof(TypeOfDestinationUnit), (int)TypeOfDestinationUnit, typeof(TypeOfMeasureUnit));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the length first, then formats with the caller's precision, or DecimalPrecision
        /// when precision is negative; 2 with source inch and destination mm becomes 50.8 followed
        /// by " mm".
        /// </summary>
        private string GetConvertedLengthValue(double value, bool appendUnit, int precision)
        {
            value = ConvertLengthValue(value);

            if (!appendUnit)
            {
                return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString((ushort)(precision >= 0 ? precision : DecimalPrecision), true));
            }

            var builder = new StringBuilder().Append(value.ToString(DecimalPrecisionProvider.PrecisionToFormatString((ushort)(precision >= 0 ? precision : DecimalPrecision), true)));
            switch (TypeOfDestinationUnit)
            {
                case TypeOfMeasureUnit.LengthAsMm:

                    builder.Append(" ").Append(MetricLengthUnits.First());
                    break;

                case TypeOfMeasureUnit.LengthAsInch:

                    builder.Append(" ").Append(ImperialLengthUnits.First());
                    break;

                case TypeOfMeasureUnit.None:
                    return builder.ToString();
                default:
                    throw new InvalidEnumArgumentException(nameof(TypeOfDestinationUnit), (int)TypeOfDestinationUnit, typeof(TypeOfMeasureUnit));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts only between mm and inch when source and destination differ, so 25.4 mm becomes
        /// 1 inch; equal units, angles and None pass through unchanged.
        /// </summary>
        public double ConvertLengthValue(double value)
        {
            if (TypeOfSourceUnit == TypeOfMeasureUnit.LengthAsMm && TypeOfDestinationUnit == TypeOfMeasureUnit.LengthAsInch)
            {
                return ConvertMmToInch(value);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.LengthAsInch && TypeOfDestinationUnit == TypeOfMeasureUnit.LengthAsMm)
            {
                return ConvertInchToMm(value);
            }

            return value;
        }

        /// <summary>
        /// Inverse of ConvertLengthValue, turning a value in the destination unit back into the
        /// source unit; with source mm and destination inch, 1 gives 25.4.
        /// </summary>
        public double ConvertLengthValueBack(double value)
        {
            if (TypeOfDestinationUnit == TypeOfMeasureUnit.LengthAsInch && TypeOfSourceUnit == TypeOfMeasureUnit.LengthAsMm)
            {
                return ConvertInchToMm(value);
            }

            if (TypeOfDestinationUnit == TypeOfMeasureUnit.LengthAsMm && TypeOfSourceUnit == TypeOfMeasureUnit.LengthAsInch)
            {
                return ConvertMmToInch(value);
            }

            return value;
        }

        public string FormatValueAsAngle(double value, bool adjustAngle = true, IFormatProvider provider = null)
        {
            // Rounds to at least MinimumAnglePrecision places, so DecimalPrecision 4 still rounds
            // to 6 places here.
            value = Math.Round(value, DecimalPrecision >= MinimumAnglePrecision ? DecimalPrecision : MinimumAnglePrecision);

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDecimalDegree && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond)
            {
                // This pair ignores adjustAngle and provider.
                return FormatDecimalDegreeToDegreeMinuteSecond(value);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDecimalDegree && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsRadian)
            {
                return FormatDecimalDegreeToRadian(value, adjustAngle, provider);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsDecimalDegree)
            {
                return FormatDegreeMinuteSecondToDecimalDegree(value, adjustAngle, provider);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsRadian)
            {
                return FormatDegreeMinuteSecondToRadian(value, adjustAngle, provider);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond)
            {
                return FormatDegreeMinuteSecondToFormattedDegreeMinuteSecond(value);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsRadian && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsDecimalDegree)
            {
                return FormatRadianToDecimalDegree(value, adjustAngle, provider);
            }

            if (TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsRadian && TypeOfDestinationUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond)
            {
                return FormatRadianToDegreeMinuteSecond(value);
            }

            // Pairs not listed above, such as equal units, a non-angle source or None, are only
            // formatted, with no conversion or angle adjustment.
            return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString(DecimalPrecision, true), provider);
        }

        /// <summary>
        /// correctPrecision rounds first, to the place count DecimalPrecisionProvider.GetPrecision
        /// returns. precision applies only to lengths and the default branch, while angles always
        /// use DecimalPrecision, and adjustValue is passed on as adjustAngle. With measure None the
        /// value is formatted unchanged.
        /// </summary>
        public string GetConvertedValue(double value, bool appendUnit = false, int precision = -1, bool correctPrecision = false, bool adjustValue = true)
        {
            if (correctPrecision)
            {
                value = Math.Round(value, DecimalPrecisionProvider.GetPrecision(value, precision));
            }

            switch (TypeOfMeasure)
            {
                case TypeOfMeasure.Length:
                    return GetConvertedLengthValue(value, appendUnit, precision);
                case TypeOfMeasure.Angle:
                    return GetConvertedAngleValue(value, appendUnit, adjustValue);

                default:
                    return value.ToString(DecimalPrecisionProvider.PrecisionToFormatString((ushort)(precision >= 0 ? precision : DecimalPrecision), true));
            }
        }
        #endregion
    }
}
