/*
 * Maps each of the nine StatisticsDataType values to a lower-case string key and back, as
 * extension methods. Each key converts back to the value it came from, so both directions must be
 * changed together when a value is added.
 */
using System;
using System.CodeDom.Compiler;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
    public static class StatisticsDataTypeConverter
    {
        /// <summary>
        /// An enum value outside the nine cases, such as an integer cast to StatisticsDataType,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string ConvertToString(this StatisticsDataType enumValue)
        {
            switch (enumValue)
            {
                case StatisticsDataType.Deviation:
                    // The same literal names the value lists read by HeuristicalMergeStrategy.
                    return "deviation";
                case StatisticsDataType.Cm:
                    return "cm";
                case StatisticsDataType.Cmk:
                    return "cmk";
                case StatisticsDataType.Maximum:
                    return "maximum";
                case StatisticsDataType.Mean:
                    return "mean";
                case StatisticsDataType.Minimum:
                    return "minimum";
                case StatisticsDataType.Range:
                    return "range";
                case StatisticsDataType.StandardDeviation:
                    return "standarddeviation";
                case StatisticsDataType.Variance:
                    return "variance";
                default:
                    throw new ArgumentOutOfRangeException(nameof(enumValue), enumValue, null);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Deviation" or "standard deviation" throw, and a
        /// null string matches no case and throws too.
        /// </summary>
        public static StatisticsDataType ConvertToDataType(this string stringValue)
        {
            switch (stringValue)
            {
                case "deviation":
                    return StatisticsDataType.Deviation;
                case "cm":
                    return StatisticsDataType.Cm;
                case "cmk":
                    return StatisticsDataType.Cmk;
                case "maximum":
                    return StatisticsDataType.Maximum;
                case "mean":
                    return StatisticsDataType.Mean;
                case "minimum":
                    return StatisticsDataType.Minimum;
                case "range":
                    return StatisticsDataType.Range;
                case "standarddeviation":
                    return StatisticsDataType.StandardDeviation;
                case "variance":
                    return StatisticsDataType.Variance;
                default:
                    throw new ArgumentOutOfRangeException(nameof(stringValue), stringValue, null);
            }
        }
    }
}
