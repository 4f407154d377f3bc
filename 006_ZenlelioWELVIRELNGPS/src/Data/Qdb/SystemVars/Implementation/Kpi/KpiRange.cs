/*
 * An interval of doubles whose bounds are each inclusive or exclusive, used to test whether a KPI
 * value falls inside it; by default it is half-open, [lower, upper).
 */
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi
{
    public class KpiRange
    {
        /// <summary>
        /// Only NaN bounds are rejected. Infinite bounds are accepted, and a lower bound above the
        /// upper bound gives a range that accepts no value.
        /// </summary>
        public KpiRange(double lowerBound, double upperBound, bool lowerBoundIsInclusive = true, bool upperBoundIsInclusive = false)
        {
            if (double.IsNaN(lowerBound) || double.IsNaN(upperBound))
            {
                throw new System.ArgumentException("Bounds may not be NaN.");
            }

            LowerBound = lowerBound;
            UpperBound = upperBound;
            LowerBoundIsInclusive = lowerBoundIsInclusive;
            UpperBoundIsInclusive = upperBoundIsInclusive;
        }

        /// <summary>
        /// A NaN value is never in range. With the default [5, 10), 5 and 9.99 are inside and 10 is
        /// outside; with both bounds inclusive, 10 is inside too.
        /// </summary>
        public bool IsInRange(double value)
        {
            if (double.IsNaN(value))
            {
                return false;
            }

            if (LowerBoundIsInclusive)
            {
                if (value.IsLessThan(LowerBound))
                {
                    return false;
                }
            }
            else
            {
                if (value.IsLessThanOrEqualTo(LowerBound))
                {
                    return false;
                }
            }

            if (UpperBoundIsInclusive)
            {
                if (value.IsGreaterThan(UpperBound))
                {
                    return false;
                }
            }
            else
            {
                if (value.IsGreaterThanOrEqualTo(UpperBound))
                {
                    return false;
                }
            }

            return true;
        }

        public double LowerBound { get; }
        public double UpperBound { get; }
        public bool LowerBoundIsInclusive { get; }
        public bool UpperBoundIsInclusive { get; }
    }
}
