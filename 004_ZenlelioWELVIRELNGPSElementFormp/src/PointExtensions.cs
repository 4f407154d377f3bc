namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    using System;

    using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

    using Common;

    using Tolerance = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Tolerance;

    #region public static class PointExtensions
    /// <summary>
    /// Provides <see cref="Point"/> extensions for internal usage within the formplot infrastructure.
    /// </summary>
    public static class PointExtensions
    {
        #region public static Tolerance GetTolerance...
        /// <summary>
        /// Gets the active tolerance of a specified <see cref="Point"/>.
        /// </summary>
        public static Tolerance GetTolerance(this Point point)
        {
            // The point's own tolerance wins unless it is missing or empty; otherwise the
            // formplot's tolerance applies, and null comes back only when there is no point or no
            // owning formplot.
            return PointLimitProvider.GetTolerance(point);
        }
        #endregion

        #region public static Tolerance GetWarningLimit...
        /// <summary>
        /// Gets the active warning limit of a specified <see cref="Point"/>.
        /// </summary>
        public static Tolerance GetWarningLimit(this Point point)
        {
            // Returns null whenever the point has no active tolerance, so callers can tell "no
            // limits" apart from an unbounded warning band.
            return PointLimitProvider.GetLimit(point, WellKnownToleranceLimits.Warning);
        }
        #endregion

        #region public static bool CheckFilter...
        /// <summary>
        /// Checks whether the specified point's state is matching a filter.
        /// </summary>
        /// <param name="value">
        /// The point to check.
        /// </param>
        /// <param name="filterStatus">
        /// The status filter.
        /// </param>
        /// <returns>
        /// True if the specified point is matching the filter; otherwise, false.
        /// </returns>
        public static Boolean CheckFilter(this Point value, Int32 filterStatus)
        {
            // A null point is treated as having state None and therefore always passes the filter.
            var pointFilterStatus = value?.State ?? PointState.None;
            // A point without state always matches; otherwise at least one state bit must be
            // shared with the filter mask, e.g. state 0b0100 against filter 0b0110 matches.
            return pointFilterStatus == PointState.None || pointFilterStatus != PointState.None && ((Int32)pointFilterStatus & filterStatus) > 0;
        }

        /// <summary>
        /// Checks whether the specified point's state is matching a filter.
        /// </summary>
        /// <param name="value">
        /// The point to check.
        /// </param>
        /// <param name="filterStatus">
        /// The status filter.
        /// </param>
        /// <returns>
        /// True if the specified point is matching the filter; otherwise, false.
        /// </returns>
        public static Boolean CheckFilter(this Point value, PointState filterStatus)
        {
            // A null point is treated as having state None and therefore always passes the filter.
            var pointFilterStatus = value?.State ?? PointState.None;
            // Same rule as the integer overload: a point without state always matches, otherwise
            // the flag sets must overlap.
            return pointFilterStatus == PointState.None || pointFilterStatus != PointState.None && (pointFilterStatus & filterStatus) > 0;
        }
        #endregion
    }
    #endregion
}
