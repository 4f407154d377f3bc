namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using PiWeb.InspectionPlan.Configuration;
    using PiWeb.Metrology.Configuration;
    using PiWeb.Statistics;

    /// <summary>
    /// An interface for the service that provides the settngs for PiWeb.
    /// </summary>
    public interface ISettingsService
    {
        #region Properties

        /// <summary>
        /// Gets all settings.
        /// </summary>
        PiWebSettings PiWebSettings { get; }

        /// <summary>
        /// Gets the statistics configuration.
        /// </summary>
        StatisticsConfiguration StatisticsConfiguration { get; }

        /// <summary>
        /// Gets the configuration that defines how tolerance limits are read.
        /// </summary>
        ToleranceLimitsConfiguration ToleranceLimitsConfiguration { get; }

        #endregion
    }
}
