/*
 * Computes a table of statistical values for an element's measurement data on demand and exposes
 * it as a grouped collection view. ApplyContext must run first: it stores the element and creates
 * an unstarted task wrapping LoadValues, which the compute command starts at most once on the
 * current synchronization context. LoadValues builds evaluation contexts either from grouped plot
 * data bundles or from the element's data binding. It then computes every non-hidden function for
 * every context on a thread-pool thread. Cleanup sets a flag that makes any remaining computations
 * return null.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using log4net;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using DataBinding = Zenlelio.WELVIREL.NGPS.Data.DataBinding.DataBinding;

namespace Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels
{
	public class AdvancedStatisticsViewModel : ViewModelBase, IRuntimeModifier
	{
		/// <summary>
		/// Precision comes from global settings; for example, precision 3 gives "{0:0.###}", which
		/// shows up to three decimals and drops trailing zeros.
		/// </summary>
		public static readonly String FormatString = "{0:0." + new String('#', GlobalSettings.Settings.DecimalPrecision) + "}";
		private static readonly ILog Log = LogManager.GetLogger("Statistics");
		/// <summary>
		/// Functions excluded from the result; every other value of the enum is computed for each
		/// context.
		/// </summary>
		private static readonly HashSet<StatisticsFunctionKey> HiddenFunctions = new HashSet<StatisticsFunctionKey>
		{
			StatisticsFunctionKey.OverallTolerance,
			StatisticsFunctionKey.LowerTolerance,
			StatisticsFunctionKey.OverallTranslation,
			StatisticsFunctionKey.LowerTranslation,
			StatisticsFunctionKey.Batch,
			StatisticsFunctionKey.OverallQuotaIn,
			StatisticsFunctionKey.OverallQuota,
			StatisticsFunctionKey.LowerQuota,
			StatisticsFunctionKey.QuotaInPercent,
			StatisticsFunctionKey.QuotaPercent,
			StatisticsFunctionKey.Run,
			StatisticsFunctionKey.RunAlt,
			StatisticsFunctionKey.Histogram,
			StatisticsFunctionKey.YieldIn,
			StatisticsFunctionKey.Yield,
			StatisticsFunctionKey.MaxSampleSize,
			StatisticsFunctionKey.AQL,
			StatisticsFunctionKey.AQL2,
			StatisticsFunctionKey.fZ1000in,
			StatisticsFunctionKey.fZ1000,
			StatisticsFunctionKey.fZGt,
			StatisticsFunctionKey.fZLt,
			StatisticsFunctionKey.DistributionInsideTranslations,
			StatisticsFunctionKey.DistributionInsideTranslatedTolerances,
			StatisticsFunctionKey.DistributionOutsideTranslationsinPercent,
			StatisticsFunctionKey.DistributionOutsideTranslationsinPPM,
			StatisticsFunctionKey.DistributionOutsideTranslatedTolerancesInPercent,
			StatisticsFunctionKey.DistributionOutsideTranslatedTolerancesInPPM,
			StatisticsFunctionKey.DistributionInsideTranslationsUpper,
			StatisticsFunctionKey.DistributionInsideTranslatedTolerancesUpper,
			StatisticsFunctionKey.DistributionOutsideTranslationsInPercentUpper,
			StatisticsFunctionKey.DistributionOutsideTranslationsInPPMUpper,
			StatisticsFunctionKey.DistributionOutsideTranslatedTolerancesInPercentUpper
		};

		private readonly IDataBindingService _DataBindingService;
		private readonly IMeasurementService _MeasurementService;
		private readonly IPlotDataService _PlotDataService;
		private readonly ISettingsService _SettingsService;
		private ICollectionView _Items;
		private Boolean _IsLoading;
		private Boolean _HasNoData;
		private Boolean _IsDisposed;
		private Task _ComputationTask;
		private Element _Element;
		public AdvancedStatisticsViewModel(IDataBindingService dataBindingService, IMeasurementService measurementService, IPlotDataService plotDataService, ISettingsService settingsService)
		{
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_PlotDataService = plotDataService ?? throw new ArgumentNullException(nameof(plotDataService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
		}
		/// <summary>
		/// A new command is built on each read, which is harmless because ExecuteComputeValues only
		/// starts a task still in the Created state.
		/// </summary>
		public ICommand ComputeValuesCommand =>
			new RelayCommand(ExecuteComputeValues);
		public Boolean IsLoading
		{
			get => _IsLoading;
			set => Set(ref _IsLoading, value);
		}
		public Boolean HasNoData
		{
			get => _HasNoData;
			set => Set(ref _HasNoData, value);
		}
		public ICollectionView Items
		{
			get => _Items;
			set
			{
				// Set returns true only when the reference changed, so Category always becomes the
				// first grouping level before LoadValues adds a second one.
				if(Set(ref _Items, value) && _Items != null)
				{
					_Items.GroupDescriptions.Clear();
					_Items.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
				}
			}
		}
		private IList<StatisticalValueViewModel> Values { get; set; }
		public TooltipHyperLinkData HyperLinkData { get; set; }
		private void ExecuteComputeValues()
		{
			// Once started, the task leaves the Created state, so further executions do nothing
			// until ApplyContext creates a new task.
			if(_ComputationTask.Status != TaskStatus.Created)
				return;
			// LoadValues runs up to its first await on the calling context, so the property
			// changes made there are raised on that thread.
			TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
			_ComputationTask.Start(scheduler);
		}
		private async void LoadValues()
		{
			IsLoading = true;
			try
			{
				// When there is no plot data, this return skips the status update after the catch,
				// so the flags are set here directly.
				PlotData plotData = _PlotDataService.GetPlotData(_Element);

				if(plotData == null)
				{
					HasNoData = true;
					IsLoading = false;
					Values = null;
					return;
				}

				// Maps each evaluation context to its display name; contexts built from the data
				// binding get a null name.
				Dictionary<StatisticsEvaluationContext, String> dataItems = new Dictionary<StatisticsEvaluationContext, string>();
				if(plotData.DataIsGrouped)
				{
					foreach(DataBundle dataBundle in plotData.DataBundles)
					{
						// Bundles for which no context can be created are skipped, and each
						// remaining bundle is named by its group category.
						if(StatisticsEvaluationContextFactory.TryCreateContext(_SettingsService, dataBundle, out StatisticsEvaluationContext statisticsEvaluationContext))
							dataItems.Add(statisticsEvaluationContext, Convert.ToString(dataBundle.GroupByCategory));
					}

					// The combined context is added only when there are several bundles; for
					// example, three bundles give up to four entries, the last carrying the
					// localized overall label.
					if(plotData.DataBundles.Count > 1 && StatisticsEvaluationContextFactory.TryCreateContext(_SettingsService, plotData.DataBundles, out StatisticsEvaluationContext overallStatisticsEvaluationContext))
						dataItems.Add(overallStatisticsEvaluationContext, ResourceHelper.Get<StatisticsEvaluationContext>("OverallStatisticName"));
				}
				else
				{
					// A hyperlink characteristic path gets its own binding that copies the element
					// binding's comparers and filters; otherwise the element binding is used
					// unchanged.
					DataBinding dataBinding = HyperLinkData?.CharacteristicPath != null
						                          ? new DataBinding(HyperLinkData.CharacteristicPath)
						                          {
							                          AmsID = _Element.DataBinding.AmsID,
							                          CharacteristicComparer = _Element.DataBinding.CharacteristicComparer,
							                          MeasurementComparer = _Element.DataBinding.MeasurementComparer,
							                          InspectionPlanComparer = _Element.DataBinding.InspectionPlanComparer,
							                          InspectionPlanFilter = _Element.DataBinding.InspectionPlanFilter,
							                          PlotDataFilters = _Element.DataBinding.PlotDataFilters
						                          }
						                          : _Element.DataBinding;

					// The wrapper lets the context factory read the element's settings while
					// substituting the chosen binding.
					DataBindingSourceWrapper dataBindingSourceWrapper = new DataBindingSourceWrapper(_Element, dataBinding);
					foreach(StatisticsEvaluationContext statisticsEvaluationContext in StatisticsEvaluationContextFactory.CreateContexts(_SettingsService, _MeasurementService, _DataBindingService, dataBindingSourceWrapper, calculateOverallStatistics: true))
					{
						dataItems.Add(statisticsEvaluationContext, null);
					}
				}

				// Pairs each visible function with each context; for example, 10 functions and 3
				// contexts give 30 calls, and FilterNull drops the pairs that failed or were
				// skipped.
				await Task.Run(() => Values = Enum.GetValues(typeof(StatisticsFunctionKey)).Cast<StatisticsFunctionKey>().Where(function => !HiddenFunctions.Contains(function)).SelectMany(function => dataItems, CalculateStatisticFunction).FilterNull().ToList());

				Items = CollectionViewSource.GetDefaultView(Values);

				// With several contexts, values that carry a Key are grouped by it under Category;
				// if none carries a Key, they are grouped by Name instead.
				Boolean hasKeys = Values.Any(v => v.Key != null);

				if(dataItems.Count > 1 && Items?.GroupDescriptions != null && hasKeys)
					Items.GroupDescriptions.Add(new PropertyGroupDescription("Key"));

				if(dataItems.Count > 1)
				{
					if(Items?.GroupDescriptions != null && !hasKeys)
						Items.GroupDescriptions.Add(new PropertyGroupDescription("Name"));
				}
			}
			catch(Exception ex)
			{
				// The exception is only logged, so Values keeps whatever it held before the
				// failure.
				Log.Error("Error calculation runtime modifier statistics: " + ex.Message, ex);
			}

			// HasNoData becomes true only for an empty result; a null Values leaves it false.
			HasNoData = Values != null && Values.Count == 0;
			IsLoading = false;
		}
		private StatisticalValueViewModel CalculateStatisticFunction(StatisticsFunctionKey function, KeyValuePair<StatisticsEvaluationContext, String> dataItem)
		{
			// After Cleanup, the remaining pairs return at once, so the background query finishes
			// without computing.
			if(_IsDisposed)
				return null;
			// A failure in one function yields null for that pair only, and the other values are
			// still shown.
			try
			{
				(StatisticsEvaluationContext evaluationContext, String name) = dataItem;
				Object value = StatisticsEvaluation.Compute(function, evaluationContext);
				return new StatisticalValueViewModel(evaluationContext.Characteristic, function, name, value);
			}
			catch
			{
				// ignored
			}

			return null;
		}
		public override void Cleanup()
		{
			// This flag is read by CalculateStatisticFunction on the background thread.
			_IsDisposed = true;
			base.Cleanup();
		}
		public void ApplyContext(Element element, IMessenger messenger)
		{
			_Element = element;
			// A fresh unstarted task lets the command compute again for the new element.
			_ComputationTask = new Task(LoadValues);
		}
	}
}
