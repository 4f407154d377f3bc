using Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
    /// <summary>
    /// Rates measured values against the red and yellow range limits of their characteristic.
    /// </summary>
    public static class PageStatusHelper {

        /// <summary>
        /// Error beyond the red range limit, Warning beyond the yellow one, otherwise Ok; None for
        /// a missing value or a text characteristic. A cache speeds up rating many values of the
        /// same characteristics.
        /// </summary>
        public static PageStatusFlag GetStatusColor ( IInspectionPlanEntity characteristic, CatalogCollection catalogs, ToleranceLimitsConfiguration limitsConfiguration, double? value, StatusColorCache cache = null )
        {
            if ( characteristic == null || !value.HasValue || double.IsNaN( value.Value ) )
                return PageStatusFlag.None;

            cache = cache ?? new StatusColorCache();
            if ( cache.GetCharacteristicType( characteristic ) == WellKnownCatalogEntries.Characteristic.Type.TextChar )
                return PageStatusFlag.None;

            if ( IsOutOfLimit( value.Value, cache.GetRedRangeLimit( characteristic, limitsConfiguration ) ) )
                return PageStatusFlag.Error;

            if ( IsOutOfLimit( value.Value, cache.GetYellowRangeLimit( characteristic, limitsConfiguration ) ) )
                return PageStatusFlag.Warning;

            return PageStatusFlag.Ok;
        }

        private static bool IsOutOfLimit ( double value, Tolerance limit )
        {
            return limit != null && !limit.IsUnbounded && LimitAlgorithms.ValueIsOutOfLimit( value, limit );
        }

        /// <summary>
        /// The limit a status stands for: the red range limit for Error, the yellow one for
        /// Warning, none otherwise.
        /// </summary>
        public static WellKnownToleranceLimits? PageStatusToToleranceLimit ( this PageStatusFlag status, ToleranceLimitsConfiguration limitsConfiguration )
        {
            switch ( status )
            {
                case PageStatusFlag.Error:
                    return limitsConfiguration.RedRangeLimit;
                case PageStatusFlag.Warning:
                    return limitsConfiguration.YellowRangeLimit;
                default:
                    return null;
            }
        }
    }
}
