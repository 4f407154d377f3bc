namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    using System;

    using Common;

    using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
    using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
    using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

    using Tolerance = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Tolerance;

    #region class PointLimitProvider
    /// <summary>
    /// Access to limits of a given point.
    /// </summary>
    internal class PointLimitProvider : ILimitProvider
    {
        private readonly Point _Point;

        internal PointLimitProvider(Point point)
        {
            _Point = point;
        }

        #region static methods

        #region private static Tolerance ConvertToLimit
        /// <summary>
        /// Converts a <see cref="Tolerance"/> to <see cref="Common.Tolerance"/>.
        /// </summary>
        private static Common.Tolerance ConvertToLimit(Tolerance tolerance)
        {
            // A null tolerance gives a Common tolerance with both bounds null.
            var lowerTol = tolerance?.Lower;
            var upperTol = tolerance?.Upper;

            return new Common.Tolerance(lowerTol, upperTol);
        }
        #endregion

        public static Tolerance GetTolerance(Point point)
        {
            if (point == null)
            {
                return null;
            }

            // An empty tolerance on the point counts as absent, so the formplot-level tolerance
            // takes over.
            if (point.Tolerance is not null && !point.Tolerance.IsEmpty)
            {
                return point.Tolerance;
            }

            if (point.Segment?.Formplot is null)
            {
                return null;
            }

            // A formplot without its own tolerance yields an empty tolerance rather than null, so
            // callers still get limits once the point belongs to a formplot.
            return point.Segment.Formplot.Tolerance ?? new Tolerance(null, null);
        }

        public static Tolerance GetLimit(Point point, WellKnownToleranceLimits limitKey)
        {
            // Without an active tolerance there is no band to derive a warning limit from, so null
            // is returned before any limit calculation.
            if (GetTolerance(point) == null)
            {
                return null;
            }

            var provider = new PointLimitProvider(point);

            // The default configuration is always used here, independent of any usage mode chosen
            // elsewhere.
            var result = provider.GetLimit(limitKey, ToleranceLimitsConfiguration.Default);

            return new Tolerance(result.LowerTol, result.UpperTol);
        }

        #endregion

        #region public class PointLimitProvider...

        /// <summary>
        /// Gets the tolerance values.
        /// </summary>
        public Common.Tolerance GetTolerance()
        {
            return ConvertToLimit(GetTolerance(_Point));
        }

        /// <summary>
        /// Gets the values for the specific <see cref="ToleranceLimits"/>.
        /// </summary>
        /// <param name="limit">information about the limit limit to use.</param>
        /// <param name="toleranceUsageMode">defines the algorithm for calculating the warning values</param>
        /// <returns>tolerance values</returns>
        public Common.Tolerance GetLimit(ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode)
        {
            // Without a point, no limit applies in any direction.
            if (_Point == null)
            {
                return Common.Tolerance.Unbounded;
            }

            switch (limit.WellKnownLimitKey)
            {
                case WellKnownToleranceLimits.Default:
                    return GetTolerance();
                case WellKnownToleranceLimits.Warning:
                    // The warning level comes from the point's own tolerance only and falls back
                    // to 0.75 when that is missing, even if the active band comes from the
                    // formplot. The band itself is the active tolerance from GetTolerance().
                    return LimitAlgorithms.GetLimit(true, toleranceUsageMode, _Point.Tolerance?.WarningLevel ?? 0.75, Common.Tolerance.Unbounded, GetTolerance(), default(double?), IsLowerBoundaryNatural(), IsUpperBoundaryNatural());
            }

            // Limit keys other than Default and Warning are unbounded.
            return Common.Tolerance.Unbounded;
        }

        /// <summary>
        /// Gets the limit of specified key.
        /// </summary>
        /// <param name="limit">well know limit key.</param>
        /// <param name="limitsConfiguration">the limits configuration.</param>
        public Common.Tolerance GetLimit(WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration)
        {
            return GetLimit(limitsConfiguration[limit], limitsConfiguration.ToleranceUsageMode);
        }

        /// <summary>
        /// Determines whether the geometry element has a natural lower boundary.
        /// </summary>
        public Boolean IsLowerBoundaryNatural()
        {
            // Only Fourier points have a natural lower boundary; no point type has a natural upper
            // one.
            return _Point is FourierPoint;
        }

        /// <summary>
        /// Determines whether the geometry element has a natural upper boundary.
        /// </summary>
        public Boolean IsUpperBoundaryNatural()
        {
            return false;
        }

        #endregion
    }
    #endregion
}
