using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;

namespace Report.Tests.Data
{
	/// <summary>
	/// The data provider's services joined as DataProviderFactory joins them, on Data/Measurements.xml, where they
	/// need no report: the report itself needs WPF at run time (its context, pages and measurement layers).
	/// </summary>
	internal static class MeasurementData
	{
		public static readonly string DatabaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Data", "Measurements.xml");

		public static readonly PathInformation Block = new PathInformation(PathElement.Part("Block"));
		public static readonly PathInformation Length = Block + PathElement.Char("Length");
		public static readonly PathInformation Width = Block + PathElement.Char("Width");

		/// <summary>The inspection plan service as the factory makes it, connected as DataProvider.Initialize connects it.</summary>
		public static DataProviderInspectionPlanService Connect()
		{
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			service.BaseModel.Connect(new DatabaseConnection { DatabaseUrl = DatabaseFile }, LoginRequestHandlerFactory.CreateWithoutContext());
			return service;
		}

		public static SearchCriteriaDescription LastOf(int count, params AttributeConditionDescription[] filters)
		{
			var criteria = new SearchCriteriaDescription { LastMeasurements = new LastNMeasurements(count), ShowMeasurementsOfAllParts = false };
			criteria.FilterConditions.AddRange(filters);
			return criteria;
		}

		/// <summary>Searches as the measurement repository does: the filter made from the criteria, sent through the search handler for the given parts.</summary>
		public static SimpleMeasurement[] Search(DataProviderInspectionPlanService service, SearchCriteriaDescription criteria, params Guid[] partUuids)
		{
			var fetcher = new DataServiceMeasurementFetcher(service.Connection, LoginRequestHandlerFactory.CreateWithoutContext(), QualityDatabaseFactory.Instance);
			var searchHandler = new MeasurementSearchHandler(fetcher, new StaticUuidFetcher(partUuids), criteria, new ResolvingSearchCriteriaLogger(MeasurementSearchHandler.SearchHandlerLog, service));
			MeasurementHandler handler = (filter, forceSearchByPart) => searchHandler.SearchMeasurements(SearchCriteriaSelector.Empty, filter, forceSearchByPart);
			return handler(criteria.CreateMeasurementFilterAttributes(service.InspectionPlanModel, handler, partUuids), false);
		}

		/// <summary>
		/// The found measurements with their values in the factory's measurement store, grouped into views as the
		/// repository groups them without a primary measurement key, for the characteristics Length and Width.
		/// </summary>
		public static MeasurementViewCollection Fetch(DataProviderInspectionPlanService service, SearchCriteriaDescription criteria, PathInformation part)
		{
			var characteristicUuids = new[] { service.GetEntity(Length).Uuid, service.GetEntity(Width).Uuid };
			var partUuid = service.GetEntity(part).Uuid;
			var measurementUuids = Search(service, criteria, partUuid).Select(m => m.Uuid).ToArray();
			var store = new MeasurementStore(service, QualityDatabaseFactory.Instance);
			using (var database = QualityDatabaseFactory.Instance.CreateQualityDatabase(service.Connection, LoginRequestHandlerFactory.CreateWithoutContext()))
				store.AddMeasurements(database.DataServiceRest.GetMeasurementValues(null, new MeasurementValueFilterAttributes { MeasurementUuids = measurementUuids }).Result);

			var views = new MeasurementViewCollection(service, store, measurementUuids, characteristicUuids, new[] { partUuid }, null, criteria);
			views.GroupByPrimaryMeasurementKey();
			views.GroupByOrder();
			return views;
		}

		/// <summary>
		/// Stands in for the factory's search criteria manager, which needs WPF at run time (its saved state is a copy
		/// of the store, whose measurement layers carry a colour): one global search criteria for every selector.
		/// </summary>
		public sealed class GlobalSearchCriteria : ISearchCriteriaManager
		{
			private readonly SearchCriteriaDescription _Criteria;

			public GlobalSearchCriteria(SearchCriteriaDescription criteria)
			{
				_Criteria = criteria;
			}

			public event EventHandler<SearchCriteriaChangedEventArgs> SearchCriteriaChanged { add { } remove { } }
			public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

