/*
 * Counts how many non-null values in a weighted multi-dictionary fall inside a fixed KpiRange; the
 * integer keys are not used in the count.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer
{
    public class CountingReducer : IReducer<int?>
    {
        private readonly KpiRange _Range;

        public CountingReducer(KpiRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            _Range = range;
        }

        /// <summary>
        /// For values {null, 0.5, 2.0} with a range holding only 0.5 the result is 1; an empty or
        /// all-null input gives null, unlike 0, which means values existed but none were in range.
        /// </summary>
        public int? ReduceValues(IMultiDictionary<int, double?> weightedValues)
        {
            var allNull = true;
            var counted = 0;
            foreach (var pair in weightedValues)
            {
                if (pair.Value.HasValue)
                {
                    allNull = false;
                    if (_Range.IsInRange(pair.Value.Value))
                    {
                        counted++;
                    }
                }
            }
            if (allNull)
            {
                return null;
            }
            return counted;
        }
    }
}
