/*
 * A characteristic filter that accepts a characteristic when one statistical function, computed
 * over its measured values, compares with a target number in the chosen mode. Setup fixes the
 * function, mode and target. IsValid gathers the characteristic's values from the measurements
 * offered by the base class, evaluates the function with the settings service, and applies the
 * comparison. The state is persisted as Function, CompareMode and TargetValue. An older numeric
 * Key element is still read; it is mapped to a function when possible and kept for the display
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
    public class StatisticalValueMultiCharacteristicFilterEntry : CharacteristicFilterEntry
    {
        /// <summary>
        /// The functions computed from the values of one characteristic and its limits; the first is the default of a
        /// new comparison.
        /// </summary>
        public static readonly StatisticsFunctionKey[] SupportedFunctions =
        {
            StatisticsFunctionKey.GlobalCapability,
            StatisticsFunctionKey.CalculateMean,
            StatisticsFunctionKey.CalculateStandardDeviation,
            StatisticsFunctionKey.CalculateRange,
            StatisticsFunctionKey.CalculateSpread,
            StatisticsFunctionKey.CalculateNumberOfMeasuringPoints,
            StatisticsFunctionKey.CalculateAutomaticNestedMean,
            StatisticsFunctionKey.CalculateAutomaticNestedStandardDeviation,
            StatisticsFunctionKey.CalculateAutomaticNestedMinimum,
            StatisticsFunctionKey.CalculateAutomaticNestedMaximum,
            StatisticsFunctionKey.CalculateAutomaticNestedRange,
            StatisticsFunctionKey.CalculateRealMaterialStandardUncertainty,
            StatisticsFunctionKey.OverallTolerance,
            StatisticsFunctionKey.LowerTolerance,
            StatisticsFunctionKey.Yield,
            StatisticsFunctionKey.MaxSampleSize
        };

        /// <summary>
        /// Passed to every statistics evaluation in IsValid.
        /// </summary>
        private readonly ISettingsService _SettingsService;

        /// <summary>
        /// GreaterThan until Setup or Deserialize sets another mode.
        /// </summary>
        public StatisticalValueCompareMode CompareMode { get; private set; } = StatisticalValueCompareMode.GreaterThan;

        public StatisticalValueMultiCharacteristicFilterEntry(ISettingsService settingsService)
        {
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        /// <summary>
        /// Null when a legacy key could not be mapped. In that case IsValid always returns false
        /// and Serialize writes no Function element.
        /// </summary>
        public StatisticsFunctionKey? Function { get; private set; }
        public double TargetValue { get; private set; }

        /// <summary>
        /// Set only from a legacy Key element and never serialized back; it only labels an unknown
        /// function in GetName.
        /// </summary>
        public int? LegacyKey { get; private set; }

        /// <summary>
        /// Returns the same instance so that creation and configuration can be chained.
        /// </summary>
        public StatisticalValueMultiCharacteristicFilterEntry Setup(StatisticsFunctionKey function, StatisticalValueCompareMode compareMode, double targetValue)
        {
            Function = function;
            TargetValue = targetValue;
            CompareMode = compareMode;

            return this;
        }

        public override string GetName()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(ResourceHelper.Get<StatisticalValueMultiCharacteristicFilterEntry>("Name")).Append(" ");
            // A missing function shows as "unknown", followed by the legacy number in parentheses
            // when known, e.g. key 7 gives "unknown ( 7 )". The mode and target follow without
            // separators.
            builder.Append(Function.HasValue ? new LocalizableEnumConverter(typeof(StatisticsFunctionKey)).ConvertToString(Function.Value) : "unknown" + (LegacyKey.HasValue ? " ( " + LegacyKey.Value + " )" : ""));
            builder.Append(new LocalizableEnumConverter(typeof(StatisticalValueCompareMode)).ConvertToString(CompareMode));
            builder.Append(TargetValue);

            return builder.ToString();
        }

        public override bool IsValid(IMeasurementViewCollection measurementViewCollection, IInspectionPlanEntity characteristic)
        {
            if (characteristic == null)
                return false;

            // Any failure ends in the catch and returns false, including the
            // InvalidOperationException that Function.Value throws when no function is set.
            try
            {
                IEnumerable<MeasurementValue> measurementValues = MeasurementDataHelper.GetMeasurementValues(GetMeasurements(measurementViewCollection), new[] { characteristic });
                // The statistic is computed from this one characteristic and its values only, and
                // the result is nullable.
                double? targetValue = StatisticCalculationHelper.CalculateStatisticalDoubleValue(Function.Value, new[] { characteristic }, measurementValues.ToArray(), _SettingsService);

                // A mode not listed here falls through to the final false.
                switch (CompareMode)
                {
                    case StatisticalValueCompareMode.LessThan: return targetValue.IsLessThan(TargetValue);
                    case StatisticalValueCompareMode.GreaterThan: return targetValue.IsGreaterThan(TargetValue);
                    case StatisticalValueCompareMode.LessThanOrEqual: return targetValue.IsLessThanOrEqualTo(TargetValue);
                    case StatisticalValueCompareMode.GreaterThanOrEqual: return targetValue.IsGreaterThanOrEqualTo(TargetValue);
                    case StatisticalValueCompareMode.Equal: return targetValue.IsEqualTo(TargetValue);
                }
            }
            catch { }
            return false;
        }

        public override bool Equals(object obj)
        {
            StatisticalValueMultiCharacteristicFilterEntry other = obj as StatisticalValueMultiCharacteristicFilterEntry;

            if (other == null)
                return false;

            // TargetValue is compared with IsEqualTo rather than ==, and LegacyKey is not
            // compared.
            return base.Equals(obj) && Function == other.Function && CompareMode == other.CompareMode && TargetValue.IsEqualTo(other.TargetValue);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (Function == null ? 0 : Function.GetHashCode()) ^ CompareMode.GetHashCode() ^ TargetValue.GetHashCode();
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // Skipped when no function is known, so an entry read from an unmappable legacy key
            // reloads with a null Function again.
            if (Function != null)
                node.WriteEnumElement("Function", Function.Value);

            node.WriteEnumElement("CompareMode", CompareMode);
            node.WriteDoubleElement("TargetValue", TargetValue);
        }

        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                // Older data stores a numeric key instead of a Function element. It is mapped with
                // StatisticsEvaluation.KValueToFunctionKey, and a failed mapping leaves Function
                // null. Whichever of Key and Function is read last wins.
                case "Key":
                    LegacyKey = node.ReadIntegerElement();

                    try
                    {
                        Function = StatisticsEvaluation.KValueToFunctionKey(LegacyKey.Value);
                    }
                    catch
                    {
                        Function = null;
                    }
                    // The break leads to the final return true, so the Key node counts as
                    // consumed.
                    break;
                case "CompareMode":
                    CompareMode = node.ReadEnumElement<StatisticalValueCompareMode>();
                    return true;
                case "Function":
                    Function = node.ReadEnumElement<StatisticsFunctionKey>();
                    return true;
                case "TargetValue":
                    TargetValue = node.ReadDoubleElement();
                    return true;
                default:
                    return false;
            }

            return true;
        }
    }
}
