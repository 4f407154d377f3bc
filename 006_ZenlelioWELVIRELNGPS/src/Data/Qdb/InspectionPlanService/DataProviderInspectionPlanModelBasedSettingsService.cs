/*
 * Keeps a PiWebSettings instance in step with the connection state of an inspection plan model.
 * Each ConnectionStateChanged event triggers RefreshSettings, which reloads the settings from the
 * connection when online and resets them otherwise. The tolerance and statistics configurations
 * are read from the current settings, falling back to defaults.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    /// <summary>
    /// Represents <see cref="ISettingsService"/> implementation, which is based on <see cref="DataProviderInspectionPlanModel"/> changes.
    /// </summary>
    public class DataProviderInspectionPlanModelBasedSettingsService : ISettingsService
    {
        /// <summary>
        /// Event source and connection provider for refreshing, fixed at construction.
        /// </summary>
        private readonly DataProviderInspectionPlanModel _Model;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataProviderInspectionPlanModelBasedSettingsService"/> class.
        /// </summary>
        /// <param name="model">Data provider inspection plan model instance.</param>
        /// <param name="initialSettings">Initial piWEB settings instance.</param>
        public DataProviderInspectionPlanModelBasedSettingsService(DataProviderInspectionPlanModel model, PiWebSettings initialSettings = null)
        {
            // The null check comes before the subscription, so a missing model fails immediately
            // instead of on the first event.
            _Model = model ?? throw new ArgumentNullException(nameof(model));
            _Model.ConnectionStateChanged += Model_ConnectionStateChanged;
            // Without initial settings, a fresh instance is used. The same instance is then
            // refreshed or reset in place and never replaced.
            PiWebSettings = initialSettings ?? new PiWebSettings();
        }

        private void RefreshSettings()
        {
            // While disconnected, the settings are left as they are rather than reset.
            if (!_Model.IsConnected)
            {
                return;
            }

            // Only the Online state loads settings through the model's connection and quality
            // database factory.
            if (_Model.State == DataProviderInspectionPlanModelState.Online)
            {
                PiWebSettings.Refresh(_Model.Connection, _Model.QualityDatabaseFactory);
            }
            else
            {
                // Any connected state other than Online resets the settings.
                PiWebSettings.Reset();
            }
        }

        private void Model_ConnectionStateChanged(object sender, EventArgs e)
        {
            RefreshSettings();
        }

        /// <inheritdoc/>
        public PiWebSettings PiWebSettings { get; }

        /// <inheritdoc/>
        public ToleranceLimitsConfiguration ToleranceLimitsConfiguration => PiWebSettings?.ToleranceLimitsConfiguration ?? ToleranceLimitsConfiguration.Default;

        /// <inheritdoc/>
        public StatisticsConfiguration StatisticsConfiguration => PiWebSettings?.StatisticsConfiguration ?? StatisticsConfiguration.Default;
    }
}
