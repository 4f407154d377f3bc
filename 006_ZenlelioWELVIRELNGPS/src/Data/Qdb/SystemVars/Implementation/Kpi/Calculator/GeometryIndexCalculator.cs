/*
 * Turns one characteristic's measured values into a single KPI based on how much of its tolerance
 * the mean uses. The non-null values are averaged, the characteristic's limit usage for that mean
 * is looked up for the configured limit type and limits configuration, and
 * KpiAlgorithm.ComputeCharacteristicKpi maps that usage to the result. Null is returned when no
 * average or no limit usage can be formed.
 */
using System;
using System.Collections.Generic;
using Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Calculator
{
    public class GeometryIndexCalculator : ICalculator
    {
        private readonly ToleranceLimitsConfiguration _LimitConfig;
        private readonly WellKnownToleranceLimits _LimitType;
        public GeometryIndexCalculator(ToleranceLimitsConfiguration limitConfig, WellKnownToleranceLimits limitType)
        {
            if (limitConfig == null)
            {
                throw new ArgumentNullException("limitConfig");
            }
            _LimitConfig = limitConfig;
            _LimitType = limitType;
        }

        /// <summary>
        /// Skips null entries, so {1.0, null, 3.0} gives sum 4 over count 2, an average of 2.0; an
        /// empty or all-null input returns null instead of dividing by zero.
        /// </summary>
        private static double? CalculateAverageValue(IEnumerable<double?> values)
        {
            var sum = 0.0;
            var count = 0;
            foreach (var value in values)
            {
                if (value.HasValue)
                {
                    sum += value.Value;
                    count++;
                }
            }
            if (count == 0)
            {
                return null;
            }
            return sum / count;
        }

        public double? ComputeValue(IInspectionPlanEntity characteristic, IEnumerable<double?> values)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException("characteristic");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            var avg = CalculateAverageValue(values);
            // A NaN among the inputs makes the sum NaN, which is treated the same as having no
            // values.
            if (!avg.HasValue || double.IsNaN(avg.Value))
            {
                return null;
            }
            var limitUsage = characteristic.GetLimitUsage(avg, _LimitType, _LimitConfig);
            // A null usage from GetLimitUsage means no KPI, without calling KpiAlgorithm.
            if (!limitUsage.HasValue)
            {
                return null;
            }
            return KpiAlgorithm.ComputeCharacteristicKpi(limitUsage.Value);
        }
    }
}
