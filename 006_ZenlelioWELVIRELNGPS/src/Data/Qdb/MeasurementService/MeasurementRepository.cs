/*
 * Loads measurements and their values from a quality database for the pages of a report, caches
 * them for the length of one request, and builds one grouped measurement view collection per
 * search criteria selector. PrepareMeasurementData and UpdateMeasurementData create a
 * DataRequestContext whose MeasurementDataCache all selectors of that call share. For each
 * selector the flow is: fetch measurements (by uuid or by criteria) and their values into the
 * cache, read them back, fill the store and view table, then group. The view-table and
 * filtered-view dictionaries are the shared state: search criteria changes and measurement store
 * changes discard the filtered views and regroup. A view table must exist before GroupMeasurements
 * has any effect, and each public entry point ends by raising MeasurementValuesChanged.
 */
using log4net;
using QdbInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Repository keeping a measurement view collection for each selector, plus memoized filtered
    /// views derived from it. Both are plain dictionaries that the event handlers and public
    /// methods change directly.
    /// </summary>
    public class MeasurementRepository : IMeasurementRepository
    {
        #region Variables

        /// <summary>
        /// Shared by all instances. Most timing and request messages go out at debug level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("MeasurementService");
        /// <summary>
        /// Returned on every early exit of the fetch paths, so callers get an empty array rather
        /// than null.
        /// </summary>
        private static readonly Measurement[] EmptyMeasurements = new Measurement[0];
        /// <summary>
        /// Empty result of GetPageDataFromCache when there is no binding content, no criteria, no
        /// measurements, or a cancellation.
        /// </summary>
        private static readonly MeasurementValueContainer[] EmptyMeasurementValueContainers = new MeasurementValueContainer[0];

        /// <summary>
        /// Only used to enumerate all report pages when parent parts are collected across pages in
        /// global search mode.
        /// </summary>
        private readonly Report _Report;

        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
        /// <summary>
        /// Supplies the connection, entity lookups, parent part lookups and the online model whose
        /// AutoFetch flag is switched off during value reads.
        /// </summary>
        private readonly DataProviderInspectionPlanService _InspectionPlanService;
        /// <summary>
        /// The measurements themselves live here. View collections carry uuids that UpdateViewTable
        /// resolves back through the store's indexer.
        /// </summary>
        private readonly IMeasurementStore _MeasurementStore;

        /// <summary>
        /// One collection per selector. CreateOrUpdateMeasurementViewTable replaces an entry
        /// wholesale, and these keys decide which tables a store change regroups.
        /// </summary>
        private readonly Dictionary<SearchCriteriaSelector, MeasurementViewCollection> _MeasurementViewTables = new Dictionary<SearchCriteriaSelector, MeasurementViewCollection>();
        /// <summary>
        /// Cache of GetFilteredMeasurementViews results, derived from the view tables. ClearCache
        /// drops a selector's entries whenever its base view is regrouped, so a stale filtered view
        /// is not handed out.
        /// </summary>
        private readonly Dictionary<FilteredViewTableKey, IMeasurementViewCollection> _FilteredMeasurementViewTables = new Dictionary<FilteredViewTableKey, IMeasurementViewCollection>();
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly IPartUuidFetcher _PartUuidFetcher;
        /// <summary>
        /// Created once in the constructor and passed to every database, fetcher and feature check
        /// this class creates.
        /// </summary>
        private readonly ILoginRequestHandler _LoginRequestHandler;

        #endregion

        #region GenericEvents

        /// <summary>
        /// Carries the request mode and, for Prepare, Update and page refresh, the selectors that
        /// were touched.
        /// </summary>
        public event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged;

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency is required and a null throws ArgumentNullException. Subscribing to the
        /// criteria and store events here means any later change regroups the tables without being
        /// asked.
        /// </summary>
        public MeasurementRepository(Report report, IQualityDatabaseFactory qualityDatabaseFactory, DataProviderInspectionPlanService inspectionPlanService, IMeasurementStore measurementStore, ISearchCriteriaManager searchCriteriaManager, IPartUuidFetcher partUuidFetcher)
        {
            _Report = report ?? throw new ArgumentNullException(nameof(report));
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
            _PartUuidFetcher = partUuidFetcher ?? throw new ArgumentNullException(nameof(partUuidFetcher));

            _SearchCriteriaManager.SearchCriteriaChanged += SearchCriteriaManager_SearchCriteriaChanged;

            _MeasurementStore.MeasurementStoreChanged += MeasurementModelMeasurementStoreChanged;

            _LoginRequestHandler = LoginRequestHandlerFactory.CreateWithoutContext();
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Removes only the filtered views built for this selector, leaving the base view table in
        /// place. The keys are copied with ToArray first, because removing entries while
        /// enumerating Keys would throw.
        /// </summary>
        private void ClearCache(SearchCriteriaSelector searchCriteriaSelector)
        {
            foreach (var key in _FilteredMeasurementViewTables.Keys.Where(k => k.Id == searchCriteriaSelector).ToArray())
            {
                _FilteredMeasurementViewTables.Remove(key);
            }
        }

        /// <summary>
        /// A change without a page is ignored; otherwise the affected pages are regrouped through
        /// RefreshMeasurementGrouping.
        /// </summary>
        private void SearchCriteriaManager_SearchCriteriaChanged(object sender, SearchCriteriaChangedEventArgs e)
        {
            if (e.Page != null)
            {
                RefreshMeasurementGrouping(e.Page);
            }
        }

        /// <summary>
        /// Regrouping after a store change starts by dropping the selector's filtered views, since
        /// they were built from the old grouping.
        /// </summary>
        private void MeasurementModelMeasurementStoreChanged(object sender, MeasurementStoreChangedEventArgs e)
        {
            switch (e.ChangeType)
            {
                // Created, removed and reverted changes alter which measurements exist, so each
                // view table is rebuilt from its previous uuid list before grouping. Every other
                // change type only regroups the existing tables.
                case MeasurementStoreChangeType.MeasurementCreated:
                case MeasurementStoreChangeType.MeasurementRemoved:
                case MeasurementStoreChangeType.Reverted:
                    // Keys are snapshotted because UpdateViewTable writes new collections into
                    // this dictionary while the loop runs.
                    foreach (var key in _MeasurementViewTables.Keys.ToArray())
                    {
                        ClearCache(key);
                        UpdateViewTable(key);
                        GroupMeasurements(key);
                    }

                    break;
                default:
                    foreach (var key in _MeasurementViewTables.Keys.ToArray())
                    {
                        ClearCache(key);
                        GroupMeasurements(key);
                    }
                    break;
            }

            // Raised once per store change, however many tables were touched, with no selector
            // list, so listeners treat it as affecting everything.
            RaiseMeasurementValuesChanged(RequestDataMode.None);
        }

        /// <summary>
        /// Rebuilds a selector's table from its previous uuid list, keeping its parent parts,
        /// characteristics and reference measurements. The selector must already be a key of
        /// _MeasurementViewTables, or the indexer below throws KeyNotFoundException; the only
        /// caller loops over those keys.
        /// </summary>
        private void UpdateViewTable(SearchCriteriaSelector searchCriteriaSelector)
        {
            var searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return;
            }

            var oldView = _MeasurementViewTables[searchCriteriaSelector];

            // Uuids of new measurements are removed here because
            // CreateOrUpdateMeasurementViewTable appends them again when the store has changes.
            var newMeasurements = _MeasurementStore.NewMeasurements.Select(m => m.Uuid).ToHashSet();

            // Example: old view A, B, C, where B is new and C was removed from the store. B is
            // skipped and C resolves to null and is dropped by FilterNull, leaving a container for
            // A only; B is appended again later if the store reports changes.
            var measurements = oldView.MeasurementUuids.Where(uuid => !newMeasurements.Contains(uuid))
                .Select(uuid => _MeasurementStore[uuid])
                .FilterNull()
                .Select(meas => new MeasurementValueContainer(meas, meas.Values, false))
                .ToArray();

            CreateOrUpdateMeasurementViewTable(searchCriteriaSelector, oldView.ParentPartUuids, oldView.CharacteristicUuids, measurements, searchCriteria, oldView.ReferenceMeasurements);
        }

        /// <summary>
        /// Creates an empty table for a selector, so grouping and view requests work before any
        /// data request has run. It does nothing if a table already exists or the selector has no
        /// criteria.
        /// </summary>
        public void InitializeDefaultMeasurementViewTable(SearchCriteriaSelector searchCriteriaSelector, PageDataBindingInformation pageDataBindingInformation)
        {
            // no need to initialize if table exists
            if (HasMeasurementView(searchCriteriaSelector))
            {
                return;
            }

            var searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return;
            }

            var parentPartsUuids = pageDataBindingInformation.AllParentParts.Select(p => p.Uuid).ToArray();

            // Both measurement lists start empty, so the table holds only new measurements, and
            // only if the store reports changes.
            CreateOrUpdateMeasurementViewTable(searchCriteriaSelector, parentPartsUuids, pageDataBindingInformation.AllCharacteristicUuids.ToArray(), new MeasurementValueContainer[0],
                searchCriteria, new MeasurementValueContainer[0]);

            // Grouping right away gives the empty table the same view structure that a filled one
            // would have.
            GroupMeasurements(searchCriteriaSelector);
        }

        /// <summary>
        /// Pages to regroup when a page's criteria change. In global-only mode every page of the
        /// page's own report that has a view table is included; otherwise only the page itself.
        /// </summary>
        private IEnumerable<Page> GetPagesAffectedByActiveSearchCriterion(Page page)
        {
            if (_SearchCriteriaManager.SearchCriteriaMode == SearchCriteriaMode.UseGlobalSearchCriteriaOnly)
            {
                // if global search criteria are selected refresh all pages
                return page.Report.Pages.Where(HasMeasurementData).ToList();
            }

            // If the current page is not using global search criteria only
            // refresh only this specific page
            return new List<Page> { page };
        }

        /// <summary>
        /// True when any view-table selector carries this page's ID. A null page compares a null ID
        /// against the keys.
        /// </summary>
        private bool HasMeasurementData(Page page)
        {
            return _MeasurementViewTables.Keys.Any(id => (id.PageID == page?.ID));
        }

        private void RaiseMeasurementValuesChanged(RequestDataMode requestDataMode, IReadOnlyCollection<SearchCriteriaSelector> selectors = null,
                                                   IDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable = null)
        {
            MeasurementValuesChanged?.Invoke(this, new MeasurementValuesChangedEventArgs(requestDataMode, selectors, pageDataBindingInformationTable));
        }

        /// <summary>
        /// Regroups one selector's table in place. It does nothing without resulting criteria,
        /// without a table, or while the inspection plan service is disconnected. The steps must
        /// stay in this order: primary key grouping, branch-specific grouping, reference values
        /// computed from the grouped collection, value calculation, then optional secondary
        /// grouping. A null selector throws ArgumentNullException inside
        /// GetAllMeasurementsInternal.
        /// </summary>
        private void GroupMeasurements(SearchCriteriaSelector selector)
        {
            var searchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(selector);
            var measurements = GetAllMeasurementsInternal(selector);
            if (searchCriteria == null || measurements == null || !_InspectionPlanService.IsConnected)
            {
                return;
            }

            // The parameterless overload runs first on every path, before any branch-specific
            // grouping.
            measurements.GroupByPrimaryMeasurementKey();

            // Null unless the criteria carry an attribute condition search with a definition.
            var specificMeasKey = searchCriteria.SpecificSelection?.SpecificAttributeConditionSearch?.Definition.Key;
            // In assembly analysis with a separation x axis, the primary measurement key is not
            // used. The measurements are grouped by the configured separation attribute or by
            // order.
            if (searchCriteria.AssemblyAnalysis is { XAxisType: AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Separation })
            {
                if (searchCriteria.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute)
                {
                    measurements.GroupByMeasurementAttribute(searchCriteria.AssemblyAnalysis.SeparationKey);
                }
                else
                {
                    measurements.GroupByOrder();
                }
            }
            else
            {
                // The primary key grouping keeps time order unless the selection is specific, is
                // by measurement uuid, or has a master part. In those cases it passes None, so the
                // incoming order is kept.
                var primaryMeasKey = searchCriteria.GetEffectivePrimaryMeasurementKey();
                if (primaryMeasKey.HasValue)
                {
                    var order = MeasurementViewOrder.Time;
                    if (searchCriteria.SearchStrategy == MeasurementSearchStrategy.Specific || searchCriteria.HasSpecificSelectionByMeasUuid || searchCriteria.PrimaryMeasurementKeySettings.MasterPart != null)
                    {
                        order = MeasurementViewOrder.None;
                    }

                    measurements.GroupByPrimaryMeasurementKey(primaryMeasKey.Value, order);
                }
                else if (searchCriteria.ShowMeasurementsOfAllParts)
                {
                    measurements.CreateDefaultView(specificMeasKey);
                }
                else
                {
                    measurements.GroupByOrder(specificMeasKey);
                }
            }

            // Reference values are computed after grouping, because they are derived from the
            // grouped collection.
            var calculatedReferenceMeasurementValues = ReferenceMeasurement.CalculateReferenceMeasurementValues(_InspectionPlanService,
                measurements, searchCriteria.PrimaryMeasurementKeySettings?.PrimaryMeasurementKey);

            CalculateMeasurementValues(measurements, searchCriteria, calculatedReferenceMeasurementValues);

            ApplyGrouping(searchCriteria, measurements);
        }

        /// <summary>
        /// Applies per-measurement calculations across every view of the collection: deviations,
        /// calculated characteristics and the aggregated value.
        /// </summary>
        private void CalculateMeasurementValues(MeasurementViewCollection measurements, SearchCriteriaDescription searchCriteria,
                                                MultiDictionary<Guid, double?> calculatedReferenceMeasurementValues)
        {
            // These two flags exclude each other, because both compare the same mode against
            // different values.
            var deviationFromReference = searchCriteria.ShowDeviationsSettings?.ShowDeviationsMode == ShowDeviationsMode.DeviationFromReferenceMeasurement;
            var deviationFromNominal = searchCriteria.ShowDeviationsSettings?.ShowDeviationsMode == ShowDeviationsMode.DeviationFromNominalValue;

            // Null when aggregation is inactive. SetAggregatedMeasuredValue is still called with
            // null for every measurement.
            var aggregateMeasurement = searchCriteria.AggregationMeasurementsSettings.IsActive ? (AggregatedValueSelectionType?)searchCriteria.AggregationMeasurementsSettings.AggregatedValueSelectionType : null;

            foreach (IMeasurementView view in measurements)
            {
                foreach (var meas in view)
                {
                    // The only difference between the two deviation modes is whether
                    // CalculateDeviations runs before or after UpdateCalculatedCharacteristics for
                    // the same measurement, so the order is significant.
                    if (deviationFromReference)
                    {
                        meas.CalculateDeviations(searchCriteria.ShowDeviationsSettings, calculatedReferenceMeasurementValues);
                    }

                    meas.UpdateCalculatedCharacteristics(_MeasurementStore.CalculatedCharacteristics, _InspectionPlanService, view);

                    if (deviationFromNominal)
                    {
                        meas.CalculateDeviations(searchCriteria.ShowDeviationsSettings, calculatedReferenceMeasurementValues);
                    }

                    meas.SetAggregatedMeasuredValue(aggregateMeasurement);
                }
            }
        }

        /// <summary>
        /// Secondary grouping runs only when the group type is Grouped and a key is set. The
        /// configuration decides whether the key is a measurement attribute or a value attribute; a
        /// key that is neither leaves the collection as it was.
        /// </summary>
        private void ApplyGrouping(SearchCriteriaDescription searchCriteria, MeasurementViewCollection measurements)
        {
            if (searchCriteria.Settings.GroupType != MeasurementCriteriaGroupType.Grouped || !searchCriteria.Settings.GroupBy.HasValue)
                return;

            if (ConfigurationExtensions.IsMeasurementKey(_InspectionPlanService.Configuration, searchCriteria.Settings.GroupBy.Value))
            {
                // Date search criteria are passed only for the ByDate strategy and are null
                // otherwise.
                measurements.GroupByMeasurementAttribute(searchCriteria.Settings.GroupBy,
                                                         searchCriteria.Settings.GroupByTimeSpan,
                                                         searchCriteria.SearchStrategy == MeasurementSearchStrategy.ByDate ? searchCriteria.DateSearchCriteria : null,
                                                         MeasurementViewOrder.Attribute);
            }
            else if (ConfigurationExtensions.IsValueKey(_InspectionPlanService.Configuration, searchCriteria.Settings.GroupBy.Value))
            {
                measurements.GroupByMeasurementValueAttribute(searchCriteria.Settings.GroupBy, searchCriteria.Settings.GroupByTimeSpan, true);
            }
        }

        /// <summary>
        /// Fills the context's cache with the selector's measurements, reference measurements and
        /// values, and returns nothing. GetPageDataFromCache later repeats the measurement and
        /// reference lookups with the same filters, so those calls are answered from this cache.
        /// </summary>
        private void GetAndCacheMeasurementValues(IQualityDatabase ds, SearchCriteriaSelector searchCriteriaSelector, PageDataBindingInformation pageDataBindingInformation,
                                                  DataRequestContext context, CancellationToken cancellationToken)
        {
            var searchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return;
            }

            // Get measurements matching the current search criteria
            var pageMeasurements = GetPageMeasurements(ds, searchCriteriaSelector, searchCriteria, pageDataBindingInformation, context, cancellationToken);
            if (pageMeasurements.Length == 0)
            {
                return;
            }

            // Check for reference measurements and get them
            var referenceMeasurements = GetReferenceMeasurements(searchCriteria, ds, context.MeasurementDataCache);

            // Get measurement values for all measurements and characteristics described by the binding information
            CacheMeasurementValues(ds, context.MeasurementDataCache, pageDataBindingInformation, pageMeasurements, referenceMeasurements);
        }

        /// <summary>
        /// Picks a fetch path. The specific strategy or a selection by measurement uuid fetches by
        /// uuid; anything else fetches by criteria over root paths. The specific strategy without a
        /// uuid selection therefore yields an empty array.
        /// </summary>
        private Measurement[] GetPageMeasurements(IQualityDatabase ds, SearchCriteriaSelector searchCriteriaSelector, SearchCriteriaDescription searchCriteria, PageDataBindingInformation pageDataBindingInformation,
                                                  DataRequestContext context, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();

            bool cacheHit;
            Measurement[] measurements;
            if (searchCriteria.SearchStrategy == MeasurementSearchStrategy.Specific || searchCriteria.HasSpecificSelectionByMeasUuid)
            {
                measurements = GetMeasurementsByMeasUuid(searchCriteria, ds, context.MeasurementDataCache, cancellationToken, out cacheHit);
            }
            else
            {
                // May add bindings for other pages to the context's binding cache, so later
                // selectors in the same call reuse them.
                var requestRootPaths = GetRequestRootPaths(searchCriteria, searchCriteriaSelector, pageDataBindingInformation, context.PageDataBindingInfoCache);
                measurements = GetMeasurementsByCriteria(searchCriteria, ds, context.MeasurementDataCache, searchCriteriaSelector, requestRootPaths, cancellationToken, out cacheHit);
            }

            Log.DebugFormat($"Got {measurements.Length} measurements in {stopwatch.ElapsedMilliseconds} ms.{(cacheHit ? " [cache hit]" : "")}");
            return measurements;
        }

        /// <summary>
        /// Merges selectors whose searches would send the same filter, so each distinct filter is
        /// fetched once. Example: three selectors, two of which produce equal filters under
        /// MeasurementSearchCriteriaComparer, give two requests, and the pair's bindings are
        /// unioned. A single entry passes through unchanged and is not resolved. This is a lazy
        /// iterator, so the filters are computed while UpdateMeasurementData enumerates it.
        /// </summary>
        private IEnumerable<(SearchCriteriaSelector, PageDataBindingInformation)> OptimizedDataForRequest(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable)
        {
            if (pageDataBindingInformationTable.Count == 1)
            {
                var (id, pageBinding) = pageDataBindingInformationTable.First();
                yield return (id, pageBinding);
                yield break;
            }

            // Selectors without resulting criteria are skipped by GetMeasurementFilterAttributes,
            // so they never get a request here.
            var dataRequests = GetMeasurementFilterAttributes(pageDataBindingInformationTable).GroupBy(v => v.Item2, v => v.Item1, MeasurementSearchCriteriaComparer.Default);
            foreach (var data in dataRequests)
            {
                // Null bindings in a group are dropped before the union.
                var optimizedPathInformation = PageDataBindingInformation.CreateByUnion(_InspectionPlanService, data.Select(criteria => criteria.Item2).FilterNull());

                // choose an arbitrary selector for new grouping
                var currentId = data.First().Item1;
                yield return (currentId, optimizedPathInformation);
            }
        }

        /// <summary>
        /// Builds the filter for each selector. One fetcher and one logger are shared by all
        /// iterations. The local Handler captures the selector and search handler of its own
        /// iteration, and CreateMeasurementFilterAttributes may call it to resolve searches. A null
        /// binding passes null part uuids.
        /// </summary>
        private IEnumerable<((SearchCriteriaSelector, PageDataBindingInformation), MeasurementFilterAttributes)> GetMeasurementFilterAttributes(IEnumerable<KeyValuePair<SearchCriteriaSelector, PageDataBindingInformation>> pageDataBindingInformationTable)
        {
            var measurementFetcher = new DataServiceMeasurementFetcher(_InspectionPlanService.Connection, _LoginRequestHandler, _QualityDatabaseFactory);
            var searchCriteriaLogger = new ResolvingSearchCriteriaLogger(MeasurementSearchHandler.SearchHandlerLog, _InspectionPlanService);

            foreach (var (selector, pageDataBindingInformation) in pageDataBindingInformationTable)
            {
                var searchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(selector);
                if (searchCriteria == null)
                {
                    continue;
                }

                var searchHandler = new MeasurementSearchHandler(measurementFetcher, _PartUuidFetcher, searchCriteria, searchCriteriaLogger);

                SimpleMeasurement[] Handler(MeasurementFilterAttributes filter, bool forceSearchByPart)
                {
                    return searchHandler.SearchMeasurements(selector, filter, forceSearchByPart);
                }

                var partUuids = pageDataBindingInformation?.AllParentParts.Select(entity => entity.Uuid).ToArray();
                var measurementFilterAttributes = searchCriteria.CreateMeasurementFilterAttributes(_InspectionPlanService.InspectionPlanModel, Handler, partUuids);
                yield return ((selector, pageDataBindingInformation), measurementFilterAttributes);
            }
        }

        /// <summary>
        /// Loads reference measurements by uuid, without measurement attributes, through the
        /// request cache. It returns an empty sequence when no reference measurements are
        /// configured.
        /// </summary>
        private static IEnumerable<Measurement> GetReferenceMeasurements(ISearchCriteriaDescription searchCriteria, IQualityDatabase ds, MeasurementDataCache measDataCache)
        {
            if (searchCriteria.ShowDeviationsSettings == null || !searchCriteria.ShowDeviationsSettings.HasReferenceMeasurements)
            {
                return Enumerable.Empty<Measurement>();
            }

            var stopwatch = Stopwatch.StartNew();
            var filter = new MeasurementFilterAttributes
                         {
                             MeasurementUuids = searchCriteria.ShowDeviationsSettings.ReferenceMeasurements,
                             RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.False),
                         };

            // We need to manually encapsulate the prepare of reference measurements because some of them may
            // not be part of the actual results (eg the reference measurement is from another piece)
            Log.DebugFormat($"Searching for reference measurements by uuid (with {filter.MeasurementUuids.Length} uuids specified)");

            if (!measDataCache.TryGetMeasurementsFromCache(filter, out var cachedMeasurements))
            {
                // On a cache miss the request blocks on the service. The result is then put back
                // into the requested uuid order, and uuids the service did not return are dropped.
                // Example: requested R1, R2, R3 and returned R3, R1 gives R1, R3. ToDictionary
                // throws if the response holds the same uuid twice.
                var measDict = ds.DataServiceRest.GetMeasurements(null, filter).GetAwaiter().GetResult().ToDictionary(k => k.Uuid);
                var measurements = filter.MeasurementUuids.Where(measDict.ContainsKey).Select(uuid => measDict[uuid]).ToArray();
                Log.DebugFormat($"Got {measurements.Length} reference measurements in {stopwatch.ElapsedMilliseconds} ms. [cache miss]");
                return measDataCache.AddMeasurementsToCache(filter, measurements);
            }

            // A cache hit can still hold a null array; it is reported as zero and returned as an
            // empty sequence.
            Log.DebugFormat($"Got {cachedMeasurements?.Length ?? 0} reference measurements in {stopwatch.ElapsedMilliseconds} ms. [cache hit]");
            return cachedMeasurements ?? Enumerable.Empty<Measurement>();
        }

        /// <summary>
        /// Reads values for the page measurements together with the reference measurements, using
        /// one or more requests built by GetValueFetches. It counts the values read for the debug
        /// log.
        /// </summary>
        private void CacheMeasurementValues(IQualityDatabase ds, MeasurementDataCache measDataCache, PageDataBindingInformation dataBindingInformation,
                                            IEnumerable<Measurement> measurements, IEnumerable<Measurement> referenceMeasurements)
        {
            if (dataBindingInformation.AllCharacteristics.Length == 0)
            {
                // If the current page is empty fetching data would fetch all results for all parts
                return;
            }

            var stopwatch = Stopwatch.StartNew();
            var readValues = 0;

            var allMeasurements = measurements.Concat(referenceMeasurements).ToArray();
            foreach (var fetchRequestData in GetValueFetches(dataBindingInformation, allMeasurements))
            {
                readValues += FetchMeasurementValues(ds, measDataCache, fetchRequestData);
            }

            Log.DebugFormat($"Filled measurement value cache with {readValues} measurement values for {dataBindingInformation.AllCharacteristics.Length} paths in {stopwatch.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// Splits value reading into requests. One request is made when the binding has fewer than
        /// two parent parts, or when the number of characteristics exceeds the configured maximum;
        /// in that case no characteristic uuids are sent. Otherwise there is one request per
        /// measured part. Example: with a maximum of 50, 120 characteristics give one request
        /// without characteristic uuids, and 10 characteristics over two parts give one request per
        /// part.
        /// </summary>
        private IEnumerable<FetchValueRequestData> GetValueFetches(PageDataBindingInformation pageDataBindingInformation, Measurement[] allMeasurements)
        {
            var countOfRequestedCharacteristics = pageDataBindingInformation.AllCharacteristics.Length;
            var maximumTargetPathForDataSearch = QdbConfiguration.Configuration.MaximumTargetPathForDataSearch;
            var avoidSearchByCharacteristicUuids = countOfRequestedCharacteristics > maximumTargetPathForDataSearch;

            if (pageDataBindingInformation.AllParentParts.Length < 2 || avoidSearchByCharacteristicUuids)
            {
                var measurementUuids = GetMeasurementsForValueRequest(pageDataBindingInformation, allMeasurements).Select(m => m.Uuid).ToArray();
                var characteristicsUuids = avoidSearchByCharacteristicUuids ? new Guid[0] : pageDataBindingInformation.AllCharacteristicUuids.ToArray();
                // The single-request path yields nothing when no measurement remains after
                // filtering.
                if (measurementUuids.Length > 0)
                {
                    yield return new FetchValueRequestData(measurementUuids, characteristicsUuids, pageDataBindingInformation.CalculatedCharacteristics);
                }
            }
            else
            {
                var measByPart = GetMeasurementsForValueRequest(pageDataBindingInformation, allMeasurements).GroupBy(m => m.PartUuid);
                // Characteristics and calculated characteristics are indexed by the uuid of their
                // parent part, so each measurement group can pick the ones that belong to its own
                // part.
                var partCharacteristics = pageDataBindingInformation.AllCharacteristics.GroupBy(c => _InspectionPlanService.GetParentPart(c)).ToDictionary(g => g.Key.Uuid);
                var partCalculatedCharacteristics = pageDataBindingInformation.CalculatedCharacteristics.GroupBy(c => _InspectionPlanService.GetParentPart(c)).ToDictionary(g => g.Key.Uuid);
                foreach (var measurementGroupPerPart in measByPart)
                {
                    var partUuid = measurementGroupPerPart.Key;
                    var measurementUuids = measurementGroupPerPart.Select(m => m.Uuid).ToArray();
                    // A part with no bound characteristics still gets a request, with empty
                    // characteristic and calculated arrays.
                    var characteristicsUuids = partCharacteristics.TryGetValue(partUuid, out var c) ? c.Select(c => c.Uuid).ToArray() : new Guid[0];
                    var calculatedCharacteristics = partCalculatedCharacteristics.TryGetValue(partUuid, out var cc) ? cc.Select(c => c).ToArray() : new IInspectionPlanEntity[0];

                    yield return new FetchValueRequestData(measurementUuids, characteristicsUuids, calculatedCharacteristics);
                }
            }
        }

        /// <summary>
        /// Executes one value request and writes every returned measurement's characteristics into
        /// the cache. It returns the number of characteristic values read. All measurement
        /// attributes and no value attributes are requested, and aggregation measurements are
        /// included only if the server supports them, which is checked on each call.
        /// </summary>
        private int FetchMeasurementValues(IQualityDatabase ds, MeasurementDataCache measDataCache, FetchValueRequestData fetchRequestData)
        {
            var filter = new MeasurementValueFilterAttributes
                         {
                             MeasurementUuids = fetchRequestData.MeasurementUuids,
                             RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.True),
                             RequestedValueAttributes = new AttributeSelector(AllAttributeSelection.False),
                             AggregationMeasurements = FeatureSwitch.Analyze(_InspectionPlanService.Connection, _QualityDatabaseFactory, _LoginRequestHandler).IsMeasurementAggregationSupported
                                                       ? AggregationMeasurementSelection.All
                                                       : AggregationMeasurementSelection.NonAggregationMeasurements
                         };

            // The characteristic list is copied into the filter only when this request carries
            // calculated characteristics.
            if (fetchRequestData.CalculatedCharacteristics.Length != 0)
            {
                filter.CharacteristicsUuidList = fetchRequestData.CharacteristicsUuids;
            }

            // AutoFetch is switched off so that looking up unknown characteristic uuids below does
            // not fetch from the online model. The finally block restores it even if the request
            // throws.
            var autoFetch = _InspectionPlanService.BaseModel.OnlineModel.AutoFetch;
            _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = false;

            var unknownMeasPartUuids = new HashSet<Guid>();
            var readValues = 0;
            try
            {
            foreach (var measurement in ds.DataServiceRest.GetMeasurementValues(null, filter).GetAwaiter().GetResult())
            {
                // Values go to the cache before the null check, so the cache receives every
                // returned measurement, including those without characteristics.
                measDataCache.AddValuesToCache(measurement.Uuid, measurement.Characteristics);

                if (measurement.Characteristics != null)
                {
                    readValues += measurement.Characteristics.Length;

                    // A part whose measurement references a characteristic that the inspection
                    // plan does not know is remembered for invalidation.
                    if (measurement.Characteristics.Any(dc => _InspectionPlanService.GetEntity(dc.Uuid) == null))
                    {
                        unknownMeasPartUuids.Add(measurement.PartUuid);
                    }
                }

                // Placeholder values are added for calculated characteristics of the measured
                // part.
                if (fetchRequestData.CalculatedCharacteristics.Length != 0)
                {
                    AddCalculatedCharacteristics(measurement.PartUuid, measurement.Uuid, measDataCache, fetchRequestData.CalculatedCharacteristics);
                }
            }

            }
            finally
            {
                _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = autoFetch;
            }
            // Invalidation runs after AutoFetch has been restored.
            unknownMeasPartUuids.ForEach(p => _InspectionPlanService.BaseModel.OnlineModel.InvalidatePart(p));
            return readValues;
        }

        /// <summary>
        /// Keeps a measurement if its part uuid is empty, is one of the binding's parent parts, or
        /// is unknown to the inspection plan. Example: parents P1, measurements on P1, P2 (known)
        /// and P3 (unknown) keep P1 and P3.
        /// </summary>
        private IEnumerable<Measurement> GetMeasurementsForValueRequest(PageDataBindingInformation binding, Measurement[] allMeasurements)
        {
            var parents = binding.AllParentParts.Select(p => p.Uuid).ToArray();
            var autoFetch = _InspectionPlanService.BaseModel.OnlineModel.AutoFetch;
            _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = false;
            // Materialized into a HashSet while AutoFetch is off, so the entity lookups happen
            // before the flag is restored; the lazy Where below reads only this set and the
            // parents.
            var unknownMeasPartUuids = new HashSet<Guid>(allMeasurements.Select(m => m.PartUuid).Distinct().Where(uuid => _InspectionPlanService.GetEntity(uuid) == null));
            _InspectionPlanService.BaseModel.OnlineModel.AutoFetch = autoFetch;

            return allMeasurements.Where(m => m.PartUuid == Guid.Empty || parents.Contains(m.PartUuid) || unknownMeasPartUuids.Contains(m.PartUuid));
        }

        /// <summary>
        /// Null selector throws; a selector without a table yields null.
        /// </summary>
        private MeasurementViewCollection GetAllMeasurementsInternal(SearchCriteriaSelector selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            _MeasurementViewTables.TryGetValue(selector, out var values);
            return values;
        }

        /// <summary>
        /// Builds the value containers for one selector from the request cache, then orders them.
        /// Cancellation is checked after each fetch step and gives an empty result. The ordering
        /// has two steps: a descending first sort order reverses the list, then the ByAttribute
        /// strategy sorts by the attribute condition.
        /// </summary>
        private MeasurementValueContainer[] GetPageDataFromCache(IQualityDatabase ds, SearchCriteriaSelector searchCriteriaSelector, PageDataBindingInformation pageDataBindingInformation,
                                                                 DataRequestContext context, CancellationToken cancellationToken)
        {
            Log.DebugFormat($"Requesting cached measurement data for page {searchCriteriaSelector}");

            // A null binding does not return here, because a null Count does not equal zero.
            if (pageDataBindingInformation?.Count == 0)
            {
                return EmptyMeasurementValueContainers;
            }

            var searchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return EmptyMeasurementValueContainers;
            }

            // Get measurements matching the current search criteria
            var pageMeasurements = GetPageMeasurements(ds, searchCriteriaSelector, searchCriteria, pageDataBindingInformation, context, cancellationToken);
            if (pageMeasurements.Length == 0)
            {
                return EmptyMeasurementValueContainers;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return EmptyMeasurementValueContainers;
            }

            // Check for reference measurements and get them
            var referenceMeasurements = GetReferenceMeasurements(searchCriteria, ds, context.MeasurementDataCache);
            if (cancellationToken.IsCancellationRequested)
            {
                return EmptyMeasurementValueContainers;
            }

            // Get measurement values for all measurements and characteristics described by the binding information
            var measurementValues = GetMeasurementValues(context.MeasurementDataCache, pageDataBindingInformation, pageMeasurements, referenceMeasurements).ToArray();
            // Only the sort order of the converted criteria is used here.
            var sortOrder = searchCriteria.ToMeasurementSearchCriteria(_InspectionPlanService.InspectionPlanModel, null).OrderBy;
            if (sortOrder == null)
            {
                return measurementValues;
            }

            var measurementValuesList = measurementValues.ToList();
            // The reversal covers the whole list, so after it the reference measurements come
            // first.
            if (sortOrder.FirstOrDefault() is Order { Direction: OrderDirection.Desc, Attribute: 4 })
            {
                measurementValuesList.Reverse();
            }

            if (searchCriteria.SearchStrategy == MeasurementSearchStrategy.ByAttribute)
            {
                var condition = searchCriteria.SpecificSelection.SpecificAttributeConditionSearch;
                // Date-time attributes sort by measurement time. Other attributes sort by the
                // position of their value in the condition's value list, with time as the
                // tie-breaker. LINQ OrderBy is stable, so equal entries keep their order from the
                // previous step.
                var comparer = condition.Definition is AttributeDefinition { Type: AttributeType.DateTime } ?
                                   SimpleMeasurementComparer.Default :
                                   (IComparer<MeasurementValueContainer>)new AdvancedMeasurementComparer(condition);
                return measurementValuesList.OrderBy(entry => entry, comparer).ToArray();
            }

            return measurementValuesList.ToArray();
        }

        /// <summary>
        /// Adds a value-less entry for every calculated characteristic of the measured part that
        /// has no cached value yet. An unknown part adds nothing, and entries already cached are
        /// left untouched.
        /// </summary>
        private void AddCalculatedCharacteristics(Guid partUuid, Guid measurementUuid, MeasurementDataCache measDataCache, IInspectionPlanEntity[] calculatedCharacteristics)
        {
            var part = _InspectionPlanService.GetEntity(partUuid);
            if (part == null)
            {
                return;
            }

            // Only calculated characteristics directly under the measured part's path are
            // considered.
            foreach (var characteristic in calculatedCharacteristics.Where(c => c.Path.ParentPartPath == part.Path))
            {
                if (measDataCache.IsCached(measurementUuid, characteristic.Uuid))
                {
                    continue;
                }

                measDataCache.AddValueToCache(measurementUuid, new DataCharacteristic
                                                               {
                                                                   Timestamp = characteristic.Timestamp,
                                                                   Path = characteristic.Path,
                                                                   Uuid = characteristic.Uuid,
                                                                   Version = characteristic.Version,
                                                                   Value = new DataValue()
                                                               });
            }
        }

        /// <summary>
        /// Fetches the selected measurement uuids, taking aggregation measurements only when
        /// aggregation is active. cacheHit is left true both on a cache hit and when nothing is
        /// selected. The result follows the order of the requested uuids, and uuids that were not
        /// returned are dropped.
        /// </summary>
        private static Measurement[] GetMeasurementsByMeasUuid(SearchCriteriaDescription searchCriteria, IQualityDatabase ds, MeasurementDataCache measDataCache,
                                                               CancellationToken cancellationToken, out bool cacheHit)
        {
            cacheHit = true;
            if (!searchCriteria.HasSpecificSelectionByMeasUuid)
            {
                return EmptyMeasurements;
            }

            var filter = new MeasurementFilterAttributes
                         {
                             MeasurementUuids = searchCriteria.SpecificSelection.SpecificMeasUuidSearch,
                             RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.False),
                             AggregationMeasurements = searchCriteria.AggregationMeasurementsSettings.IsActive
                                                       ? AggregationMeasurementSelection.AggregationMeasurements
                                                       : AggregationMeasurementSelection.NonAggregationMeasurements
                         };

            Log.DebugFormat($"Searching for measurements by uuid (with {filter.MeasurementUuids.Length} uuids specified)");

            if (measDataCache.TryGetMeasurementsFromCache(filter, out var cachedMeasurements))
            {
                return cachedMeasurements;
            }

            cacheHit = false;
            var measDict = ds.DataServiceRest.GetMeasurements(null, filter, cancellationToken).GetAwaiter().GetResult().ToDictionary(k => k.Uuid);
            var measurements = filter.MeasurementUuids.Where(measDict.ContainsKey).Select(uuid => measDict[uuid]).ToArray();
            return measDataCache.AddMeasurementsToCache(filter, measurements);
        }

        /// <summary>
        /// Assembly analysis searches over its own configured paths; paths with no entity are
        /// dropped. Any other search uses the parent parts returned by CalculateGlobalParentParts.
        /// </summary>
        private PageDataBindingInformation GetRequestRootPaths(SearchCriteriaDescription searchCriteria, SearchCriteriaSelector searchCriteriaSelector, PageDataBindingInformation pageDataBindingInformation,
                                                               IDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable)
        {
            if (searchCriteria.AssemblyAnalysis != null)
            {
                var entities = searchCriteria.AssemblyAnalysis.Paths.Select(path => _InspectionPlanService.GetEntity(path)).FilterNull().ToArray();
                return PageDataBindingInformation.Create(_InspectionPlanService, entities);
            }

            return CalculateGlobalParentParts(pageDataBindingInformation, _Report, pageDataBindingInformationTable, _SearchCriteriaManager.SearchCriteriaMode, searchCriteriaSelector.AmsID);
        }

        /// <summary>
        /// In per-page mode the current binding is returned as it is. In any other mode the parent
        /// parts of all report pages on the same layer are unioned, while the entities stay those
        /// of the current page. Example: page 1 has parent P1, page 2 has P2, and the current page
        /// has P1; the result has the current page's entities and parents P1 and P2.
        /// </summary>
        private PageDataBindingInformation CalculateGlobalParentParts(PageDataBindingInformation currentPageDataBindingInformation, Report report,
                                                                      IDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationCache,
                                                                      SearchCriteriaMode searchCriteriaMode, AmsID layer)
        {
            if (searchCriteriaMode == SearchCriteriaMode.UsePerPageSearchCriteria)
            {
                return currentPageDataBindingInformation;
            }

            var pageDataBindingInformations = new HashSet<PageDataBindingInformation>();
            foreach (var page in report.Pages)
            {
                var selector = SearchCriteriaSelector.Create(page, layer);
                // Bindings of pages not in the request are computed once and stored in the
                // per-request cache, so later selectors of the same call reuse them.
                if (!pageDataBindingInformationCache.TryGetValue(selector, out var pageDataBindingInformation))
                {
                    pageDataBindingInformation = page.GetPageDataBindingInformationForSpecificLayer(RequestDataMode.Update, layer, false);
                    pageDataBindingInformationCache.Add(selector, pageDataBindingInformation);
                }

                pageDataBindingInformations.Add(pageDataBindingInformation);
            }

            pageDataBindingInformations.Add(currentPageDataBindingInformation);

            // Parent parts are deduplicated by entity identity rather than by reference.
            var parentParts = pageDataBindingInformations.SelectMany(b => b.AllParentParts).Distinct(InspectionPlanEntityEqualityComparer.Default).ToArray();
            return PageDataBindingInformation.CreateWithExplicitParentPartList(_InspectionPlanService, currentPageDataBindingInformation.Entities, parentParts);
        }

        /// <summary>
        /// Searches measurements by filter over the binding's parent parts. It returns empty when
        /// there is no non-null part or when the filter is unrestricted. The LastN strategy without
        /// merge attributes goes through the per-part path; any other search is answered from the
        /// cache or by one blocking request.
        /// </summary>
        private Measurement[] GetMeasurementsByCriteria(SearchCriteriaDescription searchCriteria, IQualityDatabase ds, MeasurementDataCache measDataCache, SearchCriteriaSelector searchCriteriaSelector,
                                                        PageDataBindingInformation pageDataBindingInformation, CancellationToken cancellationToken, out bool cacheHit)
        {
            cacheHit = false;
            var partUuids = pageDataBindingInformation.AllParentParts.FilterNull().Select(entity => entity.Uuid).ToArray();
            if (partUuids.Length == 0)
            {
                return EmptyMeasurements;
            }

            var filter = GetMeasurementFilterAttributes(searchCriteriaSelector, searchCriteria, partUuids);
            // An unrestricted filter yields no measurements instead of sending a request.
            if (filter.IsUnrestricted)
            {
                return EmptyMeasurements;
            }

            if (Log.IsDebugEnabled)
            {
                var parts = string.Join(Environment.NewLine, pageDataBindingInformation.AllParentParts.Select(p => p?.ToString()));
                if (pageDataBindingInformation.AllParentParts.Length > 1)
                {
                    parts = Environment.NewLine + parts;
                }

                Log.DebugFormat(pageDataBindingInformation.AllParentParts.Length == 0
                                    ? "Searching for measurements for root part."
                                    : $"Searching for measurements by path (with {pageDataBindingInformation.AllParentParts.Length} paths specified): {parts}");
            }

            // LastN is fetched part by part and then trimmed by the primary measurement key.
            if (searchCriteria.SearchStrategy == MeasurementSearchStrategy.LastN && filter.MergeAttributes == null)
            {
                return FilterMeasurementsByPrimaryMeasKey(GetMeasurementsByLastNCriteria(filter, ds, measDataCache, out cacheHit), searchCriteria);
            }

            if (measDataCache.TryGetMeasurementsFromCache(filter, out var cachedMeasurements))
            {
                cacheHit = true;
                return cachedMeasurements;
            }

            var measurements = ds.DataServiceRest.GetMeasurements(null, filter, cancellationToken).GetAwaiter().GetResult().ToArray();
            return measDataCache.AddMeasurementsToCache(filter, measurements);
        }

        /// <summary>
        /// Drops the merge master part when merge attributes are set but the master part is not
        /// among the filter's parts. It runs after PartUuids has been set, so the check uses the
        /// final part list.
        /// </summary>
        private static void ValidateFilterMergePart(MeasurementFilterAttributes filter)
        {
            if (!filter.MergeAttributes.IsNullOrEmpty() && filter.MergeMasterPart is { } && !filter.PartUuids.Contains(filter.MergeMasterPart.Value))
            {
                filter.MergeMasterPart = null;
            }
        }

        /// <summary>
        /// Fetches each part separately, with and through the cache of a single-part filter, then
        /// merges the results newest first. The passed filter is changed on each pass and ends up
        /// holding only the last part, which is why the loop iterates a ToArray snapshot. cacheHit
        /// stays true only if every part was a cache hit.
        /// </summary>
        private static List<Measurement> GetMeasurementsByLastNCriteria(MeasurementFilterAttributes measurementCriteria,
                                                                        IQualityDatabase ds, MeasurementDataCache measDataCache, out bool cacheHit)
        {
            cacheHit = true;
            var measurements = new List<Measurement>();
            foreach (var partUuid in measurementCriteria.PartUuids.ToArray())
            {
                measurementCriteria.PartUuids = new[] { partUuid };
                if (!measDataCache.TryGetMeasurementsFromCache(measurementCriteria, out var measurementsPerPart))
                {
                    measurementsPerPart = measDataCache.AddMeasurementsToCache(measurementCriteria,
                                                                               ds.DataServiceRest.GetMeasurements(null, measurementCriteria).GetAwaiter().GetResult().ToArray());
                    cacheHit = false;
                }

                measurements.AddRange(measurementsPerPart!);
            }

            return measurements.OrderByDescending(m => m.Time).ToList();
        }

        /// <summary>
        /// Trims a newest-first list when measurements of all parts are shown and the list is
        /// longer than the last-N count. Without a primary key the first N measurements are kept.
        /// With a key, the first N distinct key values are kept along with every measurement
        /// sharing them. Example: N is 2 and the keys in order are K1, K1, K2, K3: K1 and K2 are
        /// kept, so three measurements remain.
        /// </summary>
        private static Measurement[] FilterMeasurementsByPrimaryMeasKey(IReadOnlyList<Measurement> measList, ISearchCriteriaDescription searchCriteria)
        {
            if (!searchCriteria.ShowMeasurementsOfAllParts || measList.Count <= searchCriteria.LastMeasurements.Count)
            {
                return measList.ToArray();
            }

            var primaryMeasKey = searchCriteria.GetEffectivePrimaryMeasurementKey();
            if (!primaryMeasKey.HasValue)
            {
                return measList.Take(searchCriteria.LastMeasurements.Count).ToArray();
            }

            var primaryKeyValues = new HashSet<object>(measList.Select(m => m[primaryMeasKey.Value]).Distinct().Take(searchCriteria.LastMeasurements.Count));
            return measList.Where(m => primaryKeyValues.Contains(m[primaryMeasKey.Value])).ToArray();
        }

        /// <summary>
        /// Builds the criteria filter for the given parts. A StaticUuidFetcher pins searches made
        /// through Handler to exactly these parts. Measurement attributes and part uuids are then
        /// overwritten on the created filter before the merge master part is checked.
        /// </summary>
        private MeasurementFilterAttributes GetMeasurementFilterAttributes(SearchCriteriaSelector searchCriteriaSelector, SearchCriteriaDescription searchCriteria, Guid[] partUuids)
        {
            var measurementFetcher = new DataServiceMeasurementFetcher(_InspectionPlanService.Connection, _LoginRequestHandler, _QualityDatabaseFactory);

            var searchCriteriaLogger = new ResolvingSearchCriteriaLogger(MeasurementSearchHandler.SearchHandlerLog, _InspectionPlanService);

            IPartUuidFetcher partUuidFetcher = new StaticUuidFetcher(partUuids);
            var measurementSearchHandler = new MeasurementSearchHandler(measurementFetcher, partUuidFetcher, searchCriteria, searchCriteriaLogger);

            var measCritieria = searchCriteria.CreateMeasurementFilterAttributes(_InspectionPlanService.InspectionPlanModel, Handler, partUuids);

            measCritieria.RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.False);
            measCritieria.PartUuids = partUuids;
            ValidateFilterMergePart(measCritieria);

            SimpleMeasurement[] Handler(MeasurementFilterAttributes filter, bool forceSearchByPart)
            {
                return measurementSearchHandler.SearchMeasurements(searchCriteriaSelector, filter, forceSearchByPart);
            }

            return measCritieria;
        }


        #region GetMeasurementValues

        /// <summary>
        /// Reads each measurement's cached values for the binding's characteristic uuids. Page
        /// measurements are added first with the reference flag false, then reference measurements
        /// with the flag true.
        /// </summary>
        private static List<MeasurementValueContainer> GetMeasurementValues(MeasurementDataCache measDataCache, PageDataBindingInformation binding,
                                                                            IReadOnlyCollection<Measurement> measurements, IEnumerable<Measurement> referenceMeasurements)
        {
            var stopwatch = Stopwatch.StartNew();
            var measurementValueContainers = new List<MeasurementValueContainer>();

            var retrievedMeasurementValuesCount = 0;
            foreach (var meas in measurements)
            {
                var measurementValues = measDataCache.GetValuesFromCache(meas.Uuid, binding.AllCharacteristicUuids);
                retrievedMeasurementValuesCount += measurementValues.Length;
                measurementValueContainers.Add(new MeasurementValueContainer(meas, measurementValues, false));
            }

            foreach (var measurement in referenceMeasurements)
            {
                var measurementValues = measDataCache.GetValuesFromCache(measurement.Uuid, binding.AllCharacteristicUuids);
                retrievedMeasurementValuesCount += measurementValues.Length;
                measurementValueContainers.Add(new MeasurementValueContainer(measurement, measurementValues, true));
            }

            Log.DebugFormat($"Got {retrievedMeasurementValuesCount} measurement values for {binding.AllCharacteristics.Length} paths and {measurements.Count} measurements from cache in {stopwatch.ElapsedMilliseconds} ms.");
            return measurementValueContainers;
        }

        /// <summary>
        /// Adds the non-reference containers to the store and rebuilds the selector's table from
        /// them. It uses GetSearchCriteria, as UpdateViewTable does, whereas fetching and grouping
        /// use GetResultingSearchCriteria. Nothing changes if the selector has no criteria.
        /// </summary>
        private void FillMeasurementModel(SearchCriteriaSelector searchCriteriaSelector, PageDataBindingInformation pageDataBindingInformation, IEnumerable<MeasurementValueContainer> measurementValueContainers)
        {
            var searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return;
            }

            var (measurements, referenceMeasurements) = SplitMeasurementValueContainers(measurementValueContainers);

            _MeasurementStore.AddMeasurements(measurements);

            var parentPartsUuids = pageDataBindingInformation.AllParentParts.Select(e => e.Uuid).ToArray();
            var characteristicsUuids = pageDataBindingInformation.AllCharacteristicUuids.ToArray();

            CreateOrUpdateMeasurementViewTable(searchCriteriaSelector, parentPartsUuids, characteristicsUuids, measurements, searchCriteria, referenceMeasurements);
        }

        /// <summary>
        /// Builds a fresh collection and replaces any previous one for the selector. Filtered views
        /// of the selector are not cleared here; the event paths do that through ClearCache.
        /// </summary>
        private void CreateOrUpdateMeasurementViewTable(SearchCriteriaSelector searchCriteriaSelector, Guid[] parentPartUuids, Guid[] characteristicUuids, MeasurementValueContainer[] measurements,
                                                        SearchCriteriaDescription searchCriteria, MeasurementValueContainer[] referenceMeasurements)
        {
            IEnumerable<Guid> uuids;
            // Example: parents [P1], measurements M1 on P1 and M2 on P2 in global mode without
            // show all parts: only M1 is kept.
            if (measurements.Length > 0 && _SearchCriteriaManager.SearchCriteriaMode == SearchCriteriaMode.UseGlobalSearchCriteriaOnly && parentPartUuids.Length > 0 && !searchCriteria.ShowMeasurementsOfAllParts)
            {
                // special depersonalization case: In report context without local definition show only measurements for current part, that might not be the case for calls from other places (eg MVPS)
                uuids = measurements.Where(m => parentPartUuids.Contains(m.Measurement.PartUuid)).Select(m => m.Measurement.Uuid);
            }
            else
            {
                uuids = measurements.Select(m => m.Measurement.Uuid);
            }

            if (_MeasurementStore.HasChanges)
            {
                // Collections with changed measurements must always contain the updated versions, so they have to
                // be regrouped (by re-adding them to the collection) after changes
                var newMeasurements = _MeasurementStore.NewMeasurements.Select(m => m.Uuid);
                uuids = uuids.Concat(newMeasurements);
            }

            var measurementViewCollection = new MeasurementViewCollection(_InspectionPlanService, _MeasurementStore, uuids.ToArray(),
                                                                         characteristicUuids, parentPartUuids, referenceMeasurements, searchCriteria);

            _MeasurementViewTables[searchCriteriaSelector] = measurementViewCollection;
        }

        #endregion

        /// <summary>
        /// Splits containers by their reference flag, keeping their order. Null input gives two
        /// empty arrays.
        /// </summary>
        private static (MeasurementValueContainer[], MeasurementValueContainer[]) SplitMeasurementValueContainers(IEnumerable<MeasurementValueContainer> measurementValueContainers)
        {
            var measurements = new List<MeasurementValueContainer>();
            var referenceMeasurements = new List<MeasurementValueContainer>();

            if (measurementValueContainers != null)
            {
                foreach (var measurementValueContainer in measurementValueContainers)
                {
                    if (measurementValueContainer.IsReferenceMeasurement)
                        referenceMeasurements.Add(measurementValueContainer);
                    else
                        measurements.Add(measurementValueContainer);
                }
            }

            return (measurements.ToArray(), referenceMeasurements.ToArray());
        }

        /// <summary>
        /// Unlike GetAllMeasurementsInternal there is no explicit null check; a null selector
        /// reaches Dictionary.TryGetValue, which throws ArgumentNullException.
        /// </summary>
        private MeasurementViewCollection GetAllMeasurementViewsInternal(SearchCriteriaSelector selector)
        {
            _MeasurementViewTables.TryGetValue(selector, out var values);
            return values;
        }

        /// <summary>
        /// Copied into a mutable dictionary so that CalculateGlobalParentParts can add bindings
        /// without touching the caller's table.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<SearchCriteriaSelector, PageDataBindingInformation> CreatePageDataBindingInformationCache(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable)
        {
            return pageDataBindingInformationTable.ToDictionary(x => x.Key, x => x.Value);
        }

        #endregion

        #region Methods
        /// <summary>
        /// One context, cache and database serve the whole call, and the database is disposed at
        /// the end. Each selector is fetched, read back, stored and grouped in turn; cancellation
        /// stops the loop between selectors. The event is raised even after a cancellation, with
        /// every key of the table and with the binding cache, including bindings added for other
        /// pages.
        /// </summary>
        public void PrepareMeasurementData(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable, CancellationToken cancellationToken)
        {
            var context = new DataRequestContext(_InspectionPlanService, pageDataBindingInformationTable);
            using var ds = _QualityDatabaseFactory.CreateQualityDatabase(_InspectionPlanService.Connection, _LoginRequestHandler);
            foreach (var (selector, pageDataBindingInformation) in pageDataBindingInformationTable.TakeWhile(_ => !cancellationToken.IsCancellationRequested))
            {
                GetAndCacheMeasurementValues(ds, selector, pageDataBindingInformation, context, cancellationToken);

                // Store the measurements in the measurement collection
                var activePageMeasurements = GetPageDataFromCache(ds, selector, pageDataBindingInformation, context, cancellationToken);
                FillMeasurementModel(selector, pageDataBindingInformation, activePageMeasurements);
                GroupMeasurements(selector);
            }

            RaiseMeasurementValuesChanged(RequestDataMode.Prepare, pageDataBindingInformationTable.Keys.ToArray(), context.PageDataBindingInfoCache);
        }

        /// <summary>
        /// Returns without raising the event when there is no connection. The first phase fills the
        /// shared cache with merged requests. The second reads each selector back from that cache
        /// and fills the model, and cancellation stops only that loop. Grouping runs after the
        /// database is disposed and covers every key, including selectors the second loop skipped.
        /// </summary>
        public void UpdateMeasurementData(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable, CancellationToken cancellationToken)
        {
            if (_InspectionPlanService.Connection == null)
                return;

            var context = new DataRequestContext(_InspectionPlanService, pageDataBindingInformationTable);
            using (var ds = _QualityDatabaseFactory.CreateQualityDatabase(_InspectionPlanService.Connection, _LoginRequestHandler))
            {
                foreach (var (selector, pageDataBindingInformation) in OptimizedDataForRequest(pageDataBindingInformationTable))
                {
                    GetAndCacheMeasurementValues(ds, selector, pageDataBindingInformation, context, cancellationToken);
                }

                // These reads hit the cache filled above, because each selector's filter matches
                // the merged request that covered it.
                foreach (var (selector, pageDataBindingInformation) in pageDataBindingInformationTable.TakeWhile(_ => !cancellationToken.IsCancellationRequested))
                {
                    var activePageMeasurements = GetPageDataFromCache(ds, selector, pageDataBindingInformation, context, cancellationToken);
                    FillMeasurementModel(selector, pageDataBindingInformation, activePageMeasurements);
                }
            }

            Log.Info("Grouping measurements...");
            foreach (var key in pageDataBindingInformationTable.Keys)
            {
                GroupMeasurements(key);
            }

            RaiseMeasurementValuesChanged(RequestDataMode.Update, pageDataBindingInformationTable.Keys.ToArray(), context.PageDataBindingInfoCache);
        }

        /// <summary>
        /// Regroups every selector of every affected page after dropping its filtered views, then
        /// reports those selectors. A selector without a table is still reported although
        /// GroupMeasurements did nothing for it. A null page throws.
        /// </summary>
        public void RefreshMeasurementGrouping(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            var pages = GetPagesAffectedByActiveSearchCriterion(page);
            var refreshedSelectors = new List<SearchCriteriaSelector>();
            foreach (var eachPage in pages)
            {
                foreach (var selector in _SearchCriteriaManager.GetAllSearchCriteriaSelectors(eachPage))
                {
                    ClearCache(selector);
                    GroupMeasurements(selector);
                    refreshedSelectors.Add(selector);
                }
            }

            RaiseMeasurementValuesChanged(RequestDataMode.None, refreshedSelectors);
        }

        public IMeasurementViewCollection GetAllMeasurementViews(SearchCriteriaSelector selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            return GetAllMeasurementViewsInternal(selector);
        }

        /// <summary>
        /// Returns a memoized filtered view for this selector, filter list and comparer, creating
        /// it from the base view on first use. A selector without a view table passes null to the
        /// factory. The result is reused until ClearCache or Clear removes it.
        /// </summary>
        public IMeasurementViewCollection GetFilteredMeasurementViews(SearchCriteriaSelector selector, List<IPlotDataFilter> filters, PlotData.Comparer.Measurement.MeasurementComparer comparer)
        {
            var key = new FilteredViewTableKey(selector, filters, comparer);

            if (_FilteredMeasurementViewTables.TryGetValue(key, out var values))
            {
                return values;
            }

            values = FilteredMeasurementViewCollection.Create(GetAllMeasurementViewsInternal(selector), _InspectionPlanService, _SearchCriteriaManager, selector, filters, comparer);
            _FilteredMeasurementViewTables.Add(key, values);

            return values;
        }
        /// <summary>
        /// A snapshot array, so callers can iterate while tables change.
        /// </summary>
        public SearchCriteriaSelector[] MeasurementViewKeys => _MeasurementViewTables.Keys.ToArray();

        public bool HasMeasurementView(SearchCriteriaSelector selector)
        {
            return _MeasurementViewTables.ContainsKey(selector);
        }

        public Measurement GetMeasurement(Guid measurementUuid)
        {
            return _MeasurementStore[measurementUuid];
        }

        /// <summary>
        /// Snapshot copy of the store's contents.
        /// </summary>
        public Measurement[] GetMeasurements()
        {
            return _MeasurementStore.ToArray();
        }

        /// <summary>
        /// The store handler is detached while the store clears, so its change event does not
        /// regroup tables that are about to be dropped. It is reattached before both table
        /// dictionaries are emptied.
        /// </summary>
        public void Clear()
        {
            _MeasurementStore.MeasurementStoreChanged -= MeasurementModelMeasurementStoreChanged;
            _MeasurementStore.Clear();
            _MeasurementStore.MeasurementStoreChanged += MeasurementModelMeasurementStoreChanged;
            _MeasurementViewTables.Clear();
            _FilteredMeasurementViewTables.Clear();
        }

        /// <summary>
        /// Removes every selector of one page from both dictionaries. PageID.Empty is ignored.
        /// </summary>
        public void Clear(PageID pageID)
        {
            if (pageID == PageID.Empty)
            {
                return;
            }

            foreach (var key in _MeasurementViewTables.Keys.Where(k => k.PageID == pageID).ToArray())
            {
                _MeasurementViewTables.Remove(key);
            }

            foreach (var key in _FilteredMeasurementViewTables.Keys.Where(k => k.Id.PageID == pageID).ToArray())
            {
                _FilteredMeasurementViewTables.Remove(key);
            }
        }

        /// <summary>
        /// Removes one page and layer selector from the view tables and drops its filtered views.
        /// PageID.Empty is ignored.
        /// </summary>
        public void Clear(PageID pageID, AmsID amsID)
        {
            if (pageID == PageID.Empty)
            {
                return;
            }

            SearchCriteriaSelector key = SearchCriteriaSelector.Create(pageID, amsID);
            if (_MeasurementViewTables.ContainsKey(key))
            {
                _MeasurementViewTables.Remove(key);
            }
            ClearCache(key);
        }

        #endregion

        #region nested type: AdvancedMeasurementComparer

        /// <summary>
        /// Orders containers by where their attribute value appears in the condition's value list,
        /// falling back to time. Example: with condition values "B", "A", B ranks 0 and A ranks 1,
        /// so a measurement with A sorts after one with B.
        /// </summary>
        private class AdvancedMeasurementComparer : IComparer<MeasurementValueContainer>
        {
            private readonly ushort _Key;
            private readonly Dictionary<string, int> _Table = new Dictionary<string, int>();

            public AdvancedMeasurementComparer(AttributeConditionDescription condition)
            {
                _Key = condition.Definition.Key;

                var i = 0;
                foreach (var v in condition.GetConditionValues())
                {
                    // A repeated condition value keeps the index of its last occurrence.
                    _Table[v] = i;
                    i++;
                }
            }

            #region IComparer<MeasurementValueContainer> Members

            public int Compare(MeasurementValueContainer m1, MeasurementValueContainer m2)
            {
                // A missing measurement or attribute value is compared as an empty string.
                var s1 = "";
                var s2 = "";
                if (m1 != null)
                    if (m1.Measurement[_Key] != null)
                        s1 = Convert.ToString(m1.Measurement[_Key]);
                if (m2 != null)
                    if (m2.Measurement[_Key] != null)
                        s2 = Convert.ToString(m2.Measurement[_Key]);

                // Ranks decide only when both values are in the table and differ; otherwise
                // measurement time decides.
                if (_Table.ContainsKey(s1) && _Table.ContainsKey(s2))
                    if (_Table[s1].CompareTo(_Table[s2]) != 0)
                        return _Table[s1].CompareTo(_Table[s2]);

                return SimpleMeasurementComparer.Default.Compare(m1, m2);
            }

            #endregion
        }

        #endregion

        #region nested type: SimpleMeasurementComparer

        /// <summary>
        /// Orders by measurement time ascending. An entry with a time sorts after one without, and
        /// two entries without a time compare equal.
        /// </summary>
        private class SimpleMeasurementComparer : IComparer<MeasurementValueContainer>
        {
            public static readonly SimpleMeasurementComparer Default = new SimpleMeasurementComparer();

            public int Compare(MeasurementValueContainer m1, MeasurementValueContainer m2)
            {
                var t1 = m1?.Measurement.Time;
                var t2 = m2?.Measurement.Time;
                if (t1.HasValue && t2.HasValue)
                    return t1.Value.CompareTo(t2.Value);

                if (t1.HasValue)
                    return 1;

                return t2.HasValue ? -1 : 0;
            }
        }

        #endregion

        #region nested type: DataRequestContext

        /// <summary>
        /// Per-call state shared by every selector of one Prepare or Update call. The struct holds
        /// references, so copies passed by value share the same cache and binding dictionary.
        /// </summary>
        private readonly struct DataRequestContext
        {
            public readonly MeasurementDataCache MeasurementDataCache;
            public readonly IDictionary<SearchCriteriaSelector, PageDataBindingInformation> PageDataBindingInfoCache;

            public DataRequestContext(IInspectionPlanLookupService inspectionPlanLookupService, IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable)
            {
                MeasurementDataCache = new MeasurementDataCache(inspectionPlanLookupService);
                // The binding table is copied, so bindings added during the call never reach the
                // caller's dictionary.
                PageDataBindingInfoCache = CreatePageDataBindingInformationCache(pageDataBindingInformationTable);
            }
        }

        #endregion

        #region nested type: FetchValueRequestData

        /// <summary>
        /// One value request: the measurements to read, the characteristic uuids to restrict to,
        /// and the calculated characteristics for which placeholders are added.
        /// </summary>
        private readonly struct FetchValueRequestData
        {
            public readonly Guid[] MeasurementUuids;
            public readonly Guid[] CharacteristicsUuids;
            public readonly IInspectionPlanEntity[] CalculatedCharacteristics;

            public FetchValueRequestData(Guid[] measurementUuids, Guid[] characteristicsUuids, IInspectionPlanEntity[] calculatedCharacteristics)
            {
                MeasurementUuids = measurementUuids;
                CharacteristicsUuids = characteristicsUuids;
                CalculatedCharacteristics = calculatedCharacteristics;
            }
        }

        #endregion
    }
}
