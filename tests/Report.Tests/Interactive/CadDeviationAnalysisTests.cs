using System;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis;
using Zenlelio.WELVIREL.PiWeb.Common.Units;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;

namespace Report.Tests.Interactive
{
	/// <summary>
	/// The parts of the CAD deviation analysis that need no WPF at run time: which merge the element picks for the
	/// measured models, the keys of the statistics it computes from their deviation values, and the units those
	/// values are shown in. Loading the meshes themselves, the element and its colour scales need WPF.
	/// </summary>
	public class CadDeviationAnalysisTests
	{
		private static readonly Guid Triangulation = new Guid("7a7a7a7a-0000-0000-0000-000000000001");

		private static MeshModelMetadata Model(Guid triangulationHash, bool deviation = true, int parts = 1) => new MeshModelMetadata
		{
			TriangulationHash = triangulationHash,
			PartCount = parts,
			MeshValueEntries = deviation ? new[] { new MeshValueEntry(MeshValueEntry.DeviationDataType, "deviation.dat", null, "mm") } : new MeshValueEntry[0]
		};

		/// <summary>The merger as the element builds it, with the element's strategy (internal to the part).</summary>
		private static MeshModelMerger Merger(string strategy, params MeshModelMetadata[] metadata)
		{
			var type = typeof(MeshModelMerger).Assembly.GetType("Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis." + strategy, true);
			return new MeshModelMerger(Enumerable.Empty<MeshModel>(), metadata, (IMeshModelMergeStrategy)Activator.CreateInstance(type, true), false);
		}

		/// <summary>The element tries the exact merge first and the heuristic one only when that fails.</summary>
		private static string ChosenMerge(params MeshModelMetadata[] metadata) =>
			Merger("EqualMeshMergeStrategy", metadata).CanMerge() ? "exact" : Merger("HeuristicalMergeStrategy", metadata).CanMerge() ? "heuristic" : "none";

		[Fact]
		public void MeasurementsOnOneTriangulationMergeExactlyAndOthersByHeuristics()
		{
			Assert.Equal("exact", ChosenMerge(Model(Triangulation), Model(Triangulation), Model(Triangulation, deviation: false)));
			Assert.Equal("heuristic", ChosenMerge(Model(Triangulation), Model(Guid.NewGuid())));
		}

		[Fact]
		public void ModelsWithoutDeviationsOrWithSeveralPartsAreNotMergedAndAMissingHashNeedsHeuristics()
		{
			Assert.Equal("none", ChosenMerge(Model(Triangulation, deviation: false), Model(Triangulation, deviation: false)));
			Assert.Equal("none", ChosenMerge(Model(Triangulation), Model(Triangulation, parts: 2)));
			Assert.Equal("heuristic", ChosenMerge(Model(Triangulation, parts: 3, deviation: false), Model(Guid.Empty)));
			Assert.Equal("heuristic", ChosenMerge(Model(Guid.Empty), Model(Guid.Empty)));
		}

		[Fact]
		public void ACadModelOfSeveralPartsOnTheMeasuredTriangulationIsMergedByHeuristics()
		{
			Assert.Equal("heuristic", ChosenMerge(Model(Triangulation), Model(Triangulation, deviation: false, parts: 2)));
		}

		[Fact]
		public void AHeuristicMergeTakesTheMeasuredDeviationsAndLeavesOutACadModelOfSeveralParts()
		{
			var deviations = new MeshValueList(new MeshValue[0], new MeshValueEntry(MeshValueEntry.DeviationDataType, "deviation.dat", null, "mm"));
			MeshModelPart Part(params MeshValueList[] values) => new MeshModelPart(new MeshModelMetadata { TriangulationHash = Triangulation }, new Mesh[0], null, values);
			var cad = new MeshModel(null, new[] { Part(), Part() });
			var measured = new MeshModel(null, new[] { Part(deviations) });
			var strategy = (IMeshModelMergeStrategy)Activator.CreateInstance(typeof(MeshModelMerger).Assembly.GetType("Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.HeuristicalMergeStrategy", true), true);

			var result = new MeshModelMerger(new[] { cad, measured }, new[] { cad.Metadata, measured.Metadata }, strategy, true).Merge();

			Assert.Same(measured, result.ExtractionRecord.GetOriginalSource(result.Part.MeshValues.Single()));
		}

		[Fact]
		public void EachStatisticIsLookedUpUnderTheKeyTheCalculatorWritesItUnder()
		{
			var types = (StatisticsDataType[])Enum.GetValues(typeof(StatisticsDataType));

			Assert.All(types, type => Assert.Equal(type, type.ConvertToString().ConvertToDataType()));
			Assert.Equal(StatisticsCalculator.StatisticsDataTypes.OrderBy(k => k), types.Where(t => t != StatisticsDataType.Deviation).Select(t => t.ConvertToString()).OrderBy(k => k));
			Assert.Equal(MeshValueEntry.DeviationDataType, StatisticsDataType.Deviation.ConvertToString());
			Assert.Throws<ArgumentOutOfRangeException>(() => "Mean".ConvertToDataType());
		}

		[Fact]
		public void DeviationValuesAreShownInTheFirstDisplayUnitTheirUnitConvertsTo()
		{
			// the units as the element sets them up, with lengths shown in millimetres
			var repository = new UnitRepository(UnitRepository.Default);
			var parser = new UnitParser(repository);
			parser.TryParseUnit("mm", out var mm);
			var converter = new DisplayValueUnitConverter(parser, new UnitConverterService(repository)) { TargetDisplayUnits = new[] { mm } };
			var scale = new ColorScale("deviation", new MeshColor(128, 128, 128), new[] { new ColorScaleEntry(-250f, new MeshColor(0, 0, 255)), new ColorScaleEntry(250f, new MeshColor(255, 0, 0)) });

			Assert.Equal((0.25, "mm"), converter.DisplayUnitValueHandler(250, "µm"));
			Assert.Equal(new[] { -0.25f, 0.25f }, converter.AdjustColorScaleToUnit(scale, "µm").Entries.Select(e => e.Value));
			Assert.Equal((250.0, "furlong"), converter.DisplayUnitValueHandler(250, "furlong"));
			Assert.Equal((250.0, ""), converter.DisplayUnitValueHandler(250, null));
			Assert.Same(scale, converter.AdjustColorScaleToUnit(scale, ""));
		}
	}
}
