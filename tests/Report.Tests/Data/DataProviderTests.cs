/*
 * Runs the report's data layer against the test database reached through Connect. The tests cover
 * plot data characteristic filters, how bound elements inherit bindings and filters, cloning of
 * bindings, saving and reloading the data provider, failed connections, cancelled file creation
 * and raw data sharing. Most tests follow the same steps: Connect, build a settings service on the
 * same base model, fetch measurements with a criteria such as LastOf(4), and build the service
 * under test from those pieces. StatisticVariables and BoundToDirectCharacteristicsOfBlock build
 * the filter inputs. SaveDataProvider and LoadDataProvider round-trip the inspection plan model
 * through XML in the order the factory uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using static Report.Tests.Data.MeasurementData;

namespace Report.Tests.Data
{
	/// <summary>The plot data of a bound characteristic, its plot data filters and the raw data of a measurement.</summary>
	public class DataProviderTests
	{
		/// <summary>The report's measurement statistic variables, as the quality database system variables publish them.</summary>
		private static SystemVarCollection StatisticVariables(DataProviderInspectionPlanService service, ISettingsService settingsService, Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria.SearchCriteriaDescription criteria)
		{
			// The collection starts empty. The parser fills it with the members of the statistic
			// system variables object, so expressions such as ${Qdb.Measurement.ValuesWarnPercent}
			// resolve through it and names it lacks do not.
			var variables = new SystemVarCollection();
			// The statistic variables take the same service, settings service and criteria as the
			// plot data service, so both see the same measurements. The criteria is wrapped as
			// global criteria, and a fresh empty container is passed.
			new SystemVarParser(variables).IncludeMembers(new MeasurementStatisticSystemVars(service, settingsService, new GlobalSearchCriteria(criteria), new SimpleSingletonInstanceContainer()));
			return variables;
		}

		/// <summary>
		/// Binds the element to Block with AllDirectSubCharacteristics, so each characteristic
		/// directly under the part is a candidate. The given filters are the element's own, and the
		/// element has no parent.
		/// </summary>
		private static BoundElement BoundToDirectCharacteristicsOfBlock(params IPlotDataFilter[] filters) =>
			new BoundElement(new DataBinding(Block) { MultiType = MultiCharacteristicType.AllDirectSubCharacteristics, PlotDataFilters = filters });

		[Fact]
		public void PlotDataOfABoundPartKeepsTheCharacteristicsThatPassTheFilterWithTheirValues()
		{
			var service = Connect();
			var settingsService = new DataProviderInspectionPlanModelBasedSettingsService(service.BaseModel);
			var criteria = LastOf(4);
			var measurements = Fetch(service, criteria, Block);
			// The measurements passed in must come from the same criteria and part as the filter
			// variables; otherwise the filter would judge values other than those the service
			// plots.
			var plotDataService = CreatePlotDataService(service, settingsService, criteria, measurements);
			// Only Width has a value beyond its warning limit (5.08); Position has no values at all.
			var warned = new SystemVarCharacteristicFilterEntry(StatisticVariables(service, settingsService, criteria)).Setup("${Qdb.Measurement.ValuesWarnPercent}", StatisticalValueCompareMode.GreaterThan, 0);
			var element = BoundToDirectCharacteristicsOfBlock(warned);

			// The service applies the element's filters to each direct characteristic of Block.
			// Width's 5.08 lies beyond 75 % of its half tolerance (5.0 + 0.075 = 5.075), so its
			// warn percent is 25. Length has no warned value.
			var characteristics = plotDataService.GetCharacteristics(element.SearchCriteriaSelector, element);

			// Exactly one characteristic must survive; Assert.Single fails on none or on several.
			var width = Assert.Single(characteristics.Items);
			Assert.Equal(Width, width.Path);
			// The grouping by part must hold only Block, the part the surviving characteristic
			// sits under.
			Assert.Equal(new[] { Block }, characteristics.CharacteristicsGroupedByPart.Select(p => p.Key));
			// The filter drops characteristics but not values: Width still has all four fetched
			// values in their fetched order.
			Assert.Equal(new double?[] { 5.00, 5.20, 5.08, 4.95 }, MeasurementDataHelper.GetMeasurementValues(measurements, width).Select(v => v.Value));
		}

		[Fact]
		public void ACharacteristicFilterThatCannotBeEvaluatedRejectsEveryCharacteristic()
		{
			var service = Connect();
			var settingsService = new DataProviderInspectionPlanModelBasedSettingsService(service.BaseModel);
			var criteria = LastOf(4);
			var plotDataService = CreatePlotDataService(service, settingsService, criteria, Fetch(service, criteria, Block));
			// The variable name is unknown to the collection, so the expression cannot be
			// evaluated.
			var unknown = new SystemVarCharacteristicFilterEntry(StatisticVariables(service, settingsService, criteria)).Setup("${Qdb.NoSuchVariable}", StatisticalValueCompareMode.GreaterThan, 0);
			var element = BoundToDirectCharacteristicsOfBlock(unknown);

			// A failed evaluation counts as a rejection, not a pass: no characteristic is kept.
			Assert.Empty(plotDataService.GetCharacteristics(element.SearchCriteriaSelector, element).Items);
		}

		[Fact]
		public void StatisticalValueFilterWithItsDefaultFunctionKeepsTheCharacteristicsAboveTheTarget()
		{
			var service = Connect();
			var settingsService = new DataProviderInspectionPlanModelBasedSettingsService(service.BaseModel);
			var criteria = LastOf(4);
			var plotDataService = CreatePlotDataService(service, settingsService, criteria, Fetch(service, criteria, Block));
			// The default function, the capability: the mean's distance to the nearer limit over three standard deviations.
			// Length: mean 10.05 in 9.9..10.1, s = 0.108: 0.154; Width: mean 5.0575 in 4.9..5.1, s = 0.109: 0.130.
			var capability = new StatisticalValueMultiCharacteristicFilterEntry(settingsService).Setup(StatisticalValueMultiCharacteristicFilterEntry.SupportedFunctions.First(), StatisticalValueCompareMode.GreaterThan, 0.14);
			var element = BoundToDirectCharacteristicsOfBlock(capability);

			// The threshold 0.14 lies between Width's 0.130 and Length's 0.154, so only Length
			// passes GreaterThan.
			Assert.Equal(Length, Assert.Single(plotDataService.GetCharacteristics(element.SearchCriteriaSelector, element).Items).Path);
		}

		[Fact]
		public void AnElementWithoutDataNamesTakesTheBindingOfItsParentAndTheFiltersOfAllAncestors()
		{
			// A characteristic filter on an empty variable collection, placed on the root, which
			// has no data name. It must not appear in the element's resulting filters.
			var ignoredCharacteristicFilter = new SystemVarCharacteristicFilterEntry(new SystemVarCollection());
			var rootFilter = new MeasurementUuidFilterEntry();
			var root = new BoundElement(new DataBinding { PlotDataFilters = new IPlotDataFilter[] { ignoredCharacteristicFilter, rootFilter } });
			var parentFilter = new MeasuredValueFilterEntry();
			// The parent is the nearest ancestor with a data name (Width), so it is the element
			// that holds the binding.
			var parent = new BoundElement(new DataBinding(Width) { PlotDataFilters = new IPlotDataFilter[] { parentFilter } }, root);
			var ownFilter = new ParentPartFilterEntry();
			// The element's own binding has no data name, so its data name is resolved from its
			// ancestors.
			var element = new BoundElement(new DataBinding { PlotDataFilters = new IPlotDataFilter[] { ownFilter } }, parent);

			// FirstDataName walks up to the parent and finds Width.
			Assert.Equal(Width, element.FirstDataName().Path);
			// Ancestors' filters first; characteristic filters above the element that holds the binding do not count.
			Assert.Equal(new IPlotDataFilter[] { rootFilter, parentFilter, ownFilter }, element.GetPlotDataFilters());
			// In design mode an element that ignores its binding has none.
			var ignoring = new BoundElement(new DataBinding(), parent) { DesignMode = true, IgnoreDataBindingInDesignMode = true };
			// With both DesignMode and IgnoreDataBindingInDesignMode set, the inherited Width
			// binding is not used, so there are no data names.
			Assert.Empty(ignoring.GetResultingDataNames().DataNames);
		}

		[Fact]
		public void AReplacedBindingKeepsItsDataNamesInDesignModeWhenTheElementDoesNotIgnoreIt()
		{
			// As the statistics of the runtime modifier wrap an element with the binding of its hyperlink.
			var element = new BoundElement(new DataBinding()) { DesignMode = true };
			// The wrapper type is not public, so it is looked up by name (GetType with true throws
			// if it is absent) and built through its non-public instance constructor. It takes the
			// wrapped element and the replacing binding.
			var wrapper = (IDataBindingSource)Activator.CreateInstance(typeof(DataBinding).Assembly.GetType("Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels.DataBindingSourceWrapper", true),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { element, new DataBinding(Width) }, null);

			// The element is in design mode but does not ignore its binding, so the replacing
			// binding's Width comes through.
			Assert.Equal(Width, Assert.Single(wrapper.GetResultingDataNames().DataNames).Path);
		}

		[Fact]
		public void ABindingIsClonedThroughTheReportsContainerWithItsDataNameAndFilters()
		{
			// As an element's binding is cloned before a change (ChangeDataBinding, the comparer dialog, the system variable menu).
			var filter = new MeasuredValueFilterEntry();
			// The clone goes through an in-memory snapshot with a fresh container. The data name
			// and the filter type must survive the round trip.
			var clone = InMemorySnapshot.Clone(new DataBinding(Width) { PlotDataFilters = new IPlotDataFilter[] { filter } }, new SimpleSingletonInstanceContainer());

			Assert.Equal(Width, Assert.Single(clone.CheckedDataNames).Path);
			Assert.IsType<MeasuredValueFilterEntry>(Assert.Single(clone.PlotDataFilters));
		}

		[Fact]
		public void ANelsonRuleFilterWithoutRulesIsClonedWithoutRules()
		{
			var container = new SimpleSingletonInstanceContainer();
			// The settings service is registered so the filter and the clone can take it from the
			// container. Its plan service is never connected.
			container.RegisterService<ISettingsService>(new DataProviderInspectionPlanModelBasedSettingsService(new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance).BaseModel));
			// The filter takes the registered settings service; a new Nelson rule filter starts
			// with no rules.
			var filter = new NelsonRuleFilterEntry(container.Resolve<ISettingsService>());

			// The same container is handed to Clone that the filter's settings service was
			// resolved from.
			var clone = InMemorySnapshot.Clone(new DataBinding(Width) { PlotDataFilters = new IPlotDataFilter[] { filter } }, container);

			// An empty rule list stays empty after cloning.
			Assert.Empty(Assert.IsType<NelsonRuleFilterEntry>(Assert.Single(clone.PlotDataFilters)).Rules);
		}

		/// <summary>The data provider entry of a report file as the factory writes it: the inspection plan model with its connection.</summary>
		private static string SaveDataProvider(DataProviderInspectionPlanService service)
		{
			using (var stream = new MemoryStream())
			{
				// The serializer writes into the memory stream. The bytes are read only after the
				// serializer is disposed and before the stream is.
				using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
				{
					// The outer DataProvider element carries the version 7.4. Each opened node
					// needs its PopNode: the first closes InspectionPlanModel and the second
					// closes DataProvider.
					serializer.WriteStartElementWithVersion("DataProvider", new Version(7, 4));
					serializer.PushNode("InspectionPlanModel");
					service.BaseModel.Serialize(serializer);
					serializer.PopNode();
					serializer.PopNode();
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>That entry read back into a new data provider as the factory reads it.</summary>
		private static DataProviderInspectionPlanService LoadDataProvider(string xml)
		{
			// A fresh, unconnected service from the factory. Only its base model is filled from
			// the XML.
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			// Every InspectionPlanModel node found is deserialized into the same base model; the
			// out value is discarded.
			foreach (var node in Deserializer.CreateXmlStreamDeserializer(xml).ReadNodes("InspectionPlanModel"))
				service.BaseModel.Deserialize(node, out _);
			return service;
		}

		[Fact]
		public void ALoadedReportsDataProviderIsOfflineUntilItConnectsToTheSavedDatabase()
		{
			// Saved from a connected service, then read back into a new one, so only the stored
			// connection data links the two.
			var loaded = LoadDataProvider(SaveDataProvider(Connect()));

			// Reading the model does not connect it.
			Assert.False(loaded.IsConnected);
			// DataProvider.Initialize without a connection of its own connects to the saved one.
			loaded.BaseModel.Connect(loaded.BaseModel.Connection, LoginRequestHandlerFactory.CreateWithoutContext());
			// Connecting to the stored connection makes the loaded plan usable again.
			Assert.True(loaded.IsConnected);
			// Reading attribute 1001 of Block proves that data now comes from the saved database.
			Assert.Equal("B-100", loaded.GetEntity(Block).GetString(1001));
		}

		[Fact]
		public void AFailedConnectionLeavesThePlanOfflineWithWhatItHadRead()
		{
			var service = Connect();
			var block = service.GetEntity(Block);
			// Block and its child count are read before the failed connection, so they can be
			// compared afterwards.
			var children = service.GetChildren(Block, false).Length;

			// Connecting to a file that does not exist must throw. ThrowsAny accepts any exception
			// type.
			Assert.ThrowsAny<Exception>(() => service.BaseModel.Connect(new DatabaseConnection { DatabaseUrl = DatabaseFile + ".missing" }, LoginRequestHandlerFactory.CreateWithoutContext()));

			// The failed connect leaves the service offline.
			Assert.False(service.IsConnected);
			// The entity read earlier is still there; the null-conditional makes a missing entity
			// fail the comparison instead of throwing.
			Assert.Equal(block.Uuid, service.GetEntity(Block)?.Uuid);
			Assert.Equal(children, service.GetChildren(Block, false).Length);
		}

		[Fact]
		public void InitializeTakesTheUserOfTheConnectionAsTheAuthenticatedUserUntilAConnectionFails()
		{
			// The data provider with the services as the factory makes them; Initialize does not use the report, which needs WPF.
			var report = (Zenlelio.WELVIREL.NGPS.Report)FormatterServices.GetUninitializedObject(typeof(Zenlelio.WELVIREL.NGPS.Report));
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			var settingsService = new DataProviderInspectionPlanModelBasedSettingsService(service.BaseModel);
			var searchCriteria = new GlobalSearchCriteria(LastOf(1));
			// The fetched measurements, relay dependencies and uuid fetcher are empty or null, so
			// Initialize runs without any measurement data.
			var measurements = new FetchedMeasurements(null);
			var dataBindingService = new DataBindingService(service, settingsService, new RelayDataBindingServiceDependencies(selector => null, (selector, filter) => null), new ReportBasedRelatedDataBindingProvider(report));
			var repository = new MeasurementRepository(report, QualityDatabaseFactory.Instance, service, new MeasurementStore(service, QualityDatabaseFactory.Instance), searchCriteria, new StaticUuidFetcher(new Guid[0]));
			var provider = new DataProvider(report, NullDatabaseFileHandling.Instance, QualityDatabaseFactory.Instance, settingsService, null, dataBindingService, measurements, null, searchCriteria, repository,
				null, null, null, service, null, new InspectionPlanModelBasedRawDataService(service.InspectionPlanModel), new FavoriteManager(), null, null);

			// A connection to the working database file, with no explicit connection of the
			// provider's own.
			provider.Initialize(new DatabaseConnection { DatabaseUrl = DatabaseFile }, null, LoginRequestHandlerFactory.CreateWithoutContext());
			// The authenticated user becomes the process's user name.
			Assert.Equal(Environment.UserName, provider.AuthenticatedUser);

			// PropertyChanged fails unless the provider raises the AuthenticatedUser change during
			// the failing Initialize.
			Assert.PropertyChanged(provider, nameof(DataProvider.AuthenticatedUser), () => provider.Initialize(new DatabaseConnection { DatabaseUrl = DatabaseFile + ".missing" }, null, LoginRequestHandlerFactory.CreateWithoutContext()));
			// After the failure the user is cleared to null.
			Assert.Null(provider.AuthenticatedUser);
		}

		/// <summary>File handling on which the user cancels the creation while the file is being created.</summary>
		private sealed class CancelledFileHandling : IDatabaseFileHandling
		{
			/// <summary>
			/// Assigned after construction, because the manager needs this file handling and the
			/// file handling needs the manager.
			/// </summary>
			public DataProviderTaskManager Manager;
			/// <summary>
			/// Creation is cancelled from inside CreateDatabase, in the middle of the manager's
			/// file creation.
			/// </summary>
			public void CreateDatabase(string filename, DatabaseFileType databaseFileType) => Manager.CancelFileCreation(null);
			public void DeleteDatabase(string filename, DatabaseFileType databaseFileType) { }
			public void InitializeDatabase(string filename, string qdbConfigurationFile, DatabaseFileType databaseFileType) { }
			public void SetReadonly(string filename, DatabaseFileType databaseFileType, bool makeReadonly) { }
			/// <summary>
			/// Every file counts as valid, so only the cancellation stops creation.
			/// </summary>
			public bool IsValidDatabaseFile(string filename) => true;
			public void MigrateDatabaseFile(string filename) { }
		}

		[Fact]
		public async Task AFileCreationCancelledForAConnectionCanBeStartedAgain()
		{
			var fileHandling = new CancelledFileHandling();
			var manager = fileHandling.Manager = new DataProviderTaskManager(fileHandling, QualityDatabaseFactory.Instance);
			// The target is a file URI in the temp folder.
			var connection = new DatabaseConnection { DatabaseUrl = new Uri(Path.Combine(Path.GetTempPath(), "cancelled.dfm")).AbsoluteUri };

			// A cancelled creation returns null.
			Assert.Null(await manager.CreateDfmFileAsync(DatabaseFile, connection, new Notifier()));
			Assert.Null(await manager.CreateDfsFileAsync(DatabaseFile, connection, new Notifier()));
			// A second DFM creation for the same connection after the cancellation runs again and
			// is cancelled again. It still returns null instead of being refused or hanging.
			Assert.Null(await manager.CreateDfmFileAsync(DatabaseFile, connection, new Notifier()));
		}

		[Fact]
		public void RawDataOfAMeasurementIsListedAndFilesWithTheSameContentShareIt()
		{
			var service = Connect();
			// LastOf(1) for Block gives exactly one measurement, or Single throws.
			var measurement = Search(service, LastOf(1), service.GetEntity(Block).Uuid).Single();
			// The raw data service as the factory makes it.
			var rawDataService = new InterningRawDataService(new InspectionPlanModelBasedRawDataService(service.InspectionPlanModel));

			// Result blocks until the task completes.
			var infos = rawDataService.GetRawDataInfo(new[] { RawDataTargetEntity.CreateForMeasurement(measurement.Uuid) }).Result;
			var first = rawDataService.GetRawData(infos).Result;
			var second = rawDataService.GetRawData(infos).Result;

			// Names are sorted, because the info order is not asserted here.
			Assert.Equal(new[] { "copy.txt", "report.txt" }, infos.Select(i => i.FileName).OrderBy(n => n));
			// Both files hold the same text.
			Assert.All(first, r => Assert.Equal("Block report of 2024-01-04", Encoding.UTF8.GetString(r.Data)));
			// The second fetch returns the files in the order of the infos passed in.
			Assert.Equal(infos.Select(i => i.FileName), second.Select(r => r.FileName));
			// The interning service hands out one byte array for files with equal content, so the
			// two results are the same object, not just equal.
			Assert.Same(second[0].Data, second[1].Data);
		}
	}
}
