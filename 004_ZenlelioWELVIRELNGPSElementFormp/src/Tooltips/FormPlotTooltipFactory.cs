/*
 * Builds the labelled tooltip lines and groups that the form-plot tooltips show for a point:
 * angle, height, segment, characteristic, point number, delta, status, position, direction and
 * tolerance limits. Each kind comes as a pair of overloads. One takes a raw value, wraps it in a
 * tooltip value and supplies a default formatter. The other takes the wrapped value and attaches a
 * fixed key and a localized label through TooltipFactory. Keys for generic overloads are scoped to
 * the type argument T. The two formatter helpers at the top are the defaults the wrapping
 * overloads fall back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Common;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    public static class FormPlotTooltipFactory
    {
        #pragma warning disable 1591, 612, 618, 659, 672, CA1305, CA1031, CS1591

        /// <summary>
        /// Returns an angle formatter that always appends the unit; adjustAngle is passed through
        /// to the formatter's AdjustValue flag.
        /// </summary>
        public static UnitConverterTooltipValueFormatter CreateFormatterForAngleValue(TypeOfMeasureUnit sourceUnit, bool adjustAngle = true)
        {
            // Angle precision comes from the global settings, while the length formatter below
            // takes UnitValue.DecimalPrecision, so the two defaults can round differently.
            return new UnitConverterTooltipValueFormatter(sourceUnit, Zenlelio.WELVIREL.NGPS.GlobalSettings.Settings.DecimalPrecision)
            {
                AppendUnit = true,
                AdjustValue = adjustAngle,
            };
        }

        /// <summary>
        /// Default length formatter in millimetres, used whenever a caller passes no formatter to
        /// the height, position, direction or numeric-value overloads.
        /// </summary>
        public static UnitConverterTooltipValueFormatter CreateFormatterForLengthValue(bool appendUnit = true, bool correctPrecision = false)
        {
            return new UnitConverterTooltipValueFormatter(TypeOfMeasureUnit.LengthAsMm, UnitValue.DecimalPrecision)
            {
                AppendUnit = appendUnit,
                CorrectPrecision = correctPrecision,
            };
        }

        /// <summary>
        /// Returns null for a missing angle, so callers must handle a null line. Otherwise the
        /// value goes through Angle.Rad2Deg and then Angle.AdjustAngle before it is wrapped.
        /// Without a formatter, a decimal-degree formatter with default adjustment is used.
        /// </summary>
        public static TooltipLine CreateAngleLine<T>(double? angle, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            if (!angle.HasValue)
            {
                return null;
            }

            return CreateAngleLine<T>(new NumericTooltipValue(Angle.AdjustAngle(Angle.Rad2Deg(angle.Value)), decimalPrecision, valueFormatter ?? CreateFormatterForAngleValue(TypeOfMeasureUnit.AngleAsDecimalDegree)));
        }

        /// <summary>
        /// Extension form: adds the fixed "Angle" key and the localized label to an already built
        /// value. The height, segment and characteristic pairs below follow the same pattern.
        /// </summary>
        public static TooltipLine CreateAngleLine<T>(this NumericTooltipValue tooltipValue)
        {
            return TooltipFactory.CreateLine<T>(tooltipValue, "Angle", ResourceHelper.Get<FormplotBase>("Angle"));
        }

        /// <summary>
        /// Same null contract as the angle overload; the height is used unchanged, with the
        /// millimetre length formatter as the default.
        /// </summary>
        public static TooltipLine CreateHeightLine<T>(double? height, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            if (!height.HasValue)
            {
                return null;
            }

            return CreateHeightLine<T>(new NumericTooltipValue(height.Value, decimalPrecision, valueFormatter ?? CreateFormatterForLengthValue()));
        }

        public static TooltipLine CreateHeightLine<T>(this NumericTooltipValue tooltipValue)
        {
            return TooltipFactory.CreateLine<T>(tooltipValue, "Height", ResourceHelper.Get<FormplotBase>("Height"));
        }

        /// <summary>
        /// A null point or a point without a segment gives a line with an empty segment name, not a
        /// null line.
        /// </summary>
        public static TooltipLine CreateSegmentLine<T>(Point value)
        {
            return CreateSegmentLine<T>(new LiteralTooltipValue(value?.Segment?.Name ?? string.Empty));
        }

        public static TooltipLine CreateSegmentLine<T>(this LiteralTooltipValue tooltipValue)
        {
            return TooltipFactory.CreateLine<T>(tooltipValue, "Segment", ResourceHelper.Get<FormplotBase>("Segment"));
        }

        public static TooltipLine CreateCharacteristicLine<T>(string value)
        {
            return CreateCharacteristicLine<T>(new LiteralTooltipValue(value));
        }

        public static TooltipLine CreateCharacteristicLine<T>(this LiteralTooltipValue tooltipValue)
        {
            return TooltipFactory.CreateLine<T>(tooltipValue, "Characteristic", ResourceHelper.Get<FormplotBase>("Characteristic"));
        }

        /// <summary>
        /// The title is the point number with no label; a null point falls back to number 1.
        /// </summary>
        public static TooltipLine CreateTitle<T>(Point value)
        {
            return CreatePointNrLine<T>(value?.Index ?? 1, false);
        }

        /// <summary>
        /// Both branches use the "PointNr" key. With a label, the bare integer sits beside the
        /// localized "Point" label. Without one, the number is formatted into the "PointNr"
        /// resource text and the label is empty; CreateTitle relies on this second branch.
        /// </summary>
        public static TooltipLine CreatePointNrLine<T>(int pointNumber, bool withLabel = true)
        {
            if(withLabel)
            {
                return TooltipFactory.CreateLine<T>(new IntegerTooltipValue(pointNumber), "PointNr", ResourceHelper.Get<FormplotBase>("Point"));
            }

            return TooltipFactory.CreateLine<T>(new LiteralTooltipValue(ResourceHelper.Format<FormplotBase>("PointNr", pointNumber)), "PointNr", string.Empty);
        }

        public static TooltipLine CreateDeltaLine<T>(double value, int? decimalPrecision, ITooltipValueFormatter<NumericTooltipValue> valueFormatter)
        {
            return CreateDeltaLine<T>(new NumericTooltipValue(value, decimalPrecision, valueFormatter)); 
        }

        public static TooltipLine CreateDeltaLine<T>(NumericTooltipValue tooltipValue)
        {
            return TooltipFactory.CreateLine<T>(tooltipValue, "Delta", ResourceHelper.Get<FormplotBase>("Delta"));
        }

        /// <summary>
        /// A null point is read as PointState.None, which matches no flag in GetStatus and so shows
        /// the valid text.
        /// </summary>
        public static ITooltipEntry CreateStatusLine<T>(Point value)
        {
            return CreateStatusLine<T>(new LiteralTooltipValue(GetStatus(value?.State ?? PointState.None)));
        }

        public static ITooltipEntry CreateStatusLine<T>(this LiteralTooltipValue tooltipValue)
        {
            // The single status line is wrapped in its own group rather than returned as a bare
            // line, which is why these overloads return ITooltipEntry.
            return TooltipFactory.CreateGroup(TooltipFactory.CreateLine<T>(tooltipValue, "Status", ResourceHelper.Get<FormplotBase>("Status")), false);
        }

        /// <summary>
        /// Produces three lines keyed PositionX, PositionY and PositionZ under the "Position"
        /// group. The same precision and formatter are shared by all three, defaulting to the
        /// length formatter.
        /// </summary>
        public static TooltipGroup CreatePositionGroup<T>(Point3D position, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            return TooltipFactory.CreateGroup<T>(new List<TooltipLine> { CreateNumericValueLine<T>("PositionX", "X", position.X, decimalPrecision, valueFormatter), CreateNumericValueLine<T>("PositionY", "Y", position.Y, decimalPrecision, valueFormatter), CreateNumericValueLine<T>("PositionZ", "Z", position.Z, decimalPrecision, valueFormatter) }, "Position", ResourceHelper.Get<FormplotBase>("Position"));
        }

        /// <summary>
        /// Mirrors the position group for a direction vector, so direction components also default
        /// to the millimetre length formatter.
        /// </summary>
        public static TooltipGroup CreateDirectionGroup<T>(Vector3D direction, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            return TooltipFactory.CreateGroup<T>(new List<TooltipLine> { CreateNumericValueLine<T>("DirectionX", "X", direction.X, decimalPrecision, valueFormatter), CreateNumericValueLine<T>("DirectionY", "Y", direction.Y, decimalPrecision, valueFormatter), CreateNumericValueLine<T>("DirectionZ", "Z", direction.Z, decimalPrecision, valueFormatter) }, "Direction", ResourceHelper.Get<FormplotBase>("Direction"));
        }

        /// <summary>
        /// Scopes the key to T through TooltipFactory.CreateKey and delegates to the untyped
        /// overload below.
        /// </summary>
        public static TooltipLine CreateNumericValueLine<T>(string key, string label, double value, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            return CreateNumericValueLine(TooltipFactory.CreateKey(typeof(T), key), label, value, decimalPrecision, valueFormatter);
        }

        /// <summary>
        /// Here the key is used exactly as given; a null formatter falls back to the millimetre
        /// length formatter with the unit appended.
        /// </summary>
        public static TooltipLine CreateNumericValueLine(string key, string label, double value, int? decimalPrecision = null, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null)
        {
            return TooltipFactory.CreateLine(new NumericTooltipValue(value, decimalPrecision, valueFormatter ?? CreateFormatterForLengthValue()), key, label);
        }

        /// <summary>
        /// Convenience overload that passes a null precision.
        /// </summary>
        public static IEnumerable<TooltipLine> CreateLimitLines(WellKnownToleranceLimits limit, double lowerLimitValue, double upperLimitValue, ITooltipValueFormatter<NumericTooltipValue> valueFormatter)
        {
            return CreateLimitLines(limit, lowerLimitValue, upperLimitValue, null, valueFormatter);
        }

        public static IEnumerable<TooltipLine> CreateLimitLines(WellKnownToleranceLimits limit, double lowerLimitValue, double upperLimitValue, int? decimalPrecision, ITooltipValueFormatter<NumericTooltipValue> valueFormatter)
        {
            return CreateLimitLines(limit, new NumericTooltipValue(lowerLimitValue, decimalPrecision, valueFormatter), new NumericTooltipValue(upperLimitValue, decimalPrecision, valueFormatter));
        }

        /// <summary>
        /// Returns the lower line first, then the upper line. Keys come from
        /// LimitsTooltipFactory.GetTooltipKey plus ".Lower" or ".Upper". Labels are looked up with
        /// the enum value's name plus the same suffix, against this factory type rather than
        /// FormplotBase.
        /// </summary>
        public static IEnumerable<TooltipLine> CreateLimitLines(WellKnownToleranceLimits limit, NumericTooltipValue lowerLimitValue, NumericTooltipValue upperLimitValue)
        {
            var limitKey = LimitsTooltipFactory.GetTooltipKey(limit);
            return new List<TooltipLine>
            {
                TooltipFactory.CreateLine(lowerLimitValue, limitKey + ".Lower", ResourceHelper.Get(typeof(FormPlotTooltipFactory), limit + ".Lower")),
                TooltipFactory.CreateLine(upperLimitValue, limitKey + ".Upper", ResourceHelper.Get(typeof(FormPlotTooltipFactory), limit + ".Upper")),
            };
        }

        /// <summary>
        /// Groups the two limit lines under the limit's tooltip key, with no separate label
        /// argument.
        /// </summary>
        public static TooltipGroup CreateLimitGroup(WellKnownToleranceLimits limit, NumericTooltipValue lowerLimitValue, NumericTooltipValue upperLimitValue)
        {
            var limitKey = LimitsTooltipFactory.GetTooltipKey(limit);
            return TooltipFactory.CreateGroup(CreateLimitLines(limit, lowerLimitValue, upperLimitValue), limitKey);
        }

        /// <summary>
        /// Collects one localized text per set flag, in the order of the checks below, and joins
        /// them with ", ". For example, a state with Outlier and Duplicated gives the outlier text,
        /// then ", ", then the duplicate text.
        /// </summary>
        private static string GetStatus(PointState status)
        {
            var statusTexts = new List<string>();
            if(status.HasFlag(PointState.Outlier))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.Outlier"));
            }

            if (status.HasFlag(PointState.HasTiltedPoint))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.TiltedAcceleration"));
            }

            if (status.HasFlag(PointState.HasOpticallyTiltedPoint))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.TiltedForce"));
            }

            if (status.HasFlag(PointState.Overlapped))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.Overlapp"));
            }

            if (status.HasFlag(PointState.Duplicated))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.Duplicate"));
            }

            if (status.HasFlag(PointState.EvaluationRange))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.EvaluationRange"));
            }

            if (status.HasFlag(PointState.IgnoreGroove1))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.IgnoreGroove1"));
            }

            if (status.HasFlag(PointState.IgnoreGroove2))
            {
                statusTexts.Add(ResourceHelper.Get<FormplotBase>("Status.IgnoreGroove2"));
            }

            // No matching flag means an empty list, so the valid text is shown instead of an empty
            // string.
            if(!statusTexts.Any())
            {
                statusTexts.Add(ResourceHelper.Get(typeof(FormplotBase), "Status.Valid"));
            }

            return string.Join(", ", statusTexts);
        }
    }
}
