/*
 * Computes statistical figures and Nelson rule hits for the characteristics bound to a
 * data-binding consumer. Public entry points resolve the consumer's inspection plan entities,
 * fetch its measurements and pick a path. Functions that compare two characteristics get a 2D
 * context built from the first two entities. All other functions extract measurement values:
 * values carrying aggregated data are read by key, while plain values feed an evaluation context.
 * Double results pass through PrepareDoubleResult, so NaN comes back as null, except in
 * CalculateQuantile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;

namespace Zenlelio.WELVIREL.Globals.Statistics
{
    public static class StatisticCalculationHelper
    {
        /// <summary>
        /// Keys passed to MeasurementValue.GetDouble in CalculateWithAggregatedValues to read one
        /// stored aggregate per function; spread reads both the mean and standard deviation keys.
        /// </summary>
        private const ushort AggregatedMeanKey = 21000;
        private const ushort AggregatedStandardDeviationKey = 21001;
        private const ushort AggregatedRangeKey = 21003;
        private const ushort AggregatedNestedMeanKey = 21004;
        private const ushort AggregatedNestedStandardDeviationKey = 21005;
        private const ushort AggregatedNestedMinimumKey = 21006;
        private const ushort AggregatedNestedMaximumKey = 21007;
        private const ushort AggregatedNestedRangeKey = 21008;
        private const ushort AggregatedRealMaterialStandardUncertaintyKey = 21009;

        /// <summary>
        /// With resultType List, each entity is evaluated alone and an array of double? is returned
        /// in entity order; otherwise one double? is boxed. In List mode the two-characteristic
        /// functions always see a one-element array and so yield null for every entry.
        /// </summary>
        public static object CalculateStatisticalDoubleValue(IDataBindingService dataBindingService, IMeasurementService measurementService, ISettingsService settingsService, StatisticsFunctionKey function, IDataBindingSource consumer, int[] characteristicIndices, StatisticalSystemVarResultType resultType)
        {
            var inspectionPlanEntities = MeasurementDataHelper.GetConsumerEntities(dataBindingService, consumer, characteristicIndices);

            if (resultType == StatisticalSystemVarResultType.List)
            {
                return inspectionPlanEntities.Select(e => CalculateStatisticalDoubleValue(measurementService, settingsService, function, consumer, new[] { e })).ToArray();
            }

            return CalculateStatisticalDoubleValue(measurementService, settingsService, function, consumer, inspectionPlanEntities);
        }

        /// <summary>
        /// Returns null for a null consumer or when no entities were resolved, before any
        /// measurements are requested.
        /// </summary>
        private static double? CalculateStatisticalDoubleValue(IMeasurementService measurementService, ISettingsService settingsService, StatisticsFunctionKey function, IDataBindingSource consumer, IInspectionPlanEntity[] entities)
        {
            if (consumer == null || entities.IsNullOrEmpty())
                return null;

            double? result;
            if (function == StatisticsFunctionKey.CalculateUnifiedLocation || function == StatisticsFunctionKey.CalculateUnifiedSpread ||
                function == StatisticsFunctionKey.CalculateSingleValueDistance || function == StatisticsFunctionKey.CalculateScore)
            {
                // These functions need at least two non-null entities; only entities[0] and
                // entities[1] are used, and any further entities are ignored.
                if (entities.IsNullOrEmpty() || entities.Length < 2 || entities[0] == null || entities[1] == null)
                    return null;
                var context = StatisticsEvaluationContextFactory.CreateContext2D(settingsService, entities[0],
                    entities[1],
                    measurementService.GetMeasurements(consumer));
                result = StatisticsEvaluation.ComputeDouble(function, context);
            }
            else
            {
                // Values are taken from the consumer's measurements for just these entities, then
                // handed to the public overload, which also decides between the aggregated and
                // plain paths.
                var values = MeasurementDataHelper.GetMeasurementValues(measurementService.GetMeasurements(consumer), entities).ToArray();
                result = CalculateStatisticalDoubleValue(function, entities, values, settingsService);
            }

            result = PrepareDoubleResult(result);

            return result;
        }

        /// <summary>
        /// Null or empty entity or value arrays give null. If even one value has aggregated data,
        /// the whole set goes down the aggregated path, including values without it.
        /// </summary>
        public static double? CalculateStatisticalDoubleValue(StatisticsFunctionKey function, IInspectionPlanEntity[] entities, MeasurementValue[] values, ISettingsService settingsService)
        {
            if (entities.IsNullOrEmpty() || values.IsNullOrEmpty())
                return null;
            double? result = null;
            if (values.Any(v => v.GetAggregatedValueCount() > 0))
            {
                result = CalculateWithAggregatedValues(function, values, entities, settingsService);
            }
            else
            {
                // Empty values are filtered out first; if no context can be created, the result
                // stays null instead of throwing.
                if (StatisticsEvaluationContextFactory.TryCreateContext(settingsService, entities, values.FilterEmpty().ToArray(), out var context))
                    result = StatisticsEvaluation.ComputeDouble(function, context);
            }

            result = PrepareDoubleResult(result);

            return result;
        }

        /// <summary>
        /// Needs a context with at least one value and a quantile argument, else null. Unsupported
        /// functions are logged at info level (only when a log is given) and return null. NaN is
        /// not converted here.
        /// </summary>
        public static double? CalculateQuantile(StatisticsFunctionKey function, StatisticsEvaluationContext context, double? value, ILog log)
        {
            double? result = null;
            if (context.Count > 0 && value.HasValue)
            {
                switch (function)
                {
                    case StatisticsFunctionKey.CalculateQuantile:
                        result = context.EmpiricQuantile(value.Value);
                        break;
                    case StatisticsFunctionKey.CalculateQuantileCm:
                        result = context.QuantileCm(value.Value);
                        break;
                    case StatisticsFunctionKey.CalculateQuantileCp:
                        result = context.QuantileCp(value.Value);
                        break;
                    default:
                        log?.InfoFormat("Statistical function discovered that was not calculated: {0}", function);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the function to the aggregate keys to read, flattens those stored doubles across
        /// all measurement values, then either takes a single value directly or evaluates a
        /// statistics context over them.
        /// </summary>
        private static double? CalculateWithAggregatedValues(StatisticsFunctionKey function, IEnumerable<MeasurementValue> measurementValues, IInspectionPlanEntity[] entities, ISettingsService settingsService)
        {
            if (entities.IsNullOrEmpty())
                return null;

            if (measurementValues == null)
                return null;

            double? result = null;
            var aggregatedValueKeys = new List<ushort>();
            // Set for the nested and uncertainty functions, whose stored aggregate is used as is
            // rather than recomputed over several values.
            bool forceCheckListEquals = false;
            switch (function)
            {
                case StatisticsFunctionKey.CalculateMean:
                    aggregatedValueKeys.Add(AggregatedMeanKey);
                    break;
                case StatisticsFunctionKey.CalculateStandardDeviation:
                    aggregatedValueKeys.Add(AggregatedStandardDeviationKey);
                    break;
                case StatisticsFunctionKey.CalculateRange:
                    aggregatedValueKeys.Add(AggregatedRangeKey);
                    break;
                case StatisticsFunctionKey.CalculateSpread:
                    aggregatedValueKeys.Add(AggregatedMeanKey);
                    aggregatedValueKeys.Add(AggregatedStandardDeviationKey);
                    break;
                case StatisticsFunctionKey.CalculateAutomaticNestedMean:
                    aggregatedValueKeys.Add(AggregatedNestedMeanKey);
                    forceCheckListEquals = true;
                    break;
                case StatisticsFunctionKey.CalculateAutomaticNestedStandardDeviation:
                    aggregatedValueKeys.Add(AggregatedNestedStandardDeviationKey);
                    forceCheckListEquals = true;
                    break;
                case StatisticsFunctionKey.CalculateAutomaticNestedMinimum:
                    aggregatedValueKeys.Add(AggregatedNestedMinimumKey);
                    forceCheckListEquals = true;
                    break;
                case StatisticsFunctionKey.CalculateAutomaticNestedMaximum:
                    aggregatedValueKeys.Add(AggregatedNestedMaximumKey);
                    forceCheckListEquals = true;
                    break;
                case StatisticsFunctionKey.CalculateAutomaticNestedRange:
                    aggregatedValueKeys.Add(AggregatedNestedRangeKey);
                    forceCheckListEquals = true;
                    break;
                case StatisticsFunctionKey.CalculateRealMaterialStandardUncertainty:
                    aggregatedValueKeys.Add(AggregatedRealMaterialStandardUncertaintyKey);
                    forceCheckListEquals = true;
                    break;
                // These cases, like any function not listed, add no key, so the raw Value of each
                // measurement is used instead of stored aggregates.
                case StatisticsFunctionKey.CalculateNumberOfMeasuringPoints:
                    break;
                case StatisticsFunctionKey.CalculateMultipleValueDistance:
                    break;
                case StatisticsFunctionKey.CalculateMinimalMaterialConditions:
                    break;
                case StatisticsFunctionKey.CalculateMaximalMaterialConditions:
                    break;
                case StatisticsFunctionKey.CalculateSingleValueDistance:
                    break;
            }

            // Missing entries are dropped. Example: for spread with three measurement values whose
            // mean and deviation are both present, the array holds six doubles, mean and deviation
            // interleaved per value, and the spread is computed over all six.
            var values = measurementValues.SelectMany(v => aggregatedValueKeys.Count > 0 ? aggregatedValueKeys.Select(v.GetDouble) : new double?[] { v.Value }).Where(v => v.HasValue).Select(v => v.Value).ToArray();

            if (forceCheckListEquals)
            {
                // Only exactly one stored value is accepted. Two measurement values each with a
                // nested mean give length 2 and the result stays null, as does length 0.
                if (values.Length == 1)
                    result = values[0];
            }
            else
            {
                // For non-nested functions the flattened doubles are evaluated like raw samples,
                // so for mean the result is the mean of the stored means.
                if (StatisticsEvaluationContextFactory.TryCreateContext(settingsService, entities, values, out var context))
                    result = StatisticsEvaluation.ComputeDouble(function, context);
            }

            result = PrepareDoubleResult(result);

            return result;
        }

        /// <summary>
        /// Converts NaN to null so callers only need to test HasValue; null and finite values,
        /// including infinities, pass through unchanged.
        /// </summary>
        private static double? PrepareDoubleResult(double? value)
        {
            if (value.HasValue && double.IsNaN(value.Value))
                return null;
            return value;
        }

        /// <summary>
        /// Returns the subset of the requested rules that fire at least once on the consumer's
        /// measurements, in the order given. Null rules or a null consumer throw
        /// ArgumentNullException.
        /// </summary>
        public static IReadOnlyList<NelsonRuleType> CalculateNelsonRules(IDataBindingService dataBindingService, IMeasurementService measurementService, ISettingsService settingsService, IEnumerable<NelsonRuleType> rules, IDataBindingSource consumer)
        {
            if (rules == null)
                throw new ArgumentNullException(nameof(rules));
            if (consumer == null)
                throw new ArgumentNullException(nameof(consumer));

            var inspectionPlanEntities = MeasurementDataHelper.GetConsumerEntities(dataBindingService, consumer);
            // Entities are resolved without an index filter, so every characteristic bound to the
            // consumer contributes values.
            var values = MeasurementDataHelper.GetMeasurementValues(measurementService.GetMeasurements(consumer), inspectionPlanEntities).ToList();
            if (!values.IsNullOrEmpty())
            {
                // Only values with a non-null Value reach the rule context. The factory turns any
                // sublist the rules request into a statistics context, dropping empty values
                // first, and yields null when no context can be built.
                var context = new NelsonRuleEvaluationContext<MeasurementValue>(values.Where(v => v?.Value != null), list =>
                    {
                        if (!StatisticsEvaluationContextFactory.TryCreateContext(settingsService, inspectionPlanEntities, list.FilterEmpty().ToArray(), out var evaluationContext))
                            return null;
                        return evaluationContext;
                    });
                // NelsonRule.Calculate returns the hits for one rule; a rule is reported when that
                // collection is non-empty.
                return rules.Where(rule => NelsonRule.Calculate(rule, context).Count > 0).ToArray();
            }

            // With no measurement values, no rule is evaluated and an empty array is returned
            // rather than null.
            return Array.Empty<NelsonRuleType>();
        }
    }
}