			public SearchCriteriaMode SearchCriteriaMode { get => SearchCriteriaMode.UseGlobalSearchCriteriaOnly; set => throw new NotSupportedException(); }
			public SearchCriteriaDescription GetSearchCriteria(SearchCriteriaSelector selector) => _Criteria;
			public SearchCriteriaDescription GetResultingSearchCriteria(SearchCriteriaSelector selector) => _Criteria;
			public AmsLayer GetAmsLayer(SearchCriteriaSelector searchCriteriaSelector) => null;
			public IEnumerable<AmsLayer> GetAvailableAmsLayers(Page page) => Enumerable.Empty<AmsLayer>();
			public void SetAvailableAmsLayers(Page page, params AmsLayer[] layer) => throw new NotSupportedException();
			public SearchCriteriaSelector[] GetAllSearchCriteriaSelectors(Page page) => throw new NotSupportedException();
			public void SetSearchCriteria(Page page, SearchCriteriaDescription criteria, AmsLayer layer = null) => throw new NotSupportedException();
			public void SetGlobalSearchCriteria(SearchCriteriaDescription criteria, AmsLayer layer = null) => throw new NotSupportedException();
			public SearchCriterion GetPerPageSearchCriterion(Page page) => throw new NotSupportedException();
			public SearchCriterion GetSearchCriterion(Page page) => throw new NotSupportedException();
			public void SetSearchCriterion(Page page, SearchCriterion criterion) => throw new NotSupportedException();
			public void SetPerPageSearchCriterion(Page page, SearchCriterion criterion) => throw new NotSupportedException();
			public void SetGlobalSearchCriterion(SearchCriterion criterion) => throw new NotSupportedException();
			public void SetPrimaryMeasurementKey(Page page, PrimaryMeasurementKeySettings settings, bool applyToAllPages) => throw new NotSupportedException();
			public SearchCriteriaDescription GetBaseSearchCriteria(Page page) => _Criteria;
			public void RestoreSavedState() => throw new NotSupportedException();
		}

		/// <summary>
		/// The plot data service as the factory makes it, over the given criteria and fetched measurements (the
		/// factory's caching wrapper around the data binding service is internal and left out).
		/// </summary>
		public static PlotDataService CreatePlotDataService(DataProviderInspectionPlanService service, ISettingsService settingsService, SearchCriteriaDescription criteria, IMeasurementViewCollection measurements)
		{
			var searchCriteria = new GlobalSearchCriteria(criteria);
			var measurementService = new FetchedMeasurements(measurements);
			var dependencies = new RelayDataBindingServiceDependencies(
				selector => searchCriteria.GetResultingSearchCriteria(selector).ShowDeviationsSettings,
				(selector, filter) => measurementService.GetFilteredMeasurements(selector, filter, null));
			var dataBindingService = new DataBindingService(service, settingsService, dependencies, new NoOtherElements());
			return new PlotDataService(service, dataBindingService, searchCriteria, measurementService, settingsService);
		}

		/// <summary>
		/// Stands in for the factory's measurement service, whose repository needs the report: the fetched measurements
		/// for every selector. Filtering them is the repository's job, so no measurement or value filters are taken.
		/// </summary>
		public sealed class FetchedMeasurements : IMeasurementService
		{
			private readonly IMeasurementViewCollection _Measurements;

			public FetchedMeasurements(IMeasurementViewCollection measurements)
			{
				_Measurements = measurements;
			}

			public event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged { add { } remove { } }

			public SearchCriteriaSelector[] SearchCriteriaSelectors => new[] { SearchCriteriaSelector.Empty };
			public Measurement[] AllMeasurements => throw new NotSupportedException();
			public Measurement this[Guid measurementUuid] => throw new NotSupportedException();
			public IMeasurementViewCollection GetAllMeasurements(SearchCriteriaSelector selector) => _Measurements;
			public bool ContainsData(SearchCriteriaSelector selector) => true;
			public IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource) => _Measurements;
			public IMeasurementView GetCurrentMeasurement(IDataBindingSource dataBindingSource) => throw new NotSupportedException();
			public IMeasurementViewCollection GetMeasurementsByIndex(IDataBindingSource element, int? measurementIndex) => throw new NotSupportedException();

			public IMeasurementViewCollection GetFilteredMeasurements(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> measurementFilters, MeasurementComparer comparer) =>
				measurementFilters.Count == 0 && comparer == null ? _Measurements : throw new NotSupportedException();
		}

		/// <summary>A report page with no other bound elements.</summary>
		private sealed class NoOtherElements : IRelatedDataBindingProvider
		{
			public IEnumerable<IDataBindingSource> GetDataBindingsOnPage(PageID relatedPageID) => Enumerable.Empty<IDataBindingSource>();
		}

		/// <summary>Stands in for a bound element (elements need WPF at run time): its data binding and its parent.</summary>
		public sealed class BoundElement : IDataBindingSource
		{
			public BoundElement(DataBinding dataBinding, IDataBindingSource parent = null)
			{
				DataBinding = dataBinding;
				Parent = parent;
			}

			public bool DesignMode { get; set; }
			public bool IgnoreDataBindingInDesignMode { get; set; }
			public DataBinding DataBinding { get; }
			public IDataBindingSource Parent { get; }
			public PageID? PageID => null;
			public SearchCriteriaSelector SearchCriteriaSelector => SearchCriteriaSelector.Empty;
			public DataSourceType DataSource => DataSourceType.AllFetchedMeasurements;
			public MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.MeasurementValues;
			public MeasurementDataType RequestedMeasurementDataOnPrepare => MeasurementDataType.MeasurementValues;
		}
	}
}
