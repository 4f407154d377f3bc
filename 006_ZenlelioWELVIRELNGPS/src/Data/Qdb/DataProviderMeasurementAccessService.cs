/*
 * Provides measurements, and the search criteria behind them, for the page that is selected when
 * the service is built. The constructor builds the measurement handler delegate once, from that
 * page, the inspection plan connection and the resulting search criteria. If any of these is
 * missing, it uses a handler that returns an empty array. Change events from the measurement
 * service are forwarded as this service's change notification until Cleanup detaches them. The
 * criteria queries return pairs of page data binding information and search criteria: one pair for
 * the selected layer, plus one for each sublayer that inherits from the default page when the
 * default layer is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Page = Zenlelio.WELVIREL.NGPS.Page;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class DataProviderMeasurementAccessService : AbstractMeasurementAccessService
	{
		/// <summary>
		/// The base handler is built from the page selected at construction time, so selecting a
		/// different page later does not rebuild it.
		/// </summary>
		public DataProviderMeasurementAccessService(IQualityDatabaseFactory qualityDatabaseFactory, IPageSelectionService pageSelectionService, IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, ISearchCriteriaManager searchCriteriaManager, ILoginRequestHandler loginRequestHandler)
			: base(inspectionPlanService.InspectionPlanModel, GetMeasurementSearchHandler(pageSelectionService.SelectedPage, inspectionPlanService, searchCriteriaManager, qualityDatabaseFactory, loginRequestHandler), loginRequestHandler)
		{
			_PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			// The measurement service holds a reference to this instance through this subscription
			// until Cleanup removes the handler.
			_MeasurementService.MeasurementValuesChanged += ProviderOnMeasurementValuesChanged;
		}

		/// <summary>
		/// Returns the empty handler when there is no connection, no page or no resulting search
		/// criteria. Otherwise the returned closure captures one selector and one search handler,
		/// so every call searches with the criteria resolved here.
		/// </summary>
		private static MeasurementHandler GetMeasurementSearchHandler(Page page, IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler)
		{
			if (inspectionPlanService.Connection == null)
				return EmptyMeasurementHandler;
			if (page == null)
				return EmptyMeasurementHandler;

			var searchCriteriaSelector = SearchCriteriaSelector.Create(page);
			var measurementFetcher = new DataServiceMeasurementFetcher(inspectionPlanService.Connection, loginRequestHandler, qualityDatabaseFactory);
			var measurementLogger = new ResolvingSearchCriteriaLogger(MeasurementSearchHandler.SearchHandlerLog, inspectionPlanService);
			var uuidFetcher = new ReportBasedUuidFetcher(page.Report, searchCriteriaManager);
			var searchCriteria = searchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
			if (searchCriteria == null)
				return EmptyMeasurementHandler;

			var measurementSearchHandler = new MeasurementSearchHandler(measurementFetcher, uuidFetcher, searchCriteria, measurementLogger);
			return (filter, forceSearchByPart) => measurementSearchHandler.SearchMeasurements(searchCriteriaSelector, filter, forceSearchByPart);
		}

		private static SimpleMeasurement[] EmptyMeasurementHandler(MeasurementFilterAttributes criteria, bool forceSearchByPart)
		{
			return new SimpleMeasurement[0];
		}

		private void ProviderOnMeasurementValuesChanged(object sender, EventArgs e)
		{
			RaiseChanged(this);
		}

		/// <summary>
		/// True when no filter condition on the layer uses this attribute's key. When one does, the
		/// result is true only if a matching AMS attribute condition is in InheritFromPage mode.
		/// Example: a layer filtering that key with any other config mode makes this false, which
		/// drops that sublayer from the paths.
		/// </summary>
		private static bool IsFilterCriterionInheritedBySublayers(AbstractAttributeDefinition definition, ISearchCriteriaDescription searchCriteriaDescription)
		{
			if (searchCriteriaDescription.FilterConditions.All(f => f.Definition.Key != definition.Key))
				return true;

			return searchCriteriaDescription.FilterConditions.OfType<AmsAttributeConditionDescription>().Any(f => f.Definition.Key == definition.Key && f.ConfigMode == AmsConfigMode.InheritFromPage);
		}

		public override Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementRestrictionSearchCriteria()
		{
			// Includes the criteria with each path and keeps only sublayers whose
			// single-measurement config mode inherits from the page.
			return GetMeasurementSearchCriteria(false, amsSearchCriteriaDescription => amsSearchCriteriaDescription.SingleMeasurementsConfigMode == AmsConfigMode.InheritFromPage);
		}

		public override void Cleanup()
		{
			_MeasurementService.MeasurementValuesChanged -= ProviderOnMeasurementValuesChanged;
		}

		public override Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementSearchCriteria()
		{
			// Requests paths only, so each tuple carries null criteria, and keeps only sublayers
			// whose measurement range inherits from the page.
			return GetMeasurementSearchCriteria(true, amsSearchCriteriaDescription => amsSearchCriteriaDescription.MeasurementRangeConfigMode == AmsConfigMode.InheritFromPage);
		}

		/// <summary>
		/// Builds distinct-value filter attributes sorted descending by attribute key 4 of the
		/// measurement entity and capped at 1000 results. Aggregation measurements are
		/// SearchModified only when the resulting criteria exist and their aggregation setting is
		/// active; otherwise they are Original. Part UUIDs are the parent parts of every path that
		/// has binding information, deduplicated by entity before the UUIDs are taken.
		/// </summary>
		protected override DistinctMeasurementFilterAttributes GetDistinctMeasurementFilterAttributes(AbstractAttributeDefinition definition, PathInformation rootPart)
		{
			var resultingSearchCriteria = _PageSelectionService.GetResultingSearchCriteria(_SearchCriteriaManager);
			var pathsToSearchCriteria = GetPathsToSearchCriteria(definition, rootPart);
			var criteria = new DistinctMeasurementFilterAttributes()
			{
				OrderBy = new[] { new Order(4, OrderDirection.Descending, Entity.Measurement) },
				LimitResult = 1000,
				AggregationMeasurements = resultingSearchCriteria?.AggregationMeasurementsSettings.IsActive == true ? AggregationMeasurementSelection.SearchModified : AggregationMeasurementSelection.Original,
				PartUuids = pathsToSearchCriteria.Where(p => p.Item1 != null).SelectMany(p => p.Item1!.AllParentParts).Distinct().Select(entity => entity.Uuid).ToArray()
			};
			return criteria;
		}

		protected override Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetPathsToSearchCriteria(AbstractAttributeDefinition definition, PathInformation rootPart)
		{
			// With no root part, paths come from the selected page and its inheriting sublayers.
			// With a root part, the result is a single tuple of that part's binding and the page's
			// resulting criteria.
			if (rootPart == null)
			{
				return GetMeasurementSearchCriteria(false, amsSearchCriteriaDescription => IsFilterCriterionInheritedBySublayers(definition, amsSearchCriteriaDescription));
			}

			return new[] { Tuple.Create((PageDataBindingInformation)PageDataBindingInformation.Create(LookupServiceAdapter.CreateLookupService(InspectionPlanModel), InspectionPlanModel[rootPart]), (ISearchCriteriaDescription)_PageSelectionService.GetResultingSearchCriteria(_SearchCriteriaManager)) };
		}

		public override DateTime? GetLastMeasurementTime(ISearchCriteriaDescription searchCriteria)
		{
			// Null when the criteria are null or request no last-measurement search; otherwise the
			// date is resolved through the measurement handler.
			return searchCriteria?.RequestLastMeasurementSearchCriteria != null ? searchCriteria.GetLastMeasurementSearchCriteriaDate(MeasurementHandler) : null;
		}

		/// <summary>
		/// The selected layer's entry comes first, followed by any sublayer entries. With no
		/// selected page the result is empty, and when searchPathsOnly is set, each entry's
		/// criteria are null.
		/// </summary>
		private Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetMeasurementSearchCriteria(bool searchPathsOnly, Func<AmsSearchCriteriaDescription, bool> isInheritingFromDefaultPage)
		{
			var paths = new List<Tuple<PageDataBindingInformation, ISearchCriteriaDescription>>();
			var page = _PageSelectionService.SelectedPage;

			if (page == null)
				return paths.ToArray();

			var searchCriteriaSelector = _PageSelectionService.CreateSearchCriteriaSelector();
			// Falls back to AmsID.Empty when the selector is null, both for selecting the layer
			// and for computing the global parent parts.
			var pageDataBindingInformation = page.GetPageDataBindingInformationForSpecificLayer(RequestDataMode.Update, searchCriteriaSelector?.AmsID ?? AmsID.Empty, true).CalculateGlobalParentParts(page.Report, _SearchCriteriaManager.SearchCriteriaMode, searchCriteriaSelector?.AmsID ?? AmsID.Empty);
			// A layer with no binding information adds no entry, but sublayers may still be added
			// below.
			if (pageDataBindingInformation.Count > 0)
			{
				var filterCriteria = searchPathsOnly ? null : _PageSelectionService.GetResultingSearchCriteria(_SearchCriteriaManager);
				paths.Add(Tuple.Create(pageDataBindingInformation, (ISearchCriteriaDescription)filterCriteria));
			}
			// Sublayers are only collected when the default layer is selected and the page has at
			// least one AMS layer.
			if (searchCriteriaSelector.IsDefaultLayer(_SearchCriteriaManager) && _SearchCriteriaManager.GetAvailableAmsLayers(page).Any())
			{
				var distinctPaths = GetPathsFromInheritingSublayers(page, searchPathsOnly, isInheritingFromDefaultPage);
				paths.AddRange(distinctPaths);
			}

			return paths.ToArray();
		}

		private IEnumerable<Tuple<PageDataBindingInformation, ISearchCriteriaDescription>> GetPathsFromInheritingSublayers(Page page, bool searchPathsOnly, Func<AmsSearchCriteriaDescription, bool> isInheritingFromDefaultPage)
		{
			var paths = new List<Tuple<PageDataBindingInformation, ISearchCriteriaDescription>>();

			foreach (var amsLayer in _SearchCriteriaManager.GetAvailableAmsLayers(page))
			{
				var searchCriteriaSelector = SearchCriteriaSelector.Create(page, amsLayer.ID);
				var searchCriteria = (AmsSearchCriteriaDescription)_SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
				// Layers that do not inherit from the default page, as decided by the caller's
				// predicate, are skipped before any binding work is done.
				if (!isInheritingFromDefaultPage(searchCriteria))
					continue;

				var pageDataBindingInformation = page.GetPageDataBindingInformationForSpecificLayer(RequestDataMode.Update, amsLayer.ID, false).CalculateGlobalParentParts(page.Report, _SearchCriteriaManager.SearchCriteriaMode, searchCriteriaSelector.AmsID);
				// A sublayer with no binding information adds nothing.
				if (pageDataBindingInformation.Count == 0)
					continue;

				var t = searchPathsOnly ? null : searchCriteria.GetResultingSearchCriteria();
				paths.Add(Tuple.Create(pageDataBindingInformation, (ISearchCriteriaDescription)t));
			}

			return paths;
		}

		private readonly IPageSelectionService _PageSelectionService;
		private readonly IMeasurementService _MeasurementService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
	}
}
