/*
 * Measures how far a value reaches into a point's limits. A PointLimitProvider built from the
 * point supplies the bounds and tells whether each boundary is natural. A new configuration holds
 * the usage mode passed in. The limit-key overload resolves the bounds first, then hands them to
 * the tolerance overload, which leaves the calculation to LimitAlgorithms.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    using Common;

    using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
    using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
    using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

    internal class PointLimitUsageProvider : ILimitUsageProvider
    {
        private readonly ILimitProvider _LimitProvider;
        private readonly ToleranceLimitsConfiguration _LimitsConfiguration;

        internal PointLimitUsageProvider(Point point, ToleranceUsageMode usageMode)
        {
            _LimitProvider = new PointLimitProvider(point);
            _LimitsConfiguration = new ToleranceLimitsConfiguration
            {
                ToleranceUsageMode = usageMode
            };
        }

        public double? GetLimitUsage(double? value, Common.Tolerance limit)
        {
            return LimitAlgorithms.GetLimitUsage(value, limit, 0.0, null, _LimitProvider.IsLowerBoundaryNatural(), _LimitProvider.IsUpperBoundaryNatural(), _LimitsConfiguration.ToleranceUsageMode);
        }

        public double? GetLimitUsage(double? value, WellKnownToleranceLimits limit)
        {
            // For a null point the provider returns Common.Tolerance.Unbounded, so the usage is
            // computed against open bounds.
            return GetLimitUsage(value, _LimitProvider.GetLimit(limit, _LimitsConfiguration));
        }
    }
}
