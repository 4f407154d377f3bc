namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    using System.Collections.Generic;
    using PiWeb.Api.Common.Data;
    using PiWeb.InspectionPlan;

    /// <summary>
    /// Aggregation Definition.
    /// </summary>
    public static class AggregationDefinitions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns all keys.
        /// </summary>
        /// <param name="includeAggregationInterval">if set to <c>true</c> [include aggregation interval].</param>
        /// <returns>Array of keys.</returns>
        public static ushort[] GetKeys(bool includeAggregationInterval)
        {
            List<ushort> keys = new List<ushort>();
            if (includeAggregationInterval)
            {
                // These two keys are only included when the aggregation interval is requested, and
                // they come first.
                keys.Add(100);
                keys.Add(101);
            }

            // Key 1 always precedes the well-known aggregated value keys.
            keys.Add(1);
            keys.AddRange(WellKnownKeys.Value.AggregatedValueKeys);

            return keys.ToArray();
        }

        #endregion
    }
}
