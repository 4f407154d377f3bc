/*
 * Scores a characteristic from its limit usage and a process from its Cp and Cpk, and combines
 * weighted KPI values into one figure. ComputeWeightedContribution drops null values, has
 * ComputeKpiContribution turn each weight's values into the share that falls inside a KpiRange,
 * and passes a weight-to-share map to ComputeWeightedAverage. ComputeWeightedAverage averages the
 * values under each integer weight, multiplies that average by the weight and divides by the sum
 * of the weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi
{
    public class KpiAlgorithm
    {
        /// <summary>
        /// Maps usage onto 10 - (20/π)·atan(|usage|), so the sign is ignored and the result lies in
        /// (0, 10]: 0 gives 10, ±1 gives 10 - 5 = 5, and large usage tends towards 0.
        /// </summary>
        public static double ComputeCharacteristicKpi(double limitUsage)
        {
            return 10.0 - (20 / Math.PI) * Math.Atan(Math.Abs(limitUsage));
        }

        /// <summary>
        /// Odd fifth powers keep the sign of Cp and Cpk, so the result runs from -5 to 10. For
        /// example, Cp = Cpk = 1 gives 2.5 + 1.25 + 2.5 = 6.25, and Cp = Cpk = 0 gives 2.5.
        /// </summary>
        public static double ComputeProcessKpi(double cpValue, double cpkValue)
        {
            return (10 / Math.PI) * Math.Atan(Math.Pow(cpValue, 5)) + (5 / Math.PI) * Math.Atan(Math.Pow(cpkValue, 5)) + 2.5;
        }

        public static double? ComputeWeightedContribution(IMultiDictionary<int, double?> weightedValuesDictionary, KpiRange range)
        {
            if (weightedValuesDictionary == null)
            {
                throw new ArgumentNullException("weightedValuesDictionary");
            }

            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // An empty input gives null instead of an average over nothing.
            if (weightedValuesDictionary.Count == 0)
            {
                return null;
            }

            MultiDictionary<int, double?> weightedValues = new MultiDictionary<int, double?>();

            foreach (KeyValuePair<int, List<double?>> weightedValue in weightedValuesDictionary.KeyValues)
            {
                double? contribution = ComputeKpiContribution(
                    (weightedValue.Value.Where(x => x.HasValue).Select(x => x.Value).ToList()),
                    range);

                // A weight whose values are all null gets no contribution, because
                // ComputeKpiContribution returns null for an empty list, so that weight drops out
                // of the average.
                if (contribution.HasValue)
                {
                    weightedValues.Add(weightedValue.Key, contribution.Value);
                }
            }

            return ComputeWeightedAverage(weightedValues);
        }

        public static double? ComputeWeightedAverage(IMultiDictionary<int, double?> weightedValues)
        {
            if (weightedValues == null)
            {
                throw new ArgumentNullException("weightedValues");
            }

            double sum = 0.0;
            int weightSum = 0;

            foreach (KeyValuePair<int, List<double?>> weightedValue in weightedValues.KeyValues)
            {
                // Each key must hold at least one non-null value, because Average throws on an
                // empty sequence. For example, {1: [0.5], 3: [1.0]} gives sum 0.5 + 3.0 = 3.5 over
                // weightSum 4, so 0.875.
                sum += weightedValue.Key * weightedValue.Value.Where(x => x.HasValue).Select(x => x.Value).Average();
                weightSum += weightedValue.Key;
            }

            // A weight sum of zero, for example from an empty map, gives null instead of a
            // division by zero.
            return weightSum == 0 ? (double?)null : sum / weightSum;
        }

        /// <summary>
        /// Returns the share of values inside the range, from 0 to 1, or null for an empty list so
        /// that the caller skips that weight.
        /// </summary>
        private static double? ComputeKpiContribution(List<double> kpiValues, KpiRange range)
        {
            if (kpiValues == null)
            {
                throw new ArgumentNullException("kpiValues");
            }

            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            int count = kpiValues.Count;
            if (count == 0)
            {
                return null;
            }

            // This counts the in-range KPI values. The result is that count divided by the total
            // count, so it is the share of in-range values. For example, {8, 2} with range
            // [5, 10) gives 1 / 2 = 0.5.
            double inRange = 0;

            foreach (double kpi in kpiValues)
            {
                if (range.IsInRange(kpi))
                {
                    inRange += 1;
                }
            }

            return inRange / count;
        }
    }
}
