/*
 * Provides two ISettingsService implementations. RelayingSettingsService calls its delegate on
 * every property read, so each read sees whichever service the delegate returns at that moment.
 * StaticSettingsService holds one PiWebSettings instance and substitutes default configurations
 * where that instance leaves them null.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    /// <summary>
    /// Dynamically relays the settings service call to a delegate.
    /// </summary>
    public struct RelayingSettingsService : ISettingsService
    {
        /// <summary>
        /// The delegate is invoked again on every property get, and its result is never cached.
        /// </summary>
        private readonly Func<ISettingsService> _SettingsService;

        public RelayingSettingsService(Func<ISettingsService> settingsService)
        {
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        /// <summary>
        /// Each property makes its own Invoke call. If the delegate's result changes between two
        /// reads, they can come from different services.
        /// </summary>
        public PiWebSettings PiWebSettings => _SettingsService.Invoke().PiWebSettings;

        public StatisticsConfiguration StatisticsConfiguration => _SettingsService.Invoke().StatisticsConfiguration;

        public ToleranceLimitsConfiguration ToleranceLimitsConfiguration => _SettingsService.Invoke().ToleranceLimitsConfiguration;
    }

    /// <summary>
    /// Static settings service, such as for unit testing.
    /// </summary>
    public struct StaticSettingsService : ISettingsService
    {
        public StaticSettingsService(PiWebSettings settings)
        {
            // Null settings throw here. The fallbacks below only cover null sub-configurations
            // inside the settings.
            PiWebSettings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public PiWebSettings PiWebSettings { get; }

        /// <summary>
        /// For example, settings with no statistics configuration yield
        /// StatisticsConfiguration.Default on every read.
        /// </summary>
        public StatisticsConfiguration StatisticsConfiguration => PiWebSettings.StatisticsConfiguration ?? StatisticsConfiguration.Default;

        public ToleranceLimitsConfiguration ToleranceLimitsConfiguration => PiWebSettings.ToleranceLimitsConfiguration ?? ToleranceLimitsConfiguration.Default;
    }
}
