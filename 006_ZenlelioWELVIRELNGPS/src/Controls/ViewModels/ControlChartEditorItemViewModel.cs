/*
 * Edits control chart limits for one inspection plan entity. Compute builds a statistics context
 * from the settings, the entity and its measurements, sets decimals, Cp and Cpk, then either takes
 * a known configuration or derives one and computes a chart. It fills a dictionary of interval
 * view models from the chart's coverage intervals, or from the configured intervals when the chart
 * yields none. UpdateModel later writes each interval's computed lower and upper values and the
 * average into the writable inspection plan. Changing Configuration reruns Compute, and the
 * constructor does not call it, so intervals stay empty until the first Compute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.Extensions;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.DortaRa.Statistics.ControlChart;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;
using CoverageInterval = Zenlelio.DortaRa.Statistics.ControlChart.CoverageInterval;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class ControlChartEditorItemViewModel : ObservableViewModelBase<IInspectionPlanEntity, ControlChartEditorItemViewModel>
    {
        #region Private Fields

        /// <summary>
        /// Receives every write from SetAttributeValue and answers the key type checks in both
        /// SetAttributeValue and UpdateIntervals.
        /// </summary>
        private readonly WritableInspectionPlanModel _InspectionPlan;
        private readonly ICollection<IMeasurementView> _Measurements;
        private readonly ISettingsService _SettingsService;
        /// <summary>
        /// Picks the average key in UpdateModel, the chart type for the interval set and the
        /// statistic used for the fallback average.
        /// </summary>
        private readonly SampleStatisticType _Type;

        /// <summary>
        /// Keyed by WellKnownLimitKey.ToString(), cleared at the start of each Compute and refilled
        /// only in UpdateIntervals.
        /// </summary>
        private readonly Dictionary<string, ControlChartCoverageIntervalViewModel> _Intervals =
            new Dictionary<string, ControlChartCoverageIntervalViewModel>();

        private ChartConfigurationViewModel _Configuration;
        private ChartConfigurationViewModel _AssumedConfiguration;
        private System.Windows.Media.ImageSource _Icon;
        private double? _AverageValue;
        private int _Decimals;
        private double _Cp;
        private double _Cpk;
        private bool _DoWrite = true;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only configuration, both available collections and settingsService are checked for null;
        /// inspectionPlan and measurements are stored as given.
        /// </summary>
        public ControlChartEditorItemViewModel(
            IInspectionPlanEntity model,
            WritableInspectionPlanModel inspectionPlan,
            ChartConfigurationViewModel configuration,
            ICollection<ChartConfigurationViewModel> availableChartConfigurations,
            ICollection<ControlChartCoverageIntervalConfigurationViewModel> availableCoverageIntervalConfigurations,
            ISettingsService settingsService,
            ICollection<IMeasurementView> measurements,
            SampleStatisticType type)
            : base(model)
        {
            _InspectionPlan = inspectionPlan;
            _Measurements = measurements;
            _Type = type;
            _Configuration = configuration ??
                             throw new ArgumentNullException(nameof(configuration));
            AvailableChartConfigurations = availableChartConfigurations ??
                                           throw new ArgumentNullException(nameof(availableChartConfigurations));
            AvailableCoverageIntervalConfigurations = availableCoverageIntervalConfigurations ??
                                                      throw new ArgumentNullException(
                                                          nameof(availableCoverageIntervalConfigurations));

            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        #endregion Public Constructors

        #region Public Properties

        public ImageSource Icon
        {
            get
            {
                // The icon is resolved once and cached. When the entity has no characteristic
                // icon, a 2×2 one-bit indexed bitmap is used instead: with a stride of 1 byte per
                // row, the zeroed buffer points every pixel at palette entry 0, which is
                // transparent.
                return _Icon ??
                       (_Icon = InspectionPlanEntityIconHelper
                                  .GetCharacteristicIcon(Model)
                                  ?.Image ??
                                BitmapSource.Create(
                                    2,
                                    2,
                                    96,
                                    96,
                                    PixelFormats.Indexed1,
                                    new BitmapPalette(new List<Color>(new[]
                                    {
                                        System.Windows.Media.Colors.Transparent
                                    })),
                                    new byte[4],
                                    1));
            }
        }

        public ChartConfigurationViewModel Configuration
        {
            get => _Configuration;
            set
            {
                // Set returns true only for a different value, so assigning the current
                // configuration neither raises the derived flag nor recomputes.
                if (Set(() => Configuration, ref _Configuration, value))
                {
                    RaisePropertyChanged(() => IsUsingAutoConfiguration);
                    this.Compute();
                }
            }
        }

        /// <summary>
        /// A null Configuration yields false, because the is test fails on null.
        /// </summary>
        public bool IsUsingAutoConfiguration =>
            Configuration?.Model is AutoControlChartConfiguration && Configuration?.Type != ChartConfigurationType.Known;

        public ChartConfigurationViewModel AssumedConfiguration
        {
            get => _AssumedConfiguration;
            private set => Set(() => AssumedConfiguration, ref _AssumedConfiguration, value);
        }

        public string Name => Model.Path.ToString();

        public ICollection<ChartConfigurationViewModel> AvailableChartConfigurations { get; }

        public ICollection<ControlChartCoverageIntervalConfigurationViewModel>
            AvailableCoverageIntervalConfigurations { get; }

        public ControlChartCoverageIntervalViewModel this[string interval] =>
            _Intervals.GetValue(interval);

        /// <summary>
        /// This is the dictionary's live value view, so it reflects later refills without a new
        /// reference being raised.
        /// </summary>
        public ICollection<ControlChartCoverageIntervalViewModel> Intervals => _Intervals.Values;

        public bool DoWrite { get => _DoWrite; set => Set(() => DoWrite, ref _DoWrite, value); }

        public double? AverageValue
        {
            get => _AverageValue;
            private set => Set(() => AverageValue, ref _AverageValue, value);
        }

        public int Decimals { get => _Decimals; private set => Set(() => Decimals, ref _Decimals, value); }

        public double Cp { get => _Cp; private set => Set(() => Cp, ref _Cp, value); }

        public double Cpk { get => _Cpk; private set => Set(() => Cpk, ref _Cpk, value); }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns true if any written attribute is reported as changed by the inspection plan.
        /// </summary>
        public bool UpdateModel()
        {
            var inspectionPlanEntity = Model;
            var hasChanges = false;

            foreach (var kvp in _Intervals)
            {
                var interval = kvp.Key;
                var lowerLimit = this[interval]?.LowerLimit;
                // The non-short-circuit |= makes sure every limit is written even after an earlier
                // write has already reported a change.
                hasChanges |= SetAttributeValue(inspectionPlanEntity, lowerLimit?.Key, lowerLimit?.ComputedValue);

                var upperLimit = this[interval]?.UpperLimit;
                hasChanges |= SetAttributeValue(inspectionPlanEntity, upperLimit?.Key, upperLimit?.ComputedValue);
            }

            var averageKey = ControlChartEditorViewModel.GetAverageKey(_Type);
            // The average goes in after all limits and may be null or NaN after a failed or empty
            // Compute.
            hasChanges |= SetAttributeValue(inspectionPlanEntity, averageKey, AverageValue);

            return hasChanges;
        }

        /// <summary>
        /// Writes nothing for a null key or for a key that the plan configuration does not class as
        /// a characteristic key.
        /// </summary>
        private bool SetAttributeValue(IInspectionPlanEntity entity, ushort? key, double? value)
        {
            if (key != null && _InspectionPlan.Configuration.IsKeyOfType(
                       Entity.Characteristic,
                       key.Value))
            {
                this._InspectionPlan.SetAttributeValue(entity, key.Value, value);
                // The result comes from the plan's own change tracking for this path and key after
                // the write, not from comparing old and new values here.
                if (this._InspectionPlan.IsChanged(entity.Path, key.Value))
                    return true;
            }

            return false;
        }

        public void Compute()
        {
            try
            {
                // Clearing first means a failure leaves no intervals from the previous run.
                _Intervals.Clear();
                var statisticscontext = StatisticsEvaluationContextFactory.CreateContext(
                    _SettingsService,
                    Model,
                    _Measurements);
                // These three calls sit outside the inner try: if any of them throws, the outer
                // catch swallows it, the finally block below never runs, and the item is left with
                // no intervals and no notifications raised.
                Decimals = statisticscontext.GetSampleDecimals();
                Cp = StatisticsEvaluation.Cp(statisticscontext);
                Cpk = StatisticsEvaluation.Cpk(statisticscontext);
                // These configured intervals serve both as input to the chart and as the fallback
                // source for the interval set.
                var intervals =
                    AvailableCoverageIntervalConfigurations
                      .Select(x => x.Value)
                      .ToArray();
                var configuration = Configuration.Model;
                var coverageintervals = Enumerable.Empty<CoverageInterval>();
                try
                {
                    Chart chart = null;
                    // With a known configuration no chart is computed, so the average falls back
                    // to the sample statistic and the interval set always comes from the
                    // configured intervals.
                    if (Configuration.Type == ChartConfigurationType.Known)
                    {
                        AssumedConfiguration = Configuration;
                    }
                    else
                    {
                        // An automatic configuration is replaced by one derived from the data for
                        // this statistic type, and that concrete configuration is shown as the
                        // assumed one.
                        if (configuration is AutoControlChartConfiguration)
                            configuration =
                                StatisticsEvaluation.GetControlChartConfiguration(statisticscontext, _Type);
                        AssumedConfiguration = new ChartConfigurationViewModel(configuration);
                        chart = StatisticsEvaluation.ControlChart(
                            statisticscontext,
                            configuration,
                            intervals);
                    }
                    // The average is taken from the chart first, then from the mean of the applied
                    // sample statistic, then set to NaN when that statistic returns null.
                    AverageValue = chart?.AverageValue ??
                                   StatisticsEvaluation.ApplySampleStatistic(
                                     statisticscontext,
                                     _Type)
                                                       ?.Average() ??
                                   double.NaN;
                    coverageintervals = chart?.CoverageIntervals ?? Enumerable.Empty<CoverageInterval>();
                }
                catch (Exception ex)
                {
                    // The coverage intervals are still empty here, because their assignment is the
                    // last step of the try, so the finally block falls back to the configured
                    // intervals.
                    AssumedConfiguration = null;
                    AverageValue = null;
                }
                finally
                {
                    // An existing IList is reused, so the sequence is enumerated once.
                    var list = coverageintervals as IList<CoverageInterval> ?? coverageintervals.ToList();
                    var controlChartIntervalSet = list.IsNullOrEmpty()
                                                    ? new ControlChartIntervalSet(
                                                      _Type.ToControlChartType(),
                                                      intervals,
                                                      _SettingsService
                                                        .ToleranceLimitsConfiguration)
                                                    : new ControlChartIntervalSet(
                                                      _Type.ToControlChartType(),
                                                      list,
                                                      _SettingsService
                                                        .ToleranceLimitsConfiguration);
                    // Decimals was set earlier in this run, so the new limit view models format
                    // with the current precision.
                    UpdateIntervals(controlChartIntervalSet);
                    RaiseNext();
                    // "Item[]" is the property name WPF watches for indexer bindings, so bindings
                    // to this[...] refresh.
                    RaisePropertyChanged("Item[]");
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateIntervals(ControlChartIntervalSet controlChartIntervalSet)
        {
            // Keeps only intervals that have both a lower and an upper limit key, and only if both
            // are characteristic keys.
            foreach (var interval in controlChartIntervalSet)
            {
                var name = interval.Key.WellKnownLimitKey.ToString();
                var lowerlimit = ControlChartEditorViewModel.GetLimitKey(
                    interval.Key,
                    IntervalLimitType.Lower);
                var upperlimit = ControlChartEditorViewModel.GetLimitKey(
                    interval.Key,
                    IntervalLimitType.Upper);
                if (lowerlimit != null && upperlimit != null &&
                    (_InspectionPlan.Configuration.IsCharacteristicKey(lowerlimit.Value) &&
                     _InspectionPlan.Configuration.IsCharacteristicKey(upperlimit.Value)))
                {
                    // Reads the entity's stored interval twice: once with false for the coverage
                    // value and once with true for the result value.
                    var coverageLimits = Model.GetControlChartInterval(interval.Key, interval.Value, false);
                    var resultLimits = Model.GetControlChartInterval(interval.Key, interval.Value, true);

                    // Dictionary.Add throws on a repeated name. Because UpdateIntervals runs
                    // inside the finally block, that exception would reach the outer catch and
                    // skip RaiseNext and the indexer notification.
                    _Intervals.Add(
                        name,
                        new ControlChartCoverageIntervalViewModel(
                            name,
                            new ControlChartLimitViewModel(
                                IntervalLimitType.Lower,
                                resultLimits.LowerTol,
                                coverageLimits.LowerTol,
                                lowerlimit.Value,
                                Decimals),
                            new ControlChartLimitViewModel(
                                IntervalLimitType.Upper,
                                resultLimits.UpperTol,
                                coverageLimits.UpperTol,
                                upperlimit.Value,
                                Decimals)));
                }
            }
        }

        #endregion Public Methods
    }
}
