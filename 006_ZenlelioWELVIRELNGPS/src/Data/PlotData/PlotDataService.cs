/*
 * Builds plot data for report elements and caches it per element. GetPlotData resolves the
 * element's search criteria and picks characteristics from its data binding, or from assembly
 * analysis paths. CreatePlotData wraps them in a PlotData with grouping, measurement-key and
 * group-by settings. It also hands PlotData a delegate that reads the element's measurement views
 * and turns them into data bundles, grouped by measurement, characteristic or part. Requests for
 * the last measurement are never served from the cache and evict any cached entry. Every other
 * result is stored under the element's CompoundLinkID until ClearCache or RemoveFromCache drops
 * it.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using Zenlelio.WELVIREL.NGPS.Element;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    ///   Implements the <see cref="IPlotDataService" /> interface for Report.
    /// </summary>
    public sealed class PlotDataService : IPlotDataService
    {
        #region Fields

        #region Static Fields

        /// <summary>
        /// Shared by the public entry points, which log any exception they catch here and return
        /// null instead of throwing.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("PlotDataService");

        #endregion

        #region Instance Fields

        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly IMeasurementService _MeasurementService;
        private readonly ISettingsService _SettingsService;

        /// <summary>
        /// Keyed by the element's CompoundLinkID and holding one PlotData per element. Only
        /// GetPlotDataInternal writes to it, and only for requests whose source type is not
        /// LastMeasurement.
        /// </summary>
        private readonly PageDataCache<PlotData> _PlotDataCache = new PageDataCache<PlotData>();

        #endregion

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="PlotDataService" /> class.
        /// </summary>
        public PlotDataService(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, ISearchCriteriaManager searchCriteriaManager, IMeasurementService measurementService, ISettingsService settingsService)
        {
            // All five services are required, so a missing one fails here at construction and not
            // later during plot data creation.
            this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            this._DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            this._SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            this._MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            this._SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        #endregion

        #region Implicit Interfaces

        #region IPlotDataService

        /// <inheritdoc />
        public MultiCharacteristicConfiguration GetCharacteristics(SearchCriteriaSelector searchCriteriaSelector, IDataBindingSource dataBindingSource, Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter.Filter filter = null)
        {
            // Any exception from resolving the criteria or building the configuration is logged
            // and turns into a null result.
            try
            {
                SearchCriteriaDescription searchCriteria = this._SearchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
                return this.CreateCharacteristicConfiguration(dataBindingSource, filter, searchCriteria);
            }
            catch (Exception ex)
            {
                Log.Error($"Error creating data object for '{dataBindingSource.FirstDataName()}'", ex);
            }

            return null;
        }

        /// <inheritdoc />
        public MultiCharacteristicConfiguration GetCharacteristics(Element consumer, Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter.Filter filter = null)
        {
            // An element without a page has no search criteria selector, so null is returned.
            if (consumer?.Page == null)
            {
                return null;
            }

            // The element is passed as its own data binding source, with a selector built from its
            // page and itself.
            return this.GetCharacteristics(SearchCriteriaSelector.Create(consumer.Page, consumer), consumer, filter);
        }

        /// <inheritdoc />
        public PlotData GetPlotData(Element consumer, DataSourceType? dataSourceType = null)
        {
            // Same guard as the characteristic overload. Null or page-less elements yield null
            // without logging.
            if (consumer?.Page == null)
            {
                return null;
            }

            // Failures while building are logged with the element's first data name and reported
            // as null.
            try
            {
                return this.GetPlotDataInternal(consumer, dataSourceType);
            }
            catch (Exception ex)
            {
                Log.Error($"Error creating data object for '{consumer.FirstDataName()}'", ex);
            }

            return null;
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            this._PlotDataCache.Clear();
        }

        /// <inheritdoc />
        public void RemoveFromCache(IEnumerable<PageID> pageIds)
        {
            this._PlotDataCache.RemoveAllDataOfPages(pageIds);
        }

        /// <inheritdoc />
        public void RemoveFromCache(CompoundLinkID elementID)
        {
            this._PlotDataCache.Remove(elementID);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Repeats the page check so this method stays safe on its own, then serves from the cache
        /// or rebuilds the PlotData and updates the cache.
        /// </summary>
        private PlotData GetPlotDataInternal(Element consumer, DataSourceType? dataSourceType = null)
        {
            if (consumer.Page == null)
            {
                return null;
            }

            CompoundLinkID cacheID = CompoundLinkID.Create(consumer);
            // A cache hit counts only if the cached DataSourceType equals the requested one, with
            // null matching null. For example, an entry cached for a null request is rebuilt and
            // overwritten when AllFetchedMeasurements is asked for.
            if (dataSourceType != DataSourceType.LastMeasurement && this._PlotDataCache.TryGetPageData(cacheID, out PlotData data))
            {
                if (data.DataSourceType == dataSourceType)
                {
                    return data;
                }
            }

            // Uses the same selector as GetCharacteristics(Element), so both paths see the same
            // resolved criteria.
            SearchCriteriaDescription searchCriteria = this._SearchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(consumer.Page, consumer));
            // No characteristic filter is applied here, so all bound characteristics take part in
            // the plot data.
            MultiCharacteristicConfiguration characteristics = this.CreateCharacteristicConfiguration(consumer, null, searchCriteria);
            // Returns without changing the cache when no configuration can be built, for example
            // when criteria resolution yields null.
            if (characteristics == null)
            {
                return null;
            }

            PlotData plotData = this.CreatePlotData(consumer, searchCriteria, dataSourceType, characteristics);

            // A last-measurement result reflects only the newest view, so it is not stored, and
            // any older entry is dropped so later requests rebuild.
            if (dataSourceType == DataSourceType.LastMeasurement)
            {
                this._PlotDataCache.Remove(cacheID);
            }
            else
            {
                this._PlotDataCache[cacheID] = plotData;
            }

            return plotData;
        }

        /// <summary>
        ///   Creates the data object with the specified parameters.
        /// </summary>
        /// <returns> The created data object. </returns>
        private PlotData CreatePlotData(Element consumer, SearchCriteriaDescription searchCriteria, DataSourceType? dataSourceType, MultiCharacteristicConfiguration characteristics)
        {
            // The element's grouping is the default. Assembly analysis overrides it: an Assemblies
            // x-axis groups by Part, and any other x-axis groups by Measurement.
            DataGroupingType groupingType = consumer.DataGroupingType;
            if (searchCriteria.AssemblyAnalysis != null)
            {
                groupingType = searchCriteria.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies ? DataGroupingType.Part : DataGroupingType.Measurement;
            }

            // When the element wants no measurement data, the PlotData gets no bundle delegate,
            // and the key selector and grouping flags below stay at their defaults.
            if (consumer.RequestedMeasurementDataOnUpdate == MeasurementDataType.None)
            {
                return new PlotData(searchCriteria, groupingType, characteristics) { DataSourceType = dataSourceType };
            }

            // The delegate falls back to the element's own DataSource when no type was requested.
            // The stored DataSourceType keeps the nullable request, because that value is what the
            // cache lookup compares against.
            PlotData plotData = new PlotData(searchCriteria, groupingType, characteristics, () => this.CreateDataBundles(consumer, groupingType, dataSourceType ?? consumer.DataSource, characteristics, searchCriteria)) { DataSourceType = dataSourceType };

            // Measurements are identified by the value of the effective primary measurement
            // attribute, or by an empty string when it is absent. Without a primary key, the
            // measurement UUID is used.
            ushort? primaryKey = searchCriteria.GetEffectivePrimaryMeasurementKey();

            if (primaryKey.HasValue)
            {
                plotData.MeasurementKeySelectorDelegate = meas => meas[primaryKey.Value]?.Value ?? "";
            }
            else
            {
                plotData.MeasurementKeySelectorDelegate = meas => meas.UUID;
            }

            // Grouped only for the Grouped type. Separated for Separated, for SeparatedNoGaps, or
            // whenever assembly analysis is active, whatever the group type is.
            plotData.DataIsGrouped = searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped;
            plotData.DataIsSeparated = searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Separated || searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.SeparatedNoGaps || searchCriteria.AssemblyAnalysis != null;
            plotData.AggregationMeasurementsSettings = searchCriteria.AggregationMeasurementsSettings;

            // Group-by details are set only for grouped criteria with a GroupBy key. The
            // description is copied only if the inspection plan configuration knows that
            // attribute.
            if (searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped)
            {
                if (searchCriteria.Settings.GroupBy.HasValue)
                {
                    AbstractAttributeDefinition attributeDefinition = this._InspectionPlanService.Configuration.GetDefinition(searchCriteria.Settings.GroupBy.Value);
                    if (attributeDefinition != null)
                    {
                        plotData.GroupByInfoText = attributeDefinition.Description;
                    }

                    plotData.GroupByKey = searchCriteria.Settings.GroupBy.Value;
                    // Hyperlinks are disabled only for day-of-week time spans. A missing time span
                    // compares as not equal and so leaves them enabled.
                    plotData.GroupByHyperlinkSupport = searchCriteria.Settings.GroupByTimeSpan?.Type != DateTimeRange.DateTimeRangeType.DayOfWeek;
                }
            }

            // Runs after the group-by block, so for active aggregation that selects anything other
            // than All, the localized aggregation text replaces any attribute description.
            if (searchCriteria.AggregationMeasurementsSettings.IsActive && searchCriteria.AggregationMeasurementsSettings.AggregatedValueSelectionType != Qdb.AggregationMeasurements.AggregatedValueSelectionType.All)
            {
                plotData.GroupByInfoText = ResourceHelper.Get<PlotData>("AggregatedMeasurement");
            }

            return plotData;
        }

        /// <summary>
        /// Returns a configuration for the specified <paramref name="searchCriteria" />.
        /// </summary>
        /// <param name="consumer"> The consumer of the data. </param>
        /// <param name="filter"> The (optional) characteristic filter. </param>
        /// <param name="searchCriteria"> The <see cref="ISearchCriteriaDescription" />. </param>
        /// <returns> The <see cref="MultiCharacteristicConfiguration" /> . </returns>
        private MultiCharacteristicConfiguration CreateCharacteristicConfiguration(IDataBindingSource consumer, IFilter filter, ISearchCriteriaDescription searchCriteria)
        {
            // Without a binding source or criteria there is nothing to resolve, and callers treat
            // null as no configuration.
            if (consumer == null || searchCriteria == null)
            {
                return null;
            }

            // Takes the bound inspection plan entities, called with true, and keeps only the
            // characteristics.
            IInspectionPlanEntity[] characteristics = this._DataBindingService.GetEntities(consumer, true).Where(x => x.IsCharacteristic()).ToArray();

            // With assembly analysis and exactly one bound characteristic, that characteristic is
            // repeated under every analysed assembly. Its path relative to its parent part is
            // appended to each analysis path. If the characteristic sits at part P with relative
            // path C, and the paths are A and B, the entities looked up are A+C and B+C.
            if (characteristics.Length == 1 && searchCriteria.AssemblyAnalysis != null)
            {
                List<IInspectionPlanEntity> list = new List<IInspectionPlanEntity>();

                IInspectionPlanEntity characteristic = characteristics.FirstOrDefault();
                if (characteristic != null)
                {
                    // Paths are ordered by the inspection plan comparer applied to their resolved
                    // entities, which fixes the order of the resulting characteristics.
                    foreach (PathInformation path in searchCriteria.AssemblyAnalysis.Paths.OrderBy(p => this._InspectionPlanService.GetEntity(p), this._InspectionPlanService.Comparer))
                    {
                        list.Add(this._InspectionPlanService.GetEntity(path + characteristic.Path.RelativeTo(characteristic.Path.ParentPartPath)));
                    }
                }

                // Paths whose combined entity cannot be resolved are dropped, so the result can
                // have fewer entries than there are analysis paths, or none.
                characteristics = list.FilterNull().ToArray();
            }

            // Part paths come from the assembly analysis when present, otherwise from the data
            // binding. The HashSet removes duplicate paths.
            HashSet<PathInformation> partPaths = searchCriteria.AssemblyAnalysis != null ? new HashSet<PathInformation>(searchCriteria.AssemblyAnalysis.Paths) : new HashSet<PathInformation>(consumer.GetPartPathsFromDataBinding());

            // The filter runs after the assembly expansion, so it sees the expanded
            // characteristics and keeps only direct matches.
            if (filter != null)
            {
                characteristics = characteristics.Where(filter.IsDirectMatch).ToArray();
            }

            return new MultiCharacteristicConfiguration(characteristics, partPaths);
        }

        /// <summary>
        /// For given <paramref name="searchCriteria" /> looks up measurements to display. Fills <see cref="DataBundle" />
        /// with so parsed <see cref="DataBundle.Measurements" /> .
        /// </summary>
        private IEnumerable<DataBundle> CreateDataBundles(Element consumer, DataGroupingType groupingType, DataSourceType dataSourceType, MultiCharacteristicConfiguration characteristics, ISearchCriteriaDescription searchCriteria)
        {
            // Returns an empty sequence for a missing configuration, so callers can always
            // enumerate the result.
            if (characteristics == null)
            {
                return Enumerable.Empty<DataBundle>();
            }

            // Measurement views are fetched per element. A null or empty collection leaves the
            // empty array, so bundles built below carry no items.
            IMeasurementViewCollection measurementViewCollection = this._MeasurementService.GetMeasurements(consumer);
            IMeasurementView[] measCollections = new IMeasurementView[0];

            if (measurementViewCollection != null && measurementViewCollection.Count > 0)
            {
                // Only these two source types select views. Any other DataSourceType also leaves
                // the array empty.
                switch (dataSourceType)
                {
                    case DataSourceType.AllFetchedMeasurements:
                    {
                        measCollections = measurementViewCollection.ToArray();
                        break;
                    }

                    case DataSourceType.LastMeasurement:
                    {
                        // Only the last view of the collection is used, so the bundles describe
                        // just that group.
                        measCollections = new[] { measurementViewCollection.Last() };
                        break;
                    }
                }
            }

            // A value filter on the element means bundles without any item are dropped in each
            // grouping method.
            bool hasMeasValueFilter = consumer.GetPlotDataFilters().OfType<ValueFilterEntry>().FirstOrDefault() != null;
            // This flag applies to the whole view collection and is passed to every data item
            // created below.
            bool hasAggregatedMeasurements = measurementViewCollection?.HasAggregatedMeasurements ?? false;

            switch (groupingType)
            {
                // Value grouping is built the same way as Measurement grouping: one bundle per
                // measurement view.
                case DataGroupingType.Measurement:
                case DataGroupingType.Value:
                {
                    return this.CreateDataBundlesByMeasurement(characteristics, searchCriteria, measCollections, hasAggregatedMeasurements, hasMeasValueFilter);
                }

                case DataGroupingType.Characteristic:
                {
                    return this.CreateDataBundlesByCharacteristic(characteristics, measCollections, hasAggregatedMeasurements, hasMeasValueFilter);
                }

                case DataGroupingType.Part:
                {
                    return this.CreateDataBundlesByPart(characteristics, searchCriteria, measCollections, hasAggregatedMeasurements, hasMeasValueFilter);
                }

                // Grouping types not listed here produce no bundles.
                default:
                {
                    return new DataBundle[0];
                }
            }
        }

        /// <summary>
        /// Produces one bundle per view, holding the view's measurements and one item for each
        /// value of each configured characteristic.
        /// </summary>
        private IEnumerable<DataBundle> CreateDataBundlesByMeasurement(MultiCharacteristicConfiguration characteristics, ISearchCriteriaDescription searchCriteria, IMeasurementView[] measurements, bool hasAggregatedMeasurements, bool hasMeasValueFilter)
        {
            List<DataBundle> dataBundles = new List<DataBundle>();

            foreach (IMeasurementView measurementView in measurements)
            {
                object key = measurementView.GroupByValue;

                // Substitute OrderGroup in measurementView with date object if OrderGroup has a single date.
                if (measurementView.GroupingType == GroupingType.Order)
                {
                    // Measurements without a time are ignored. If the timed ones fall on two
                    // distinct times, two groups result and the key stays the view's group value.
                    IGrouping<DateTime, GroupedMeasurement>[] values = measurementView.Where(meas => meas.Time.HasValue).GroupBy(meas => meas.Time.Value).ToArray();
                    if (values.Length == 1)
                    {
                        key = values.First().Key;
                    }
                }

                var bundle = new DataBundle(key, measurementView.Name, measurementView.GroupByCategory)
                {
                    Measurements = measurementView.Measurements.ToArray()
                };

                foreach (IInspectionPlanEntity characteristic in characteristics.Items)
                {
                    // The view's values for a characteristic are looked up by its UUID.
                    foreach (MeasurementValue characteristicMeasurement in measurementView[characteristic.Uuid])
                    {
                        // Without active aggregation, values that have no numeric value are
                        // skipped. With aggregation, empty values are kept as items.
                        if (!searchCriteria.AggregationMeasurementsSettings.IsActive)
                        {
                            if (!characteristicMeasurement.Value.HasValue)
                            {
                                continue;
                            }
                        }

                        bundle.AddItem(this.CreateMeasDataItem(measurementView, characteristicMeasurement, hasAggregatedMeasurements));
                    }
                }

                // A bundle with no items is kept unless a value filter is present.
                if (!hasMeasValueFilter || bundle.FirstOrDefault() != null)
                {
                    dataBundles.Add(bundle);
                }
            }

            return dataBundles;
        }

        /// <summary>
        /// Produces one bundle per characteristic, keyed by its path and named with the
        /// configuration's short name. Items are collected across all views.
        /// </summary>
        private IEnumerable<DataBundle> CreateDataBundlesByCharacteristic(MultiCharacteristicConfiguration characteristics, IMeasurementView[] measurements, bool hasAggregatedMeasurements, bool hasMeasValueFilter)
        {
            List<DataBundle> dataBundles = new List<DataBundle>();

            foreach (IInspectionPlanEntity characteristic in characteristics.Items)
            {
                // The measurement list is the union of every view's measurements with duplicates
                // removed, so a measurement shared by several views appears once.
                var bundle = new DataBundle(characteristic.Path, characteristics.GetShortCharacteristicName(characteristic), null)
                {
                    Measurements = measurements.SelectMany(v => v.Measurements).Distinct().ToArray()
                };

                foreach (IMeasurementView measurementView in measurements)
                {
                    // Unlike the other groupings, values without a numeric value are not skipped
                    // here, even when aggregation is inactive.
                    foreach (MeasurementValue characteristicMeasurement in measurementView[characteristic.Uuid])
                    {
                        bundle.AddItem(this.CreateMeasDataItem(measurementView, characteristicMeasurement, hasAggregatedMeasurements));
                    }
                }

                if (!hasMeasValueFilter || bundle.FirstOrDefault() != null)
                {
                    dataBundles.Add(bundle);
                }
            }

            return dataBundles;
        }

        /// <summary>
        /// Produces one bundle per part of the configuration's part grouping. Parts that the
        /// inspection plan service cannot resolve produce no bundle.
        /// </summary>
        private IEnumerable<DataBundle> CreateDataBundlesByPart(MultiCharacteristicConfiguration characteristics, ISearchCriteriaDescription searchCriteria, IMeasurementView[] measurements, bool hasAggregatedMeasurements, bool hasMeasValueFilter)
        {
            List<DataBundle> dataBundles = new List<DataBundle>();

            foreach (KeyValuePair<PathInformation, List<IInspectionPlanEntity>> pair in characteristics.CharacteristicsGroupedByPart)
            {
                IInspectionPlanEntity part = this._InspectionPlanService.GetEntity(pair.Key);
                if (part != null)
                {
                    // Measurements are limited to those whose PartUUID matches this part, with
                    // duplicates removed across views.
                    var bundle = new DataBundle(pair.Key, part.Path.Name, null)
                    {
                        Measurements = measurements.SelectMany(v => v.Measurements).Where(m => m.PartUUID == part.Uuid).Distinct().ToArray()
                    };

                    // Added before it is filled. Empty bundles are removed at the end only when a
                    // value filter is present.
                    dataBundles.Add(bundle);

                    if (!measurements.IsEmpty())
                    {
                        foreach (IInspectionPlanEntity characteristic in pair.Value)
                        {
                            foreach (IMeasurementView m in measurements)
                            {
                                // Same rule as the measurement grouping: empty values are kept
                                // only while aggregation is active.
                                foreach (MeasurementValue measValue in m[characteristic.Uuid].Where(measValue => searchCriteria.AggregationMeasurementsSettings.IsActive || measValue.Value.HasValue))
                                {
                                    bundle.AddItem(this.CreateMeasDataItem(m, measValue, hasAggregatedMeasurements));
                                }
                            }
                        }
                    }
                }
            }

            // With a value filter, empty bundles are filtered out through a deferred query over
            // the list, which is evaluated whenever the result is enumerated.
            return hasMeasValueFilter ? dataBundles.Where(db => db.FirstOrDefault() != null) : dataBundles;
        }

        /// <summary>
        /// Creates a data item out of a measurement view and a measurement value.
        /// </summary>
        /// <param name="measurementView"> The measurement view. </param>
        /// <param name="measurementValue"> The measurement value. </param>
        /// <param name="isAggregatedValue"> The value indicating if the given measurement value is an aggregated (true) or original (false) one. </param>
        /// <returns> A <see cref="MeasurementDataItem" /> which matches the given measurement and measurement value . </returns>
        private MeasurementDataItem CreateMeasDataItem(IMeasurementView measurementView, MeasurementValue measurementValue, bool isAggregatedValue)
        {
            // Returns null rather than throwing on missing input, and also when the view has no
            // grouped measurement for this value.
            if (measurementView == null || measurementValue == null)
            {
                return null;
            }

            // The grouped measurement is found by the value's measurement UUID together with its
            // characteristic UUID.
            GroupedMeasurement groupedMeasurement = measurementView.GetMeasurement(measurementValue.MeasurementUuid, measurementValue.Characteristic.Uuid);
            if (groupedMeasurement == null)
            {
                return null;
            }

            // The item gets the inspection plan and settings services along with the aggregation
            // flag. The flag comes from the whole collection, not from the individual value.
            return new MeasurementDataItem(this._InspectionPlanService, this._SettingsService, groupedMeasurement, measurementValue, isAggregatedValue);
        }

        #endregion
    }
}
