/*
 * Checks that an audit configuration keeps its settings in each form it is stored in: as a typed
 * item in a report's user data, as its own file through Save and Load, and as an old report's node
 * created by type name. It also checks which files Load reads, skips or refuses. Sample builds on
 * the shared Configuration of AuditData, and AssertSameAsSample checks those settings field by
 * field, so a change to one needs the same change in the other.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element.Audit;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using static Report.Tests.Audit.AuditData;

namespace Report.Tests.Audit
{
	/// <summary>The audit configuration written and read back as the report and the audit grade management do.</summary>
	public class AuditConfigurationTests
	{
		/// <summary>
		/// The fixture folder below the test assembly's folder, from which the data files named in
		/// the tests are read.
		/// </summary>
		private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audit", "Data");

		/// <summary>A configuration with the settings that only some writers keep: user defined bundles, a supplier mode off, a grade type, a nominal point count beyond 16 bits.</summary>
		private static AuditConfiguration Sample()
		{
			var configuration = Configuration();
			configuration.AuditGradeType = AuditGradeType.AverageDeviation;
			configuration[0].AuditBundleMode = AuditBundleMode.UserdefinedBundles;
			configuration[0].UserDefinedAuditBundles.Add(AuditBundle.CreateCustomBundle("First half", new DateTime(2024, 3, 1), new DateTime(2024, 3, 15)));
			configuration[0].GetAuditFunction("Doors").NominalMeasPoints.Add(new AuditNominalMeasPoint("Gate 3", 70000));
			return configuration;
		}

		private static void AssertSameAsSample(AuditConfiguration read)
		{
			Assert.Equal(AuditGradeType.AverageDeviation, read.AuditGradeType);
			var phase = Assert.Single(read);
			Assert.Equal("Series", phase.BuildPhaseName);
			Assert.Equal(new DateTime(2024, 3, 31), phase.EndTime);
			// The 3.0 is derived, not set: DesiredEndGrade 2.5 with YellowRange 20 gives 2.5 * 1.2
			// = 3.0, compared to 9 decimals.
			Assert.Equal(3.0, phase.EndYellowStatus, 9);
			Assert.Equal(MissingMeaspointStrategy.CountsAsOOT, phase.MissingMeaspointStrategy);
			Assert.Equal(AuditBundleMode.UserdefinedBundles, phase.AuditBundleMode);
			Assert.Equal("First half", Assert.Single(phase.UserDefinedAuditBundles).Name);
			Assert.Equal(new[] { "Doors", "Paint" }, phase.AuditFunctions.Select(f => f.Name));
			Assert.Equal(2.0, phase.GetAuditFunction("Doors").Weight);
			// Gate 1's 20 comes from Configuration and Gate 3's 70000 from Sample, so both the
			// shared setting and the added one must come back.
			Assert.Equal(20, phase.GetAuditFunction("Doors").GetNominalMeasPointsFor("Gate 1"));
			Assert.Equal(70000, phase.GetAuditFunction("Doors").GetNominalMeasPointsFor("Gate 3"));
		}

		[Fact]
		public void ConfigurationStoredInTheReportsUserDataReadsBackTheSame()
		{
			// As the report writes its user data: each item with its type, inside the report of the current version.
			var stream = new MemoryStream();
			using (var node = Serializer.CreateXmlStreamSerializer(stream))
			{
				node.WriteStartElementWithVersion("Report", Zenlelio.WELVIREL.NGPS.Report.SaveVersion);
				node.PushNode("UserData");
				node.PushNode("Item");
				node.WriteStringAttribute("Key", "AuditConfiguration");
				var configuration = Sample();
				// Written before the data, so that reading can first create the object from this
				// type info and then fill it with Deserialize.
				node.WriteTypeInfo(configuration);
				configuration.Serialize(node);
				// Closes Item, UserData and Report in turn; reading starts only after the using
				// block has disposed the serializer.
				node.PopNode();
				node.PopNode();
				node.PopNode();
			}

			// Rewinds the stream; otherwise the deserializer would start at its end and find no
			// nodes.
			stream.Position = 0;
			var item = Deserializer.CreateXmlStreamDeserializer(stream).ReadNodes().Single().ReadNodes("Item").Single();
			var read = (AuditConfiguration)item.CreateObjectFromTypeInfo();
			item.Deserialize(read);

			AssertSameAsSample(read);
		}

		[Fact]
		public void ConfigurationSavedToAFileLoadsBackTheSame()
		{
			// A fresh name per run, so the test never reads a file left by an earlier run; finally
			// deletes it even when an assertion fails.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			try
			{
				Sample().Save(path);

				AssertSameAsSample(AuditConfiguration.Load(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void OldReportsConfigurationIsCreatedByItsTypeNameAndReadInTheOldFormat()
		{
			var dataProvider = Deserializer.CreateXmlStreamDeserializer(File.ReadAllText(Path.Combine(DataFolder, "OldReport.xml")));
			var node = dataProvider.ReadNodes().Single(n => n.Name == "AuditConfiguration");

			// As DataProviderFactory reads the node: the type is named, the engine does not reference the audit assembly.
			var configuration = (ISerializable)Activator.CreateInstance(String2Type.StringToType("Elements:Zenlelio.WELVIREL.NGPS.Element.Audit.AuditConfiguration"));
			node.Deserialize(configuration);

			var read = Assert.IsType<AuditConfiguration>(configuration);
			Assert.Equal(AuditGradeType.Qualitative, read.AuditGradeType);
			var phase = Assert.Single(read);
			Assert.Equal(AuditBundleMode.AutomaticBundles, phase.AuditBundleMode);
			var doors = Assert.Single(phase.AuditFunctions);
			// GetNominalMeasPointsFor gives an int?, hence the nullable array; Gate 2's 12 is only
			// in the old file.
			Assert.Equal(new int?[] { 20, 12 }, new[] { "Gate 1", "Gate 2" }.Select(doors.GetNominalMeasPointsFor));
		}

		[Fact]
		public void LoadReadsTheFirstFormatRefusesNewerFilesAndIgnoresOthers()
		{
			// Unversioned.xml carries no version, yet Load reads it; its one function has weight
			// 2.
			var first = AuditConfiguration.Load(Path.Combine(DataFolder, "Unversioned.xml"));
			Assert.Equal(2.0, Assert.Single(Assert.Single(first).AuditFunctions).Weight);

			// A missing file and a file of another kind (the audit database) each give an empty
			// configuration rather than an error.
			Assert.Empty(AuditConfiguration.Load(Path.Combine(DataFolder, "Missing.xml")));
			Assert.Empty(AuditConfiguration.Load(Path.Combine(DataFolder, "Audits.xml")));

			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			try
			{
				// A version above the ones this code writes makes Load throw, and the exception
				// carries the version found in the file.
				File.WriteAllText(path, "<AuditConfiguration Version=\"99.0\" />");
				var error = Assert.Throws<AuditConfigTooNewException>(() => AuditConfiguration.Load(path));
				Assert.Equal(new Version(99, 0), error.ConfigVersion);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
