/*
 * Reads defects and CT volumes out of a test database's raw data through thin subclasses of the
 * defect part's providers. Connect opens an inspection plan service on Defects.xml and builds the
 * raw data service over its model. Fetch lists the raw data of one target, keeps the entries the
 * consumer options accept, and downloads them sorted by file name. DefectReader and VolumeReader
 * expose the providers' protected conversion steps. Unused<T> fills the services those steps never
 * touch. Each test connects afresh, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Defect;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Report.Tests.Defect
{
	/// <summary>
	/// Defects and CT volumes read from the raw data of the measurement-data stand-in by the defect part's raw data
	/// asset providers, with the raw data service the data provider factory builds. The elements that show them (the
	/// defect table, image and volume elements) and the colour providers need WPF at run time and are not run here.
	/// </summary>
	public class DefectRawDataTests
	{
		/// <summary>
		/// Resolved against the test output directory, so Defects.xml must be copied there under
		/// Defect/Data.
		/// </summary>
		private static readonly string DatabaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Defect", "Data", "Defects.xml");
		/// <summary>
		/// Pores is used as the characteristic and Measurement as the measurement of the value
		/// target; the tests expect both back on every defect read.
		/// </summary>
		private static readonly Guid Pores = new Guid("0c0c0c0c-0000-0000-0000-000000000001");
		private static readonly Guid Measurement = new Guid("0e0e0e0e-0000-0000-0000-000000000001");

		/// <summary>The raw data service as DataProviderFactory makes it, on a service connected to the test database.</summary>
		private static IRawDataService Connect(out DataProviderInspectionPlanService service)
		{
			service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			service.BaseModel.Connect(new DatabaseConnection { DatabaseUrl = DatabaseFile }, LoginRequestHandlerFactory.CreateWithoutContext());
			// The out service is handed back as well because the readers need it as their
			// inspection plan lookup.
			return new InterningRawDataService(new InspectionPlanModelBasedRawDataService(service.InspectionPlanModel));
		}

		/// <summary>The files of the target that the consumer options accept, fetched as the asset provider fetches them.</summary>
		private static RawData[] Fetch<TItem>(IRawDataService rawDataService, RawDataTargetEntity target, RawDataAssetConsumerOptions<TItem> options) where TItem : class
		{
			// An entry must pass both checks, the file name and MIME type and the kind of entity
			// it is attached to. Without the entity check, files on the wrong level would also be
			// converted.
			var infos = rawDataService.GetRawDataInfo(new[] { target }, CancellationToken.None).Result
				.Where(info => options.Matches(info.FileName, info.MimeType) && options.Matches(info.Target.Entity))
				.ToArray();
			// Sorting by file name fixes the order the tests assert on, for example "broken.volx"
			// before "scan.volx".
			return rawDataService.GetRawData(infos, CancellationToken.None).Result.OrderBy(r => r.FileName).ToArray();
		}

		[Fact]
		public void TheDefectsOfAValuesDefectPlotBecomeItemsOfItsCharacteristicAndMeasurement()
		{
			var rawDataService = Connect(out var service);
			var provider = new DefectReader(service, rawDataService);

			var files = Fetch(rawDataService, RawDataTargetEntity.CreateForValue(Measurement, Pores), new DefectConsumerOptions());
			// Defects are flattened in file order, so the expected X positions 1, 4 and 7 run
			// across both "defects.pltx" and "round.pltx".
			var defects = files.SelectMany(file => provider.Read(file)).ToArray();

			Assert.Equal(new[] { "defects.pltx", "round.pltx" }, files.Select(f => f.FileName));
			Assert.Equal(new[] { 1.0, 4.0, 7.0 }, defects.Select(d => d.Defect.Position.X));
			Assert.Equal(new[] { 0.5, 1.0, 2.0 }, defects.Select(d => d.Defect.Size.Z));
			Assert.All(defects, d => Assert.Equal((Pores, Measurement), (d.CharacteristicUuid, d.MeasurementUuid)));
			Assert.Single(defects.Select(d => d.Plot).Distinct());
		}

		[Fact]
		public void CachedDefectsAreTaggedAgainOnlyWhenReachedThroughAnotherTarget()
		{
			var rawDataService = Connect(out var service);
			var provider = new DefectReader(service, rawDataService);
			var file = Fetch(rawDataService, RawDataTargetEntity.CreateForValue(Measurement, Pores), new DefectConsumerOptions()).First();
			var defects = provider.Read(file);

			// The unchanged information has the cached file's own target, so the test expects the
			// cached items back as they are.
			var same = provider.Retag(new RawDataInformation(file), defects);
			var other = Guid.NewGuid();
			// Only the target differs, which moves the items to another measurement of the same
			// characteristic while their Defect data stays the same.
			var moved = provider.Retag(new RawDataInformation(file) { Target = RawDataTargetEntity.CreateForValue(other, Pores) }, defects);

			Assert.Equal(defects, same);
			Assert.All(moved, d => Assert.Equal((Pores, other), (d.CharacteristicUuid, d.MeasurementUuid)));
			Assert.Equal(defects.Select(d => d.Defect), moved.Select(d => d.Defect));
		}

		[Fact]
		public void OnlyPlotFilesOfValuesAndVolumeFilesOfMeasurementsAreFetched()
		{
			var defects = new DefectConsumerOptions();
			var volumes = new VolumeConsumerOptions();

			// The upper-case ".PLTX" is accepted, so the extension check ignores case. Volumes
			// below match either by extension or by the volume MIME type under any name.
			Assert.True(defects.Matches("Pores.PLTX", "application/octet-stream"));
			Assert.False(defects.Matches("scan.volx", "application/octet-stream"));
			Assert.True(defects.Matches(RawDataEntity.Value));
			Assert.False(defects.Matches(RawDataEntity.Measurement));
			Assert.True(volumes.Matches("scan.volx", "application/octet-stream"));
			Assert.True(volumes.Matches("scan.bin", "application/x-zenlelio-piweb-volume"));
			Assert.False(volumes.Matches("defects.pltx", "application/octet-stream"));
			Assert.True(volumes.Matches(RawDataEntity.Measurement));
			Assert.False(volumes.Matches(RawDataEntity.Value));
		}

		[Fact]
		public void AMeasurementsVolumeIsReadAndABrokenOneGivesAnItemWithItsLoadError()
		{
			var rawDataService = Connect(out var service);
			var provider = new VolumeReader(service, rawDataService);

			var items = Fetch(rawDataService, RawDataTargetEntity.CreateForMeasurement(Measurement), new VolumeConsumerOptions())
				.SelectMany(file => provider.Read(file)).ToArray();

			Assert.Equal(new[] { "broken.volx", "scan.volx" }, items.Select(i => i.Name));
			var broken = items[0];
			var scan = items[1];
			// A volume that fails to load still gives an item, carrying its error, with size 0 and
			// null slices.
			Assert.NotNull(broken.LoadError);
			Assert.Equal(0, broken.GetSize(Direction.Z));
			Assert.Null(broken.GetSlice(0, Direction.Z));
			Assert.Null(scan.LoadError);
			Assert.Equal(Measurement, scan.MeasurementUuid);
			// A 4 × 3 slice holds 12 bytes, so slice 1 is expected to hold the values 12 through
			// 23. Slice 2 lies past a Z size of 2 and gives null.
			Assert.Equal(((ushort)4, (ushort)3), scan.GetSliceSize(Direction.Z));
			Assert.Equal(2, scan.GetSize(Direction.Z));
			Assert.Equal(1.0, scan.GetResolution(Direction.Z));
			Assert.Equal(Enumerable.Range(12, 12).Select(i => (byte)i), scan.GetSlice(1, Direction.Z).Data);
			Assert.Null(scan.GetSlice(2, Direction.Z));
		}

		/// <summary>The defect provider of the part; its conversion of raw data is what the asset pull runs for each file.</summary>
		private sealed class DefectReader : DefectProvider
		{
			/// <summary>
			/// Only the lookup and raw data services are real; the data binding and measurement
			/// services are proxies that throw on use.
			/// </summary>
			public DefectReader(IInspectionPlanLookupService lookupService, IRawDataService rawDataService)
				: base(lookupService, Unused<IDataBindingService>.Instance, Unused<IMeasurementService>.Instance, rawDataService)
			{
			}

			/// <summary>
			/// The null is the grouped measurement, which these files do not have.
			/// </summary>
			public IReadOnlyCollection<DefectItem> Read(RawData data) => CreateAssetsFromRawData(data, null);

			public DefectItem[] Retag(RawDataInformation information, IEnumerable<DefectItem> cached) => UpdateCachedRawData(information, null, cached).ToArray();
		}

		private sealed class VolumeReader : VolumeProvider
		{
			public VolumeReader(IInspectionPlanLookupService lookupService, IRawDataService rawDataService)
				: base(lookupService, Unused<IDataBindingService>.Instance, Unused<IMeasurementService>.Instance, rawDataService)
			{
			}

			public IReadOnlyCollection<VolumeItem> Read(RawData data) => CreateAssetsFromRawData(data, null);
		}

		/// <summary>A service the conversion of raw data does not use: any call fails the test.</summary>
		private sealed class Unused<T> : RealProxy
		{
			/// <summary>
			/// One proxy per closed type T. RealProxy can stand in for an interface, and the cast
			/// goes through its transparent proxy.
			/// </summary>
			public static readonly T Instance = (T)new Unused<T>().GetTransparentProxy();

			private Unused() : base(typeof(T))
			{
			}

			/// <summary>
			/// Every method, property or event access on the proxy lands here, so any use of the
			/// service fails the test with its type name.
			/// </summary>
			public override IMessage Invoke(IMessage msg) => throw new InvalidOperationException(typeof(T).Name + " is not used here.");
		}
	}
}
