/*
 * Reduces weighted KPI values to one number by handing the whole dictionary to
 * KpiAlgorithm.ComputeWeightedAverage, keeping no state.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer
{
    public class AverageReducer : IReducer<double?>
    {
        public double? ReduceValues(IMultiDictionary<int, double?> weightedValues)
        {
            return KpiAlgorithm.ComputeWeightedAverage(weightedValues);
        }
    }
}
