/*
 * Checks how the form plot provider turns raw data into plot items: a .pltx file reached through a
 * database file and the raw data service, legacy XML (plain or zipped), files without a usable
 * plot, and items taken from the cache. A .pltx file gives one item tagged with its value's
 * characteristic and measurement, and legacy data gives one item per characteristic. A cached item
 * comes back as it is only for its own file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using static Report.Tests.Formplot.FormplotFiles;

namespace Report.Tests.Formplot
{
	/// <summary>Form plot files read into plot items by the part's provider.</summary>
	public class FormplotProviderTests
	{
		/// <summary>
		/// Fixed identifiers, so that the database text below and the assertions name the same
		/// part, characteristic and measurement.
		/// </summary>
		private static readonly Guid Shaft = new Guid("6f0d2d5e-0b1a-4f43-9a52-5a1b2c3d4e01");
		private static readonly Guid Roundness = new Guid("6f0d2d5e-0b1a-4f43-9a52-5a1b2c3d4e02");
		private static readonly Guid Measurement = new Guid("6f0d2d5e-0b1a-4f43-9a52-5a1b2c3d4e03");

		[Fact]
		public void ReadsTheFormPlotFileOfAMeasuredValueIntoAnItemOfItsPlotType()
		{
			// The upper limit of 0.02 is what the item's tolerance is checked for at the end.
			var plot = new RoundnessPlot { Tolerance = new Tolerance(-0.01, 0.02) };
			plot.Properties.Set(Property.Create("Operator", "Anna"));
			// Two points at angles 0 and π; the item must give them back as the same (angle,
			// deviation) pairs in this order.
			var segment = new Segment<CirclePoint, CircleGeometry>("Profile", SegmentTypes.Circle, new[] { new CirclePoint(0, 0.004), new CirclePoint(Math.PI, -0.003) });
			plot.Segments.Add(segment);

			// The file and the database that holds it as the raw data of Shaft/Roundness in one measurement.
			var directory = NewDirectory();
			// The file is written beside Database.xml under the name that its RawData entry gives
			// in both fileName and file.
			File.WriteAllBytes(Path.Combine(directory, "Roundness.pltx"), Write(plot));
			var database = Path.Combine(directory, "Database.xml");
			// The Value element refers to its characteristic by name, and the measurement sits
			// inside the part that owns that characteristic.
			File.WriteAllText(database,
				$@"<Database><Part name=""Shaft"" uuid=""{Shaft}""><Characteristic name=""Roundness"" uuid=""{Roundness}"" />
				  <Measurement uuid=""{Measurement}""><Value characteristic=""Roundness"">
				    <RawData fileName=""Roundness.pltx"" mimeType=""{FormplotMimeType}"" file=""Roundness.pltx"" /></Value></Measurement></Part></Database>");
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			service.BaseModel.Connect(new DatabaseConnection { DatabaseUrl = database }, LoginRequestHandlerFactory.CreateWithoutContext());
			var rawDataService = new InspectionPlanModelBasedRawDataService(service.BaseModel);
			// Result blocks on the task, and Single fails unless the value has exactly one raw
			// data entry.
			var information = rawDataService.GetRawDataInfo(RawDataTargetEntity.CreateForValue(Measurement, Roundness)).Result.Single();

			var items = new OpenFormplotProvider(service, rawDataService).Convert(rawDataService.GetRawData(information).Result);
			Directory.Delete(directory, true);

			// The legacy MIME type does not matter for a .pltx file; the item is tagged with the value's characteristic and measurement.
			var item = Assert.IsType<FormplotItem<RoundnessPlot, CirclePoint, CircleGeometry>>(Assert.Single(items));
			// The item's InspectionUuid is the characteristic the value belongs to, not the part.
			Assert.Equal(Roundness, item.InspectionUuid);
			Assert.Equal(Measurement, item.MeasurementUuid);
			Assert.Equal("Anna", item.Data.Properties["Operator"].Value);
			Assert.Equal(0.02, item.Data.Tolerance.Upper);
			Assert.Equal(new[] { (0, 0.004), (Math.PI, -0.003) }, item.Data.Points.Select(p => (p.Angle, p.Deviation)));
		}

		[Fact]
		public void LegacyFormPlotDataGivesOneItemPerCharacteristicWithTheErrorScalingOfItsProperty()
		{
			const string legacy =
				@"<MultiCharacteristic>
				    <Characteristics>
				      <Characteristic Name=""A"" Type=""Straightness""><UpperTolerance>0.1</UpperTolerance>
				        <Properties><Property Name=""ErrorScaling"" Value=""20"" /></Properties>
				        <Segments><Segment Name=""Line"" Type=""Line""><Point Values=""0 0.01"" /><Point Values=""1 -0.02"" State=""2"" /></Segment></Segments>
				      </Characteristic>
				      <Characteristic Name=""B"" Type=""Roundness"" />
				    </Characteristics>
				  </MultiCharacteristic>";

			var items = CreateProvider().Convert(PartAttachment(Encoding.UTF8.GetBytes(legacy), "formplotdata.xml", "text/xml")).ToArray();

			// Items come in the order of the characteristics in the XML, and B still gives an item
			// although it has no tolerance, properties or segments.
			Assert.Equal(new[] { typeof(FormplotItem<StraightnessPlot, LinePoint, LineGeometry>), typeof(FormplotItem<RoundnessPlot, CirclePoint, CircleGeometry>) }, items.Select(i => i.GetType()));
			var straightness = (StraightnessPlot)items[0].Data;
			// A's ErrorScaling property of 20 becomes the plot's default error scaling.
			Assert.Equal(20, straightness.DefaultErrorScaling);
			Assert.Equal(0.1, straightness.Tolerance.Upper);
			// The first point has no State attribute and reads as 0; the second reads as 2.
			Assert.Equal(new[] { 0, 2 }, straightness.Points.Select(p => (int)p.State));
		}

		[Fact]
		public void ZippedLegacyDataIsReadFromTheEntryNamedAfterTheAttachment()
		{
			// Data/FormplotData.zip holds formplotdata.xml: <Characteristic Name="A" Type="Flatness" />
			var zip = File.ReadAllBytes(Path.Combine(DataDirectory, "FormplotData.zip"));

			// The attachment is named formplotdata.zip and typed application/zip, and exactly one
			// item comes out.
			var item = Assert.Single(CreateProvider().Convert(PartAttachment(zip, "formplotdata.zip", "application/zip")));

			Assert.IsType<FlatnessPlot>(item.Data);
		}

		[Fact]
		public void FilesWithoutAUsablePlotGiveNoItems()
		{
			var provider = CreateProvider();

			// Defect plots are the defect elements' business: no item, and null rather than an empty list.
			Assert.Null(provider.Convert(PartAttachment(Write(new DefectPlot()), "Defects.pltx")));
			// Legacy data with a root the provider does not know gives an empty list.
			Assert.Empty(provider.Convert(PartAttachment(Encoding.UTF8.GetBytes("<Plot />"), "formplotdata.xml", "text/xml")));
		}

		[Fact]
		public void ACachedItemIsHandedOutAsItIsForItsOwnFileAndAsACopyForAnotherTarget()
		{
			var provider = CreateProvider();
			var attachment = PartAttachment(Write(new StraightnessPlot()), "Line.pltx");
			var cached = provider.Convert(attachment).Single();
			var otherPart = Guid.NewGuid();

			// Information built from the very attachment the item came from gets back the cached
			// instance itself.
			var same = provider.FromCache(new RawDataInformation(attachment), new[] { cached }).Single();
			// Information for another part: the item is rebuilt with a data object of its own,
			// keeps its generic type and takes the new part as its InspectionUuid.
			var other = provider.FromCache(new RawDataInformation(RawDataTargetEntity.CreateForPart(otherPart), 1), new[] { cached }).Single();

			Assert.Same(cached, same);
			Assert.NotSame(cached.Data, other.Data);
			Assert.IsType<FormplotItem<StraightnessPlot, LinePoint, LineGeometry>>(other);
			Assert.Equal(otherPart, other.InspectionUuid);
		}
	}
}
