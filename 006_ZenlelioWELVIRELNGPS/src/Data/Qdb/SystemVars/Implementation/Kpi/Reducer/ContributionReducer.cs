/*
 * Reduces weighted KPI values to their weighted contribution with respect to a fixed KpiRange,
 * which is passed with them to KpiAlgorithm.ComputeWeightedContribution.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer
{
    public class ContributionReducer : IReducer<double?>
    {
        private readonly KpiRange _Range;

        /// <summary>
        /// A null range is rejected here, so ReduceValues never hands null to KpiAlgorithm.
        /// </summary>
        public ContributionReducer(KpiRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            _Range = range;
        }

        public double? ReduceValues(IMultiDictionary<int, double?> weightedValues)
        {
            return KpiAlgorithm.ComputeWeightedContribution(weightedValues, _Range);
        }
    }
}
