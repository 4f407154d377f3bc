using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// Implements system variables for control charts.
    /// </summary>
    [ReportingCategory(EnumReportingSystemVarCategory.Statistics)]
    [ReportingSubCategory(EnumReportingSystemVarSubCategory.ControlChart)]
    [ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
    [TextsFromResource]
    public class ControlChartSystemVars
    {
        #region Constants

        private const string SysVarAutoConfiguration = "ControlChart.AutoConfiguration";
        private const string SysVarLowerLimit = "ControlChart.LowerLimit";
        private const string SysVarUpperLimit = "ControlChart.UpperLimit";
        private const string SysVarAverageValue = "ControlChart.AverageValue";

        #endregion

        #region Private fields

        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly ISettingsService _SettingsService;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlChartSystemVars"/> class.
        /// </summary>
        /// <param name="dataBindingService">The data binding service.</param>
        /// <param name="measurementService">The measurement service.</param>
        /// <param name="settingsService">The settings service.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataBindingService"/> must not be <c>null</c>.
        /// or
        /// <paramref name="measurementService"/> must not be <c>null</c>.
        /// or
        /// <paramref name="settingsService"/> must not be <c>null</c>.
        /// </exception>
        public ControlChartSystemVars(IDataBindingService dataBindingService,
                                      IMeasurementService measurementService,
                                      ISettingsService settingsService)
        {
            // All three services are required for later lookups. Failing here surfaces a wiring
            // error at construction instead of at first evaluation.
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        #endregion

        #region System variables

        /// <summary>
        /// Retrieves the name of a chart configuration, either by a specific type of sample statistics or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Zenlelio.WELVIREL.NGPS.Element.Element"/> to gather the data from.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <returns>A <see cref="String"/> containing the name of the chart configuration.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarAutoConfiguration)]
        [ExamplesMethod(nameof(GetAutoConfigurationSamples))]
        [DefaultOverload]
        public object AutoConfiguration(CallingContext context,
                                        [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName)
        {
            // A null index selects the list-shaped result, one configuration name per consumer
            // entity.
            return AutoConfiguration(context, sampleStatisticTypeName, null);
        }

        /// <summary>
        /// Retrieves the name of a chart configuration, either by a specific type of sample statistics or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="index">The index of the 'last' <see cref="IMeasurement"/> for the <see cref="Element"/> when specifying a value for this parameter. (<c>0</c> is newest)</param>
        /// <returns>A <see cref="List{String}"/> of the chart configuration names.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarAutoConfiguration)]
        [ExamplesMethod(nameof(GetAutoConfigurationSamples))]
        public object AutoConfiguration(CallingContext context,
                                        [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                        int? index)
        {
            // The element is extracted before any lookup. A null context is documented to throw
            // ArgumentNullException.
            var element = CallingContextHelper.ExtractElement(context);
            var chartConfigurationNames = GetChartConfigurations(sampleStatisticTypeName, element, index);

            // Passing an index switches the result from a list of names to a single name. Without
            // one, there is one name per consumer entity, in entity order.
            return PrepareIndexedResult(chartConfigurationNames, index != null);
        }

        /// <summary>
        /// Retrieves the lower limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the lower limit for the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarLowerLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        [DefaultOverload]
        public object LowerLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName)
        {
            // Null identifier and null index mean: pick the configuration by type only, and return
            // a list over all entities.
            return LowerLimit(context, coverageInterval, sampleStatisticTypeName, null, null);
        }

        /// <summary>
        /// Retrieves the lower limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the lower limit for the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarLowerLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        public object LowerLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                 string identifier)
        {
            // Only the index is left unset, so the result is still a list, with one limit per
            // entity.
            return LowerLimit(context, coverageInterval, sampleStatisticTypeName, identifier, null);
        }

        /// <summary>
        /// Retrieves the lower limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <param name="index">The index of the 'last' <see cref="IMeasurement"/> for the <see cref="Element"/> when specifying a value for this parameter. (<c>0</c> is newest)</param>
        /// <returns>A <see cref="List{Nullable{Double}}"/> containing the lower limits for the control charts.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarLowerLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        public object LowerLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                 string identifier,
                                 int? index)
        {
            var element = CallingContextHelper.ExtractElement(context);
            // This is the same path as UpperLimit except for the evaluation function and the limit
            // side. The two must stay in step so that both limits come from one interval.
            var values = ComputeValue((entity, ctx, config) => ComputeLimitValue(StatisticsEvaluation.LowerControlChartLimit, entity, ctx, config, coverageInterval, IntervalLimitType.Lower), sampleStatisticTypeName, identifier, element, index);

            // The result shape follows whether an index was passed, not its value. Index 0
            // (newest) still returns a single value rather than a list.
            return PrepareIndexedResult(values, index != null);
        }

        /// <summary>
        /// Retrieves the upper limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the upper limit for the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarUpperLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        [DefaultOverload]
        public object UpperLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName)
        {
            // This is the same default path as LowerLimit: type-based configuration and a
            // list-shaped result.
            return UpperLimit(context, coverageInterval, sampleStatisticTypeName, null, null);
        }

        /// <summary>
        /// Retrieves the upper limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the upper limit for the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarUpperLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        public object UpperLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                 string identifier)
        {
            // Without an index, a list is returned even though an identifier narrows which
            // configuration is used.
            return UpperLimit(context, coverageInterval, sampleStatisticTypeName, identifier, null);
        }

        /// <summary>
        /// Retrieves the upper limit for control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="coverageInterval">The coverage interval of the used chart configuration. Defaults to "99.73% interval (3 sigma)".</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <param name="index">The index of the 'last' <see cref="IMeasurement"/> for the <see cref="Element"/> when specifying a value for this parameter. (<c>0</c> is newest)</param>
        /// <returns>A <see cref="List{Nullable{Double}}"/> containing the upper limits for the control charts.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarUpperLimit)]
        [ExamplesMethod(nameof(GetLimitCalculationSamples))]
        public object UpperLimit(CallingContext context,
                                 [DefValue(WellKnownControlChartInterval.StandardInterval3Sigma)] string coverageInterval,
                                 [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                 string identifier,
                                 int? index)
        {
            var element = CallingContextHelper.ExtractElement(context);
            // This mirrors LowerLimit. The coverage interval name is captured by the lambda and
            // resolved separately for each entity's context.
            var values = ComputeValue((entity, ctx, config) => ComputeLimitValue(StatisticsEvaluation.UpperControlChartLimit, entity, ctx, config, coverageInterval, IntervalLimitType.Upper), sampleStatisticTypeName, identifier, element, index);

            return PrepareIndexedResult(values, index != null);
        }

        /// <summary>
        /// Retrieves the average value of control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the average value of the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarAverageValue)]
        [ExamplesMethod(nameof(GetAverageValueCalculationSamples))]
        [DefaultOverload]
        public object AverageValue(CallingContext context,
                                   [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName)
        {
            // Null identifier and null index: the configuration is chosen by type, and there is
            // one value per entity.
            return AverageValue(context, sampleStatisticTypeName, null, null);
        }

        /// <summary>
        /// Retrieves the average value of control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <returns>A <see cref="Nullable{Double}"/> containing the average value of the control chart.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarAverageValue)]
        [ExamplesMethod(nameof(GetAverageValueCalculationSamples))]
        public object AverageValue(CallingContext context,
                                   [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                   string identifier)
        {
            // The identifier narrows the configuration, but the result remains a list because no
            // index was given.
            return AverageValue(context, sampleStatisticTypeName, identifier, null);
        }

        /// <summary>
        /// Retrieves the average value of control charts, either by a specific type of sample statistics, a certain chart
        /// configuration or a certain interval index.
        /// </summary>
        /// <param name="context">The context containing the <see cref="Element"/> to gather the data from.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The identifier of the chart configuration.</param>
        /// <param name="index">The index of the 'last' <see cref="IMeasurement"/> for the <see cref="Element"/> when specifying a value for this parameter. (<c>0</c> is newest)</param>
        /// <returns>A <see cref="List{Nullable{Double}}"/> containing the average values of the chart configurations.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> must not be <c>null</c>.</exception>
        [SysVarName(SysVarAverageValue)]
        [ExamplesMethod(nameof(GetAverageValueCalculationSamples))]
        public object AverageValue(CallingContext context,
                                   [DefValue(SampleStatisticType.Mean)] string sampleStatisticTypeName,
                                   string identifier,
                                   int? index)
        {
            var element = CallingContextHelper.ExtractElement(context);
            // The average needs no coverage interval, so the entity argument is ignored and only
            // the context and configuration are used.
            var values = ComputeValue((entity, ctx, config) => StatisticsEvaluation.AverageControlChartValue(ctx, config), sampleStatisticTypeName, identifier, element, index);

            return PrepareIndexedResult(values, index != null);
        }

        #endregion

        #region Samples

        #region AutoConfiguration

        /// <summary>
        /// Gets the samples for <see cref="AutoConfiguration(CallingContext, string, int?)"/>.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <returns>An array with sample expressions.</returns>
        [DoNotGenerateSystemVariable]
        public SystemVarSampleValue[] GetAutoConfigurationSamples(FreeCallContext context, int parameterIndex)
        {
            var samples = new List<SystemVarSampleValue>();
            var systemVar = context.CurrentSystemVar;

            // The value -1 means no parameter is focused yet, so the whole call is suggested. The
            // index argument gets no suggestions because only parameter 0 is handled.
            switch (parameterIndex)
            {
                // "Nothing" selected yet
                case -1:
                {
                    var sampleValue = GenerateSystemVariableCall(systemVar);

                    samples.Add(sampleValue);
                    break;
                }

                // "SampleStatisticTypeName" parameter
                case 0:
                {
                    var sampleType = GenerateSampleStatisticTypeList(SystemVarOrderAttribute.Priority2000);

                    samples.AddRange(sampleType);
                    break;
                }
            }

            return samples.ToArray();
        }

        #endregion

        #region LowerLimit and UpperLimit

        /// <summary>
        /// Gets the samples for <see cref="LowerLimit(CallingContext, string, string, string, int?)"/>.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <returns>An array with sample expressions.</returns>
        [DoNotGenerateSystemVariable]
        public SystemVarSampleValue[] GetLimitCalculationSamples(FreeCallContext context, int parameterIndex)
        {
            var samples = new List<SystemVarSampleValue>();
            var systemVar = context.CurrentSystemVar;
            var priority = SystemVarOrderAttribute.Priority2000;

            // Parameter positions follow the longest LowerLimit/UpperLimit overload: interval,
            // type, identifier. Index 3 (the interval index) and any other value produce an empty
            // list.
            switch (parameterIndex)
            {
                // "Coverage interval" parameter
                case 0:
                    // These suggestions are built from the current settings at the moment the
                    // editor asks, so edits to the coverage intervals show up without caching.
                    var coverageIntervals = _SettingsService.StatisticsConfiguration.ControlChartConfiguration.CoverageIntervals;
                    var toleranceLimitConfiguration = _SettingsService.ToleranceLimitsConfiguration;
                    // The interval set is built for the system default chart type, so the
                    // suggestions do not depend on any particular sample statistic type.
                    var configurations = new ControlChartIntervalSet(ControlChartType.SystemDefault, coverageIntervals, toleranceLimitConfiguration);
                    // Intervals are offered in ascending order of yield, so narrower coverage
                    // comes before wider coverage.
                    var sortedConfigurations = configurations.IntervalConfigurations.OrderBy(x => x.Yield);
                    foreach (var configuration in sortedConfigurations)
                    {
                        var toleranceLimit = ControlChartIntervalHelper.GetToleranceLimit(configuration.WellKnownLimitKey, toleranceLimitConfiguration);
                        // A matching tolerance limit's name takes precedence as the display text.
                        // Otherwise the interval's own name is shown.
                        var name = toleranceLimit?.Name ?? configuration.Name;

                        // The key is wrapped in double quotes, so choosing it inserts a string
                        // literal into the expression.
                        samples.Add(new SystemVarSampleValue($"\"{configuration.WellKnownLimitKey}\"", name, null, priority, null));
                    }

                    break;

                // "SampleStatisticTypeName" parameter
                case 1:
                    var sampleType = GenerateSampleStatisticTypeList(priority);

                    samples.AddRange(sampleType);
                    break;

                // "Identifier" parameter
                case 2:
                    // Identifiers come from the global statistics settings, not from an element's
                    // context, because no element is available while editing.
                    var chartConfigurations = GenerateChartConfigurationList(_SettingsService.PiWebSettings.StatisticsConfiguration, priority);

                    samples.AddRange(chartConfigurations);
                    break;

                // "Nothing" selected yet
                case -1:
                {
                    var sampleValue = GenerateSystemVariableCall(systemVar);

                    samples.Add(sampleValue);
                    break;
                }
            }

            return samples.ToArray();
        }

        #endregion

        #region AverageValue

        /// <summary>
        /// Gets the samples for <see cref="AverageValue(CallingContext, string, string, int?)"/>.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <returns>An array with sample expressions.</returns>
        [DoNotGenerateSystemVariable]
        public SystemVarSampleValue[] GetAverageValueCalculationSamples(FreeCallContext context, int parameterIndex)
        {
            var samples = new List<SystemVarSampleValue>();
            var systemVar = context.CurrentSystemVar;
            var priority = SystemVarOrderAttribute.Priority2000;

            // Positions follow the AverageValue overloads: type, then identifier. Other positions,
            // including the index, produce no suggestions.
            switch (parameterIndex)
            {
                // "SampleStatisticTypeName" parameter
                case 0:
                    var sampleType = GenerateSampleStatisticTypeList(priority);

                    samples.AddRange(sampleType);
                    break;

                // "Identifier" parameter
                case 1:
                    var chartConfigurations = GenerateChartConfigurationList(_SettingsService.PiWebSettings.StatisticsConfiguration, priority);

                    samples.AddRange(chartConfigurations);
                    break;

                // "Nothing" selected yet
                case -1:
                {
                    var sampleValue = GenerateSystemVariableCall(systemVar);

                    samples.Add(sampleValue);
                    break;
                }
            }

            return samples.ToArray();
        }

        #endregion

        #region Helper

        /// <summary>
        /// Generates the sample statistic type list.
        /// </summary>
        /// <param name="priority">The priority.</param>
        /// <returns>A collection over <see cref="SystemVarSampleValue"/>s of all available <see cref="SampleStatisticType"/>s.</returns>
        private IEnumerable<SystemVarSampleValue> GenerateSampleStatisticTypeList(SystemVarOrderAttribute priority)
        {
            var sampleStatisticTypeSamples = new List<SystemVarSampleValue>();

            // Every member of the enum is offered, including ones without a dedicated description
            // text.
            foreach (var type in Enum.GetValues(typeof(SampleStatisticType)).Cast<SampleStatisticType>())
            {
                var description = GetSampleStatisticTypeDescription(type);
                // Enum member names are quoted the same way, and they are exactly the names that
                // Enum.IsDefined accepts in GetChartConfiguration.
                sampleStatisticTypeSamples.Add(new SystemVarSampleValue($"\"{type}\"", description, null, priority, null));
            }

            return sampleStatisticTypeSamples;
        }

        /// <summary>
        /// Generates the chart configuration list.
        /// </summary>
        /// <param name="statisticsConfiguration">The statistics configuration.</param>
        /// <param name="priority">The priority.</param>
        /// <returns>A collection over <see cref="SystemVarSampleValue"/>s of all available <see cref="ChartConfiguration"/>s.</returns>
        private IEnumerable<SystemVarSampleValue> GenerateChartConfigurationList(StatisticsConfiguration statisticsConfiguration, SystemVarOrderAttribute priority)
        {
            var chartConfigurationSamples = new List<SystemVarSampleValue>();

            // Entries are grouped by sample statistic type, so configurations of the same chart
            // kind appear together in the editor list.
            foreach (var configuration in statisticsConfiguration.ControlChartConfiguration.ChartConfigurations.OrderBy(x => x.SampleStatisticType))
            {
                // Default configurations are wrapped so that the description shows the wrapper's
                // identifier. The inserted expression text still uses the raw stored identifier.
                var typedConfiguration = configuration.IsDefault(true) ? new DefaultControlChartConfiguration(configuration) : configuration;
                chartConfigurationSamples.Add(new SystemVarSampleValue($"\"{configuration.Identifier}\"", typedConfiguration.Identifier, null, priority, null));
            }

            return chartConfigurationSamples;
        }

        /// <summary>
        /// Generates the system variable call.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>A sample with the system variable execution.</returns>
        private SystemVarSampleValue GenerateSystemVariableCall(SystemVar variable)
        {
            var defaultParameterValues = variable.GetDefaultParameterValues();
            var title = variable.Title;
            var priority = SystemVarOrderAttribute.Priority2000;

            // The call is generated with the variable's declared default parameter values, giving
            // a ready-to-run expression for an empty selection.
            return new SystemVarSampleValue(SystemExpressionEngine.GenerateCall(variable, defaultParameterValues, null), title, null, priority, null);
        }

        /// <summary>
        /// Gets the <see cref="SampleStatisticType"/>'s description.
        /// </summary>
        /// <param name="sampleStatisticType">The sample statistic type.</param>
        /// <returns>The <see cref="SampleStatisticType"/>'s description</returns>
        private string GetSampleStatisticTypeDescription(SampleStatisticType sampleStatisticType)
        {
            switch (sampleStatisticType)
            {
                case SampleStatisticType.Mean:
                    return ResourceHelper.Get<ControlChartSystemVars>("MeanChart");

                case SampleStatisticType.StandardDeviation:
                    return ResourceHelper.Get<ControlChartSystemVars>("StandardDeviationChart");

                // Members other than Mean and StandardDeviation share one generic description, so
                // they cannot be told apart by description alone.
                default:
                    return ResourceHelper.Get<ControlChartSystemVars>("ControlChartType");
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the names of all available chart configurations for the provided <see cref="IDataBindingSource"/>.
        /// </summary>
        /// <param name="sampleStatisticType">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="dataBindingSource">The <see cref="IDataBindingSource"/>.</param>
        /// <param name="index">The index.</param>
        /// <returns>A list of names of all available chart configurations for the provided <see cref="IDataBindingSource"/>.</returns>
        private List<string> GetChartConfigurations(string sampleStatisticType, IDataBindingSource dataBindingSource, int? index)
        {
            // A missing element or an empty type name gives an empty list, not null, so the
            // indexed path still returns null through FirstOrDefault.
            if (dataBindingSource == null || string.IsNullOrEmpty(sampleStatisticType))
            {
                return new List<string>();
            }

            // An index is passed on as a one-element array. Without one, an empty array is passed,
            // so no index narrows the entity lookup.
            var entities = MeasurementDataHelper.GetConsumerEntities(_DataBindingService, dataBindingSource, index.HasValue ? new[] { index.Value } : Array.Empty<int>());
            return entities.Select(entity =>
                           {
                               var context = StatisticsEvaluationContextFactory.CreateContext(_SettingsService, _MeasurementService, dataBindingSource, entity);
                               var configuration = GetChartConfiguration(context, sampleStatisticType);
                               var viewModel = configuration != null ? new ChartConfigurationViewModel(configuration, null) : null;

                               // A null name is kept in the list rather than filtered out, so
                               // positions stay aligned with the entities even where no
                               // configuration matched.
                               return viewModel?.Name;
                           })
                           .ToList();
        }

        /// <summary>
        /// Retrieves the chart configuration for a given sample statistic type and optionally by name from the current statistics configuration.
        /// </summary>
        /// <param name="context">The statistics evaluation context.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type.</param>
        /// <param name="identifier">The name of the configuration.</param>
        /// <returns>The chart configuration that matches the given names.</returns>
        private ChartConfiguration GetChartConfiguration(StatisticsEvaluationContext context, string sampleStatisticTypeName, string identifier = null)
        {
            // No control chart configuration in the current statistics configuration.
            if (context.Configuration.ControlChartConfiguration == null)
            {
                return null;
            }

            ChartConfiguration chartConfiguration;

            try
            {
                // Invalid sample statistic type name.
                if (!Enum.IsDefined(typeof(SampleStatisticType), sampleStatisticTypeName))
                {
                    return null;
                }

                var sampleStatisticType = EnumParser<SampleStatisticType>.Parse(sampleStatisticTypeName);
                // With no identifier, the lookup is by sample statistic type only. With one, the
                // type must still match, and the identifier may equal either the configuration
                // identifier or its display name.
                chartConfiguration = string.IsNullOrEmpty(identifier) ? StatisticsEvaluation.GetControlChartConfiguration(context, sampleStatisticType) : StatisticsEvaluation.GetControlChartConfiguration(context, configuration =>
                {
                    var viewModel = new ChartConfigurationViewModel(configuration, null);
                    // Both fields come from a view model, so a name shown in the editor can be
                    // typed back in as the identifier and still be found.
                    return viewModel.Model.SampleStatisticType == sampleStatisticType && (Equals(viewModel.Identifier, identifier) || Equals(viewModel.Name, identifier));
                });
            }
            catch (Exception)
            {
                chartConfiguration = null;
            }

            return chartConfiguration;
        }

        /// <summary>
        /// Retrieves the coverage interval of a chart configuration from the current statistics configuration.
        /// </summary>
        /// <param name="context">The statistics evaluation context.</param>
        /// <param name="identifier">The coverage interval name.</param>
        /// <returns>The coverage interval that matches the given name.</returns>
        private CoverageInterval GetCoverageInterval(StatisticsEvaluationContext context, string identifier)
        {
            // Matching is an exact, case-sensitive comparison on the identifier. A missing control
            // chart configuration or an empty name gives an empty list.
            var toleranceLimits = context.Configuration.ControlChartConfiguration == null || string.IsNullOrEmpty(identifier)
                                      ? new List<CoverageInterval>()
                                      : context.Configuration.ControlChartConfiguration.CoverageIntervals.Where(x => string.Equals(x.Identifier, identifier))
                                               .ToList();

            // If several intervals share an identifier, the first one wins. If none matches, the
            // result is null, and that null is still passed on to the limit calculation.
            return toleranceLimits.FirstOrDefault();
        }

        /// <summary>
        /// Computes values depending on a certain sample statistic type and optionally a certain <see cref="ChartConfiguration"/> name.
        /// </summary>
        /// <param name="computeValueFunc">The compute value function.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The chart configuration identifier.</param>
        /// <param name="dataBindingSource">The source of the data.</param>
        /// <param name="index">The index.</param>
        /// <returns>A collection of computed values.</returns>
        private List<double?> ComputeValue(Func<IInspectionPlanEntity, StatisticsEvaluationContext, ChartConfiguration, double?> computeValueFunc,
                                           string sampleStatisticTypeName,
                                           string identifier,
                                           IDataBindingSource dataBindingSource,
                                           int? index)
        {
            // Without an element, there is nothing to evaluate. An empty list keeps the return
            // type consistent for both result shapes.
            if (dataBindingSource == null)
            {
                return new List<double?>();
            }

            // This uses the same index-to-array rule as GetChartConfigurations, so the limit,
            // average and configuration-name variables resolve the same entities for a given call.
            var entities = MeasurementDataHelper.GetConsumerEntities(_DataBindingService, dataBindingSource, index.HasValue ? new[] { index.Value } : Array.Empty<int>());
            // Each entity gets its own evaluation context, so configurations and values are
            // resolved per characteristic, not once for the whole source.
            return entities.Select(entity => ComputeValue(computeValueFunc, entity, StatisticsEvaluationContextFactory.CreateContext(_SettingsService, _MeasurementService, dataBindingSource, entity), sampleStatisticTypeName, identifier))
                           .ToList();
        }

        /// <summary>
        /// Computes values depending on a certain sample statistic type and optionally a certain <see cref="ChartConfiguration"/> name.
        /// </summary>
        /// <param name="computeValueFunc">The compute value function.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="context">The context.</param>
        /// <param name="sampleStatisticTypeName">The name of the sample statistic type, e.g. for the mean chart (x&#772;-chart) or the standard deviation chart (s-chart).</param>
        /// <param name="identifier">The chart configuration identifier.</param>
        /// <returns>A collection of computed values.</returns>
        private double? ComputeValue(Func<IInspectionPlanEntity, StatisticsEvaluationContext, ChartConfiguration, double?> computeValueFunc,
                                     IInspectionPlanEntity entity,
                                     StatisticsEvaluationContext context,
                                     string sampleStatisticTypeName,
                                     string identifier)
        {
            // A null entity or an empty type name gives a null entry, keeping the result list the
            // same length as the entity list.
            if (entity == null || string.IsNullOrEmpty(sampleStatisticTypeName))
            {
                return null;
            }

            var configuration = GetChartConfiguration(context, sampleStatisticTypeName, identifier);
            if (configuration == null)
            {
                return null;
            }

            // Any exception from the calculation, including the ArgumentOutOfRangeException thrown
            // for an unknown limit type, becomes a null value for this entity only. The other
            // entities are still computed.
            try
            {
                return computeValueFunc(entity, context, configuration);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Computes the limit value.
        /// </summary>
        /// <param name="computeValueFunc">The compute value function.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="context">The context.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="coverageInterval">The coverage interval.</param>
        /// <param name="limitType">Type of the limit.</param>
        /// <returns>The limit for the <paramref name="context" /> and <paramref name="configuration" /></returns>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="limitType" /> contains an unknown enumeration value.</exception>
        private double? ComputeLimitValue(Func<StatisticsEvaluationContext, ChartConfiguration, CoverageInterval, double> computeValueFunc,
                                          IInspectionPlanEntity entity,
                                          StatisticsEvaluationContext context,
                                          ChartConfiguration configuration,
                                          string coverageInterval,
                                          IntervalLimitType limitType)
        {
            // The interval is looked up by the name the user passed. The default well-known key
            // only resolves if a coverage interval with that identifier exists in the current
            // configuration.
            var interval = GetCoverageInterval(context, coverageInterval);
            var computedLimit = computeValueFunc(context, configuration, interval);
            // The raw statistical limit is not returned directly. It is passed through the
            // entity's own control chart interval handling first.
            return PrepareLimitValue(entity, configuration.SampleStatisticType, interval, computedLimit, limitType);
        }

        private double? PrepareLimitValue(IInspectionPlanEntity entity, SampleStatisticType sampleStatisticType, CoverageInterval coverageInterval, double? value, IntervalLimitType limitType)
        {
            if (entity == null)
            {
                return null;
            }

            // The chart type is derived from the configuration's sample statistic type, not from
            // the type name argument. The two agree because the configuration was selected by that
            // type.
            var controlChartType = sampleStatisticType.ToControlChartType();
            var toleranceLimitConfiguration = _SettingsService.ToleranceLimitsConfiguration;
            var chartInterval = ControlChartIntervalHelper.GetControlChartInterval(coverageInterval, controlChartType, toleranceLimitConfiguration);
            // Only the requested side of the tolerance is filled. For example, a lower limit of
            // 9.7 becomes a tolerance of (9.7, null), so the other side has no value.
            var toleranceLimit = new Tolerance(limitType == IntervalLimitType.Lower ? value : (double?)null,
                                               limitType == IntervalLimitType.Upper ? value : (double?)null);


            var limits = entity.GetControlChartInterval(chartInterval, toleranceLimit, true);

            // Only the side that was requested is read back from the entity's result.
            switch (limitType)
            {
                case IntervalLimitType.Lower:
                    return limits.LowerTol;
                case IntervalLimitType.Upper:
                    return limits.UpperTol;
                default:
                    // This cannot reach a report as an exception, because ComputeLimitValue runs
                    // inside the try block of ComputeValue.
                    throw new ArgumentOutOfRangeException(nameof(limitType), limitType, "Unknown enumeration value.");
            }
        }

        /// <summary>
        /// Prepares the indexed result based on the provided values and <paramref name="onlyFirstElement"/> flag. 
        /// </summary>
        /// <param name="values">The input data values.</param>
        /// <param name="onlyFirstElement">The indicating that only the first element of the provided <paramref name="values"/> should be returned.</param>
        /// <returns>
        ///     When <paramref name="onlyFirstElement"/> is <c>true</c> only the first element of the provided result values will be returned.
        ///     Otherwise the provided <paramref name="values"/> will be returned.
        /// </returns>
        private object PrepareIndexedResult<T>(IReadOnlyCollection<T> values, bool onlyFirstElement)
        {
            // When an index was given, the entity list was built from that one index, so the
            // caller gets a single scalar instead of a list. If the list is empty, this yields
            // default(T): null for both string and double?.
            if (onlyFirstElement)
            {
                return (values ?? Enumerable.Empty<T>()).FirstOrDefault();
            }

            // Without an index, the whole list goes back unchanged. It holds one entry per
            // consumer entity, and entries may be null where nothing could be computed.
            return values;
        }

        #endregion
    }
}
