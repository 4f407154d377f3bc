/*
 * Loads raw-data files attached to inspection-plan entities, turns them into assets of type TAsset
 * and stores them per page, element and consumer, where GetAssetList reads them back. Update picks
 * the pages to process: a normal page and its loaded generated pages are fetched at once, and
 * unloaded generated pages are flagged in NeedsUpdate for a later call. FetchAssets splits the
 * consumers into inspection-plan requests and measurement requests and builds pull entries that
 * carry target entities and sort indices. PullAssets makes one info request and one data request
 * per batch, reuses cached assets and converts the rest through CreateAssetsFromRawData. The
 * results are filtered, sorted and written into the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData
{
	using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

	/// <summary>
	/// Derived classes supply the conversion from raw data to assets and may override the hooks for
	/// cached assets, missing data and list lookup.
	/// </summary>
	public abstract class RawDataAssetProvider<TAsset> : IRawDataAssetProvider<TAsset> where TAsset : class
	{
		/// <summary>
		/// Shared empty results, returned instead of allocating a new array on each call that finds
		/// nothing.
		/// </summary>
		private static readonly (RawDataInformation, int, GroupedMeasurement)[] EmptyRawDataInformations = new (RawDataInformation, int, GroupedMeasurement)[0];
		private static readonly IMeasurementView[] EmptyMeasurementViews = new IMeasurementView[0];
		private static readonly IReadOnlyList<PulledAsset> EmptyPulledAssets = new PulledAsset[0];

		private readonly ILog _Log;
		/// <summary>
		/// Final asset lists keyed by page/element link ID and consumer; AddAssets fills it,
		/// GetAssetListInternal reads it, and both Remove overloads clear it.
		/// </summary>
		private readonly RawDataAssetTable<TAsset> _Table;
		/// <summary>
		/// Assets already created, keyed by raw-data information, so a file that is referenced
		/// again is not converted a second time.
		/// </summary>
		private readonly RawDataAssetCache<TAsset> _Cache;
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IDataBindingService _DataBindingService;
		private readonly IMeasurementService _MeasurementService;
		private readonly IRawDataService _RawDataService;

		protected RawDataAssetProvider(IInspectionPlanLookupService inspectionPlanLookupService,
		                               IDataBindingService dataBindingService,
		                               IMeasurementService measurementService,
		                               IRawDataService service,
		                               RawDataAssetTable<TAsset> table,
		                               RawDataAssetCache<TAsset> cache)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_RawDataService = service ?? throw new ArgumentNullException(nameof(service));

			_Table = table ?? throw new ArgumentNullException(nameof(table));
			_Cache = cache ?? throw new ArgumentNullException(nameof(cache));
			// GetType() returns the runtime type, so the logger is named after the concrete
			// derived provider.
			_Log = LogManager.GetLogger(GetType().Name);
		}


		/// <summary>
		/// A true entry means a generated page was not loaded when its parent page was updated; the
		/// next Update of that page fetches it and resets the entry to false.
		/// </summary>
		public IDictionary<GeneratedPage, bool> NeedsUpdate { get; } = new Dictionary<GeneratedPage, bool>();


		/// <summary>
		/// Used to find the part that a data-bound entity belongs to, so measurements can be
		/// matched by part UUID.
		/// </summary>
		private static PathInformation GetParentPartPath(PathInformation path)
		{
			// Parts are returned as they are, and every other entity is mapped to its
			// parent part path.
			return path.Type != InspectionPlanEntity.Part ? path.ParentPartPath : path;
		}

		/// <summary>
		/// AllFetchedMeasurements yields every fetched view, with a null result turned into an
		/// empty one; LastMeasurement yields at most the current view; any other source type yields
		/// nothing.
		/// </summary>
		private IEnumerable<IMeasurementView> GetMeasurements(IDataBindingSource dataBindingSource, DataSourceType dataSourceType)
		{
			if (dataSourceType == DataSourceType.AllFetchedMeasurements)
				return _MeasurementService.GetMeasurements(dataBindingSource) ?? (IEnumerable<IMeasurementView>)EmptyMeasurementViews;
			if (dataSourceType == DataSourceType.LastMeasurement)
			{
				IMeasurementView view = _MeasurementService.GetCurrentMeasurement(dataBindingSource);
				if (view != null)
					return new[] {view};
			}

			return EmptyMeasurementViews;
		}

		/// <summary>
		/// Builds one pull entry per element that has a page and at least one matching measurement,
		/// with a separate target entity for each combination of entity and measurement.
		/// </summary>
		private List<AssetPullEntry> CreateAssetPullEntriesForMeasurements(IEnumerable<AssetFetchEntry> fetchEntries)
		{
			var list = new List<AssetPullEntry>();
			foreach (AssetFetchEntry fetchEntry in fetchEntries)
			{
				Guid partUuid;

				RawDataAssetConsumerOptions<TAsset> options = fetchEntry.Options;
				Element.Element element = fetchEntry.Element;
				if (fetchEntry.Element.Page == null)
					continue;

				// Only the first data-bound entity decides the part; with no bound entities
				// FirstOrDefault gives Guid.Empty.
				partUuid = _DataBindingService.GetEntities(element, false)
				                              .Select(e => _InspectionPlanLookupService.GetEntity(GetParentPartPath(e.Path)).Uuid)
				                              .FirstOrDefault();

				// The views are reversed before the indices are handed out, so the last view gets
				// sort index 0; for views A, B, C the order becomes C=0, B=1, A=2. From each view
				// only the first measurement of the part with a non-empty UUID is kept.
				GroupedMeasurement[] measurements = GetMeasurements(element, options.MeasurementDataSourceType)
				                                    .Reverse()
				                                    .Select(view => view.Measurements.FirstOrDefault(m => m.PartUUID == partUuid && m.UUID != Guid.Empty))
				                                    .FilterNull()
				                                    .ToArray();
				if (measurements.Length == 0)
					continue;

				IInspectionPlanEntity[] entities = GetMatchingEntities(element, options.Source);

				var rawDataTargetEntities = new List<(RawDataTargetEntity, int, GroupedMeasurement)>();
				var sortIndex = 0;
				// Every target entity built for one measurement shares that measurement's sort
				// index; two entities and two measurements give four targets with indices 0, 0, 1,
				// 1.
				foreach (GroupedMeasurement measurement in measurements)
				{
					RawDataTargetEntity[] targetEntities
						= entities.Select(e => RawDataHelper.GetRawDataTargetEntity(e, measurement.UUID))
						          .ToArray();
					// Copied so the lambda captures this iteration's values rather than the
					// counter that is incremented below.
					int currentSortIndex = sortIndex;
					GroupedMeasurement currentMeasurement = measurement;
					rawDataTargetEntities.AddRange(targetEntities.Select(t => (t, currentSortIndex, currentMeasurement)));
					sortIndex++;
				}
				var pullEntry = new RawDataPullEntry(element, rawDataTargetEntities.ToArray(), options);
				list.Add(new AssetPullEntry(pullEntry, fetchEntry, entities, true));
			}

			return list;
		}

		private IEnumerable<AssetResultEntry> CreateAssetResultEntries(IReadOnlyList<AssetPullEntry> pullEntries)
		{
			IEnumerable<PulledAsset>[] pulledAssets = PullAssets(pullEntries.Select(p => p.PullEntry).ToArray());
			return pullEntries.Select((pulledAsset, index) => pullEntries[index].ToResultEntry(pulledAssets[index]));
		}

		/// <summary>
		/// Inspection-plan targets carry no measurement and all share sort index 0, so their order
		/// comes from the entity order in ToResultEntry.
		/// </summary>
		private List<AssetPullEntry> CreateAssetPullEntriesForInspectionPlan(IEnumerable<AssetFetchEntry> fetchEntries)
		{
			var list = new List<AssetPullEntry>();
			foreach (AssetFetchEntry fetchEntry in fetchEntries)
			{
				RawDataAssetConsumerOptions<TAsset> options = fetchEntry.Options;
				Element.Element element = fetchEntry.Element;
				if (fetchEntry.Element.Page == null)
					continue;

				IInspectionPlanEntity[] entities = GetMatchingEntities(element, options.Source);
				(RawDataTargetEntity, int)[] rawDataTargetEntities = entities.Select(t => (RawDataHelper.GetRawDataTargetEntity(t), 0))
				                                                             .ToArray();

				var pullEntry = new RawDataPullEntry(element, rawDataTargetEntities, options);
				list.Add(new AssetPullEntry(pullEntry, fetchEntry, entities, true));
			}

			return list;
		}

		/// <summary>
		/// Called whenever assets come from the cache instead of a fresh conversion, so a derived
		/// class can adapt them to the current measurement; by default they are returned unchanged.
		/// </summary>
		protected virtual IEnumerable<TAsset> UpdateCachedRawData(RawDataInformation information,
		                                                          GroupedMeasurement measurement,
		                                                          IEnumerable<TAsset> assets)
		{
			return assets;
		}

		/// <summary>
		/// Collects the data-bound entities and the parts named by the data binding, with nulls
		/// removed. The requested source flags then decide what is kept: parent parts for Part or
		/// Measurement, characteristics for Characteristic or Value. With Part|Value and one bound
		/// characteristic, both its parent part and the characteristic are returned.
		/// </summary>
		private IInspectionPlanEntity[] GetMatchingEntities(IDataBindingSource dataBindingSource,
		                                                    RawDataSourceType rawDataSource)
		{
			IInspectionPlanEntity[] selectedEntities = _DataBindingService.GetEntities(dataBindingSource, true)
			                                                              .Union(dataBindingSource.GetPartPathsFromDataBinding().Select(_InspectionPlanLookupService.GetEntity))
			                                                              .FilterNull()
			                                                              .Distinct().ToArray();

			var matchingEntities = new List<IInspectionPlanEntity>();

			if (rawDataSource.Has(RawDataSourceType.Part) || rawDataSource.Has(RawDataSourceType.Measurement))
			{
				matchingEntities.AddRange(_InspectionPlanLookupService.GetParentParts(selectedEntities));
			}

			if (rawDataSource.Has(RawDataSourceType.Characteristic) || rawDataSource.Has(RawDataSourceType.Value))
			{
				matchingEntities.AddRange(selectedEntities.Where(s => s.IsCharacteristic()));
			}

			// Parts come before characteristics, and Distinct keeps the first occurrence;
			// ToResultEntry uses this order as the entity order when sorting.
			return matchingEntities.Distinct(InspectionPlanEntityEqualityComparer.Default).ToArray();
		}

		private void FetchAssets(Page page,
		                         RequestDataMode requestDataMode,
		                         IReadOnlyList<(Element.Element element, SystemVar[] variables)> assetElements)
		{
			IReadOnlyList<(Element.Element element, IRawDataAssetConsumer<TAsset>[] consumers)> pageConsumers
				= GetConsumersForPage(requestDataMode, assetElements);
			if (pageConsumers.Count == 0)
				return;

			// Counts every consumer request across all elements of the page.
			_Log.Debug($"Found {pageConsumers.Sum(c => c.consumers.Length)} asset requests for {pageConsumers.Count} elements on page {page.PageIndex}.");

			// With the null-conditional chain the using may receive null, which C# allows; in that
			// case no virtual page is set.
			using (page.Report?.MasterPage?.SetVirtualPage(page))
			{
				// A consumer whose source has bits in both groups, for example Part|Measurement,
				// appears in both arrays and is pulled once per group.
				AssetFetchEntry[] inspectionPlanFetchEntries = pageConsumers.Select(consumers => (consumers.element, consumers: consumers.consumers.Where(c => ContainsSourceType(c, RawDataSourceType.Part | RawDataSourceType.Characteristic))))
				                                                            .SelectMany(consumers => consumers.consumers.Select(c => new AssetFetchEntry(consumers.element, c, c.GetOptions())))
				                                                            .ToArray();
				AssetFetchEntry[] measurementFetchEntries = pageConsumers.Select(consumers => (consumers.element, consumers: consumers.consumers.Where(c => ContainsSourceType(c, RawDataSourceType.Measurement | RawDataSourceType.Value))))
				                                                         .SelectMany(consumers => consumers.consumers.Select(c => new AssetFetchEntry(consumers.element, c, c.GetOptions())))
				                                                         .ToArray();

				// inspection plan pulling
				if (inspectionPlanFetchEntries.Length > 0)
				{
					List<AssetPullEntry> entries = CreateAssetPullEntriesForInspectionPlan(inspectionPlanFetchEntries);

					IEnumerable<AssetResultEntry> assets = CreateAssetResultEntries(entries)
					                                       .Select(asset => asset.GetFilteredAssets());
					AddAssets(assets);
				}

				// measurement pulling
				if (measurementFetchEntries.Length > 0)
				{
					List<AssetPullEntry> entries = CreateAssetPullEntriesForMeasurements(measurementFetchEntries);

					IEnumerable<AssetResultEntry> assets = CreateAssetResultEntries(entries)
					                                       .Select(asset => asset.GetFilteredAssets());
					AddAssets(assets);
				}
			}
		}

		/// <summary>
		/// Each result is stored under the element's page ID and element ID, sorted by the
		/// consumer's options before it is stored.
		/// </summary>
		private void AddAssets(IEnumerable<AssetResultEntry> assets)
		{
			foreach (AssetResultEntry asset in assets)
			{
				var linkId = new CompoundLinkID(asset.Element.Page.ID, asset.Element.ID);
				_Table.Add(linkId, asset.Consumer, asset.SortedAssets());
			}
		}

		/// <summary>
		/// True when the consumer's source shares at least one flag with type; a consumer without
		/// options never matches.
		/// </summary>
		private static bool ContainsSourceType(IRawDataAssetConsumer<TAsset> consumer, RawDataSourceType type)
		{
			RawDataAssetConsumerOptions<TAsset> options = consumer.GetOptions();
			return options != null && (options.Source & type) != 0;
		}

		/// <summary>
		/// An element that is itself an asset consumer for this mode is used alone, and its
		/// variables are not examined. Otherwise its matching variables become the consumers, and
		/// an element without any is left out.
		/// </summary>
		private IReadOnlyList<(Element.Element element, IRawDataAssetConsumer<TAsset>[] consumers)> GetConsumersForPage(
			RequestDataMode requestDataMode, IReadOnlyList<(Element.Element element, SystemVar[] variables)> assetElements)
		{
			var assetConsumers
				= new List<(Element.Element element, IRawDataAssetConsumer<TAsset>[] consumers)>();
			foreach ((Element.Element element, SystemVar[] variables) in assetElements)
			{
				if (IsAssetElement(element, requestDataMode))
				{
					assetConsumers.Add((element, new[] {(IRawDataAssetConsumer<TAsset>) element}));
					continue;
				}

				// The cast cannot fail: IsAssetVariable only returns true when the variable
				// implements the consumer interface.
				var elementConsumers = variables
				                       .Where(variable => IsAssetVariable(variable, requestDataMode))
				                       .Cast<IRawDataAssetConsumer<TAsset>>()
				                       .ToArray();
				if (elementConsumers.Length > 0)
					assetConsumers.Add((element, elementConsumers));
			}

			return assetConsumers;
		}

		/// <summary>
		/// Batches all entries: the distinct target entities of every entry go into one info
		/// request, the uncached infos into one data request, and the results are then split per
		/// entry in the original order. The async calls are awaited by blocking the calling thread.
		/// </summary>
		private IEnumerable<PulledAsset>[] PullAssets(RawDataPullEntry[] pullEntries)
		{
			RawDataTargetEntity[] sortedRawDataTargetEntities = pullEntries.SelectMany(p => p.RawDataTargetEntities)
			                                                               .Select(p => p.Key)
			                                                               .Distinct(RawDataTargetEntityComparer.Default)
			                                                               .ToArray();
			Dictionary<RawDataTargetEntity, RawDataInformation[]> allRawDataInfos
				= _RawDataService.GetRawDataInfo(sortedRawDataTargetEntities, System.Threading.CancellationToken.None)
				                 .ConfigureAwait(false)
				                 .GetAwaiter()
				                 .GetResult()
				                 .GroupBy(k => k.Target, RawDataTargetEntityComparer.Default)
				                 .ToDictionary(k => k.Key, v => v.ToArray(), RawDataTargetEntityComparer.Default);

			// The set compares with RawDataInformationComparer, so a file referenced by several
			// entries is requested only once.
			var rawDataInfosToFetch = new HashSet<RawDataInformation>(RawDataInformationComparer.Default);
			var alreadyFetchedRawDataInformation
				= new Dictionary<RawDataInformation, IReadOnlyList<TAsset>>();
			CheckForCachedRawData(pullEntries, allRawDataInfos, rawDataInfosToFetch, alreadyFetchedRawDataInformation);

			// Each returned RawData is cast to RawDataInformation to serve as its own key, which
			// lets PullAssets find it from the infos gathered earlier.
			Dictionary<RawDataInformation, RawData> fetchedRawData
				= _RawDataService.GetRawData(rawDataInfosToFetch.ToArray(), System.Threading.CancellationToken.None)
				                 .ConfigureAwait(false)
				                 .GetAwaiter()
				                 .GetResult()
				                 .ToDictionary(r => (RawDataInformation) r, RawDataInformationComparer.Default);

			return pullEntries.Select(p => PullAssets(p, allRawDataInfos, alreadyFetchedRawDataInformation, fetchedRawData))
			                  .ToArray();
		}

		/// <summary>
		/// Cached assets are adopted first, then fetched files are converted. ProvideMissingRawData
		/// is called only when the entry has target entities but produced no asset, either because
		/// no info matched or because the service returned none of the needed files.
		/// </summary>
		private IEnumerable<PulledAsset> PullAssets(RawDataPullEntry pullEntry,
		                                            IReadOnlyDictionary<RawDataTargetEntity, RawDataInformation[]> allRawDataInfos,
		                                            IReadOnlyDictionary<RawDataInformation, IReadOnlyList<TAsset>> alreadyFetchedRawDataInformation,
		                                            Dictionary<RawDataInformation, RawData> fetchedRawData)
		{
			if (pullEntry.RawDataTargetEntities.Count == 0)
				return EmptyPulledAssets;

			IReadOnlyList<(RawDataInformation, int, GroupedMeasurement)> rawDataInformation
				= GetRawDataInformation(pullEntry, allRawDataInfos);
			if (rawDataInformation.Count > 0)
			{
				var fetchedAssets = new List<PulledAsset>(rawDataInformation.Count);
				PulledAsset[] adoptedPulledAssets
					= rawDataInformation.Where(i => alreadyFetchedRawDataInformation.ContainsKey(i.Item1))
					                    .Select(i => new PulledAsset(i.Item1,
					                                                 UpdateCachedRawData(i.Item1,
					                                                                     i.Item3,
					                                                                     alreadyFetchedRawDataInformation[
						                                                                     i.Item1])
					                                                 .ToList(),
					                                                 i.Item2))
					                    .ToArray();
				fetchedAssets.AddRange(adoptedPulledAssets);

				(RawData rawData, int sortIndex, GroupedMeasurement measurement)[] loadedRawDatas
					= rawDataInformation.Where(i => !alreadyFetchedRawDataInformation.ContainsKey(i.Item1))
					                    .Select(info => GetRawData(fetchedRawData, info))
					                    .Where(r => r.rawData != null)
					                    .ToArray();
				// A file that two entries both need is converted by the first entry; the second
				// entry then hits the cache here and reuses those assets.
				foreach ((RawData rawData, int sortIndex, GroupedMeasurement measurement) in loadedRawDatas)
				{
					var information = new RawDataInformation(rawData);
					IReadOnlyList<TAsset> cachedRawData;
					if (_Cache.TryGetCachedItems(rawData, out cachedRawData))
					{
						List<TAsset> updatedRawData = UpdateCachedRawData(information, measurement, cachedRawData)
							.ToList();
						fetchedAssets.Add(new PulledAsset(information, updatedRawData, sortIndex));
						continue;
					}

					IReadOnlyCollection<TAsset> rawDataAssets
						= CreateAssetsFromRawData(rawData, measurement);
					fetchedAssets.Add(new PulledAsset(information, rawDataAssets, sortIndex));
					// The unmodified conversion result is cached, so later reuses pass through
					// UpdateCachedRawData again.
					_Cache.CacheItems(information, rawDataAssets);
				}

				if (fetchedAssets.Count > 0)
					return fetchedAssets;
			}

			PulledAsset? asset = ProvideMissingRawData(pullEntry.Element,
			                                           pullEntry.Options);
			if (asset == null)
				return EmptyPulledAssets;
			return new[] {asset.Value};
		}

		/// <summary>
		/// Sorts each matching info of every entry into one of two groups: cache hits go to
		/// alreadyFetchedRawDataInformation, the rest go into rawDataInfosToFetch. An info that is
		/// already queued is skipped.
		/// </summary>
		private void CheckForCachedRawData(IEnumerable<RawDataPullEntry> pullEntries,
		                                   Dictionary<RawDataTargetEntity, RawDataInformation[]> allRawDataInfos,
		                                   HashSet<RawDataInformation> rawDataInfosToFetch,
		                                   Dictionary<RawDataInformation, IReadOnlyList<TAsset>> alreadyFetchedRawDataInformation)
		{
			foreach (RawDataPullEntry pullEntry in pullEntries)
			{
				foreach ((RawDataInformation info, int _, GroupedMeasurement _) in
					GetRawDataInformation(pullEntry, allRawDataInfos))
				{
					RawDataInformation rawDataInfo = info;
					if (rawDataInfosToFetch.Contains(rawDataInfo))
						continue;

					if (_Cache.TryGetCachedItems(rawDataInfo, out IReadOnlyList<TAsset> assets))
					{
						alreadyFetchedRawDataInformation[rawDataInfo] = assets;
					}
					else
					{
						rawDataInfosToFetch.Add(rawDataInfo);
					}
				}
			}
		}

		/// <summary>
		/// The sort index and measurement are kept even when the service returned no data for the
		/// info; the caller filters out the null entries.
		/// </summary>
		private static (RawData rawData, int sortIndex, GroupedMeasurement measurement) GetRawData(Dictionary<RawDataInformation, RawData> fetchedRawData, (RawDataInformation, int sortIndex, GroupedMeasurement measurement) info)
		{
			if (!fetchedRawData.TryGetValue(info.Item1, out RawData rawData))
				return (null, info.sortIndex, info.measurement);
			return (rawData, info.sortIndex, info.measurement);
		}

		/// <summary>
		/// For each target that has infos, keeps those whose file name, MIME type and entity type
		/// match the consumer options; each kept info carries the target's sort index and
		/// measurement. Targets without infos add nothing.
		/// </summary>
		private static IReadOnlyList<(RawDataInformation, int sortIndex, GroupedMeasurement measurement)>
			GetRawDataInformation(RawDataPullEntry pullEntry,
			                      IReadOnlyDictionary<RawDataTargetEntity, RawDataInformation[]> allRawDataInfos)
		{
			if (pullEntry.RawDataTargetEntities.Count == 0 || allRawDataInfos.Count == 0)
				return EmptyRawDataInformations;

			var targets = new List<(RawDataInformation, int, GroupedMeasurement)>();
			foreach ((RawDataTargetEntity target, (int sortIndex, GroupedMeasurement measurement)) in pullEntry
				.RawDataTargetEntities)
			{
				if (allRawDataInfos.TryGetValue(target, out RawDataInformation[] rawDataInformations))
				{
					IEnumerable<(RawDataInformation, int, GroupedMeasurement)> targetInformations
						= rawDataInformations.Where(info => pullEntry.Options.Matches(info.FileName, info.MimeType) &&
						                                    pullEntry.Options.Matches(info.Target.Entity))
						                     .Select(m => (m, sortIndex, measurement));
					targets.AddRange(targetInformations);
				}
			}

			return targets;
		}

		/// <summary>
		/// Fallback for an entry that produced no assets; the default null leads to an empty
		/// result.
		/// </summary>
		protected virtual PulledAsset? ProvideMissingRawData(Element.Element element,
		                                                     RawDataAssetConsumerOptions<TAsset> options)
		{
			return null;
		}

		/// <summary>
		/// Called once for each file that is not yet cached; the result is stored in the cache
		/// under that file's information.
		/// </summary>
		protected abstract IReadOnlyCollection<TAsset> CreateAssetsFromRawData(RawData data, GroupedMeasurement measurement);

		/// <summary>
		/// Returns an empty list when the element has no page or there is no consumer, without
		/// reading the table.
		/// </summary>
		protected virtual IReadOnlyList<TAsset> GetAssetListInternal(Element.Element element, IRawDataAssetConsumer<TAsset> consumer)
		{
			if (element.Page == null || consumer == null)
				return new TAsset[0];

			return _Table.GetItemList(CompoundLinkID.Create(element), consumer);
		}

		public void Update(Page page,
		                   RequestDataMode requestDataMode,
		                   IReadOnlyList<(Element.Element element, SystemVar[] variables)> assetElements)
		{
			var sw = Stopwatch.StartNew();
			if (page is GeneratedPage generatedPage)
			{
				// A generated page is fetched only when a parent update has flagged it; in every
				// case its flag ends up false, so repeated calls do not fetch it again.
				if (NeedsUpdate.TryGetValue(generatedPage, out bool needsUpdate) && needsUpdate)
				{
					FetchAssets(generatedPage, requestDataMode, assetElements);
				}

				NeedsUpdate[generatedPage] = false;
			}
			else
			{
				// Generated child pages are fetched with the same assetElements list as their
				// parent page.
				FetchAssets(page, requestDataMode, assetElements);

				foreach (GeneratedPage generatedChildPage in page.Report.PageGenerator.GetGeneratedPages(page))
				{
					if (generatedChildPage.IsLoaded)
					{
						FetchAssets(generatedChildPage, requestDataMode, assetElements);
					}
					else
					{
						NeedsUpdate[generatedChildPage] = true;
					}
				}
			}

			_Log.Info($"Fetching assets done in {sw.ElapsedMilliseconds} ms.");
		}

		/// <summary>
		/// Uses the element itself as the consumer; an element that does not implement the consumer
		/// interface gets an empty list.
		/// </summary>
		public IReadOnlyList<TAsset> GetAssetList(Element.Element element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			return GetAssetListInternal(element, element as IRawDataAssetConsumer<TAsset>);
		}

		public IReadOnlyList<TAsset> GetAssetList(Element.Element element, IRawDataAssetConsumer<TAsset> consumer)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			return GetAssetListInternal(element, consumer);
		}

		/// <summary>
		/// Clears the table entries of the page and of all its generated pages; Distinct removes
		/// the page ID if the page is also in its own generated list.
		/// </summary>
		public void Remove(Page page)
		{
			if (page == null)
			{
				return;
			}

			var pageIds = page.Report.PageGenerator.GetGeneratedPages(page)
			                  .Append(page)
			                  .Select(p => p.ID)
			                  .Distinct()
			                  .ToList();
			_Table.Remove(pageIds);
		}

		public void Remove(Element.Element elem)
		{
			if (elem != null)
			{
				_Table.Remove(CompoundLinkID.Create(elem));
			}
		}

		/// <summary>
		/// True only when the element is a consumer with options whose RequestMode shares at least
		/// one flag with requestDataMode.
		/// </summary>
		public bool IsAssetElement(Element.Element element, RequestDataMode requestDataMode)
		{
			var consumer = element as IRawDataAssetConsumer<TAsset>;
			RawDataAssetConsumerOptions<TAsset> options = consumer?.GetOptions();

			return options != null && (options.RequestMode & requestDataMode) > 0;
		}

		public bool IsAssetVariable(SystemVar variable, RequestDataMode requestDataMode)
		{
			var consumer = variable as IRawDataAssetConsumer<TAsset>;
			RawDataAssetConsumerOptions<TAsset> options = consumer?.GetOptions();

			return options != null && (options.RequestMode & requestDataMode) > 0;
		}

		/// <summary>
		/// Pairs an element with one consumer and the options read from it once, so later steps do
		/// not call GetOptions again.
		/// </summary>
		protected struct AssetFetchEntry
		{
			public AssetFetchEntry(Element.Element element, IRawDataAssetConsumer<TAsset> consumer, RawDataAssetConsumerOptions<TAsset> options)
			{
				Element = element;
				Consumer = consumer;
				Options = options;
			}

			public Element.Element Element { get; }
			public IRawDataAssetConsumer<TAsset> Consumer { get; }
			public RawDataAssetConsumerOptions<TAsset> Options { get; }
		}

		protected struct AssetResultEntry
		{
			private static readonly TAsset[] EmptyAssets = new TAsset[0];

			private readonly ICollection<TAsset> _Assets;

			public AssetResultEntry(Element.Element element, IRawDataAssetConsumer<TAsset> consumer, RawDataAssetConsumerOptions<TAsset> options, ICollection<TAsset> assets)
			{
				Element = element;
				Consumer = consumer;
				Options = options;
				_Assets = assets;
			}

			public Element.Element Element { get; }
			public IRawDataAssetConsumer<TAsset> Consumer { get; }
			public RawDataAssetConsumerOptions<TAsset> Options { get; }

			/// <summary>
			/// If every asset is null, or there are none, the result is empty. Otherwise the filter
			/// runs before the limit, so Limit 3 keeps the first three assets that pass the filter.
			/// Without filter or limit the entry is returned as it is.
			/// </summary>
			public AssetResultEntry GetFilteredAssets()
			{
				RawDataAssetConsumerOptions<TAsset> options = Options;
				if (_Assets.All(asset => asset == null))
				{
					return new AssetResultEntry(Element, Consumer, options, EmptyAssets);
				}

				if (options.Filter == null && options.Limit == null)
				{
					return this;
				}

				ICollection<TAsset> result = _Assets;

				if (options.Filter != null)
				{
					result = result.Where(a => options.Filter(a)).ToArray();
				}

				if (options.Limit != null)
				{
					result = result.Take(options.Limit.Value).ToArray();
				}

				return new AssetResultEntry(Element, Consumer, options, result);
			}

			/// <summary>
			/// With a sorting key the assets are ordered by it, descending only for
			/// ListSortDirection.Descending. Without a key the pulled order is kept or reversed.
			/// </summary>
			public ICollection<TAsset> SortedAssets()
			{
				Func<TAsset, IComparable> sorting = Options.Sorting;
				if (sorting != null)
				{
					return Options.SortDirection != ListSortDirection.Descending
						       ? _Assets.OrderBy(sorting).ToArray()
						       : _Assets.OrderByDescending(sorting).ToArray();
				}

				return Options.SortDirection != ListSortDirection.Descending ? _Assets : _Assets.Reverse().ToArray();
			}
		}

		private struct RawDataPullEntry
		{
			public RawDataPullEntry(Element.Element element, (RawDataTargetEntity target, int sortIndex)[] rawDataTargetEntities,
			                        RawDataAssetConsumerOptions<TAsset> options)
			{
				if (rawDataTargetEntities == null) throw new ArgumentNullException(nameof(rawDataTargetEntities));
				Element = element ?? throw new ArgumentNullException(nameof(element));
				// Inspection-plan targets have no measurement, so null is stored. ToDictionary
				// requires each target to appear only once.
				RawDataTargetEntities = rawDataTargetEntities.ToDictionary(k => k.target, v => (v.sortIndex, (GroupedMeasurement) null));
				Options = options ?? throw new ArgumentNullException(nameof(options));
			}

			public RawDataPullEntry(Element.Element element, (RawDataTargetEntity target, int sortIndex, GroupedMeasurement measurement)[] rawDataTargetEntities, RawDataAssetConsumerOptions<TAsset> options)
			{
				if (rawDataTargetEntities == null) throw new ArgumentNullException(nameof(rawDataTargetEntities));
				Element = element ?? throw new ArgumentNullException(nameof(element));
				RawDataTargetEntities = rawDataTargetEntities.ToDictionary(k => k.target, v => (v.sortIndex, v.measurement));
				Options = options ?? throw new ArgumentNullException(nameof(options));
			}

			public Element.Element Element { get; }

			public IDictionary<RawDataTargetEntity, (int sortIndex, GroupedMeasurement measurement)> RawDataTargetEntities { get; }

			public RawDataAssetConsumerOptions<TAsset> Options { get; }
		}

		/// <summary>
		/// Links a pull entry back to its fetch entry and the matched entities, whose order decides
		/// how the pulled assets are sorted.
		/// </summary>
		private struct AssetPullEntry
		{
			private static readonly IInspectionPlanEntity[] EmptyEntities = new IInspectionPlanEntity[0];
			private readonly bool _SortAssets;
			private readonly AssetFetchEntry _FetchEntry;
			private readonly IInspectionPlanEntity[] _Entities;

			public AssetPullEntry(RawDataPullEntry pullEntry, AssetFetchEntry fetchEntry,
			                      IInspectionPlanEntity[] entities = null, bool sortAssets = false)
			{
				PullEntry = pullEntry;
				_SortAssets = sortAssets;
				_Entities = entities ?? EmptyEntities;
				_FetchEntry = fetchEntry;
			}

			public RawDataPullEntry PullEntry { get; }

			/// <summary>
			/// Flattens the assets of all pulled files, keeping each file's information and sort
			/// index. With sorting enabled and more than one asset: with at most one entity they
			/// are ordered by sort index, otherwise by GetSortIndex; in both cases ties go to the
			/// info Key.
			/// </summary>
			public AssetResultEntry ToResultEntry(IEnumerable<PulledAsset> pulledAssets)
			{
				var assetsWithSortInformation = pulledAssets
					.SelectMany(pulledAsset => pulledAsset.Assets.Select(a =>
						                                                     new AssetWithSortInformation(a, pulledAsset.RawDataInformation, pulledAsset.SortIndex)))
					.ToList();

				if (assetsWithSortInformation.Count > 1 && _SortAssets)
				{
					if (_Entities.Length <= 1)
					{
						return new AssetResultEntry(_FetchEntry.Element, _FetchEntry.Consumer, _FetchEntry.Options,
						                            assetsWithSortInformation
							                            .OrderBy(item => item.SortIndex)
							                            .ThenBy(item => item.RawDataInformation.Key)
							                            .Select(a => a.Asset).ToArray());
					}

					// Maps each entity UUID to its position in the matched-entities array.
					var entityOrder = _Entities
					                  .Select((entity, index) => (entity, index))
					                  .ToDictionary(x => x.entity.Uuid, y => y.index);
					var numberOfTotalEntities = _Entities.Length;
					return new AssetResultEntry(_FetchEntry.Element, _FetchEntry.Consumer, _FetchEntry.Options,
					                            assetsWithSortInformation
						                            .OrderBy(item => GetSortIndex(item.SortIndex, numberOfTotalEntities,
						                                                          item.RawDataInformation.Target, entityOrder))
						                            .ThenBy(item => item.RawDataInformation.Key)
						                            .Select(a => a.Asset).ToArray());
				}

				return new AssetResultEntry(_FetchEntry.Element, _FetchEntry.Consumer, _FetchEntry.Options,
				                            assetsWithSortInformation.Select(a => a.Asset).ToArray());
			}

			/// <summary>
			/// Interleaves measurement and entity order: with 2 entities, sort index 1 and entity
			/// position 0, the key is 1*2+0=2, so every entity of measurement 0 sorts before
			/// measurement 1. The lookup uses the target's CharacteristicUuid; Measurement targets
			/// keep their plain index, and any other entity type gets 0.
			/// </summary>
			private static int GetSortIndex(int index, int numberOfTotalEntities, RawDataTargetEntity target, IReadOnlyDictionary<Guid, int> entityOrder)
			{
				Guid? partUuid = RawDataAssetProviderHelper.GetUuids(target).CharacteristicUuid;
				switch (target.Entity)
				{
					case RawDataEntity.Part:
					case RawDataEntity.Characteristic:
					case RawDataEntity.Value:
						return index * numberOfTotalEntities + entityOrder[partUuid.Value];
					case RawDataEntity.Measurement:
						// measurements should already be ordered, this is more of a fallback option
						return index;
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Keeps the file information next to the asset so that sorting can break ties by the
		/// information key.
		/// </summary>
		private struct AssetWithSortInformation
		{
			public AssetWithSortInformation(TAsset asset, RawDataInformation information, int sortIndex)
			{
				Asset = asset;
				RawDataInformation = information ?? throw new ArgumentNullException(nameof(information));
				SortIndex = sortIndex;
			}

			public RawDataInformation RawDataInformation { get; }
			public TAsset Asset { get; }

			public int SortIndex { get; }
		}

		/// <summary>
		/// The assets created from one raw-data file, together with the sort index of the target
		/// that file was found for.
		/// </summary>
		protected struct PulledAsset
		{
			public PulledAsset(RawDataInformation rawDataInformation, IReadOnlyCollection<TAsset> assets, int sortIndex)
			{
				RawDataInformation = rawDataInformation ?? throw new ArgumentNullException(nameof(rawDataInformation));
				Assets = assets ?? throw new ArgumentNullException(nameof(assets));
				SortIndex = sortIndex;
			}

			public IReadOnlyCollection<TAsset> Assets { get; }
			public RawDataInformation RawDataInformation { get; }

			public int SortIndex { get; }
		}
	}
}
