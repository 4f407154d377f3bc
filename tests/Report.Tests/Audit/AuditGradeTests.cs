using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using global::Audit;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element.Audit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using static Report.Tests.Audit.AuditData;

namespace Report.Tests.Audit
{
	/// <summary>The audit grades, computed as the audit elements compute them, from the audit measurements of Audits.xml.</summary>
	public class AuditGradeTests
	{
		private static AuditValueCollection[] Grades(AuditConfiguration configuration)
		{
			var service = Connect();
			return AuditHelper.CalculateAuditGrades(service, RawData(service), configuration, Measurements(service)).ToArray();
		}

		[Fact]
		public void EachMeasurementIsGradedPerAuditFunctionAndRatedAgainstItsBuildPhase()
		{
			var grades = Grades(Configuration());

			Assert.Equal(2, grades.Length);
			Assert.Equal(Body, grades[0].Part);
			Assert.Equal(new Version(1, 0), grades[0].OutlierVersion);

			// Doors: 2 of 18 out of tolerance, 2 of the 20 points the phase expects at Gate 1 missing (counted as out of
			// tolerance): 4 / 20 * 10 + 1 = 3, yellow; one outlier beyond 1.2 (1.5; 1.1 is not) makes it negative.
			var doors = grades[0].GetAuditValueFor("doors");
			Assert.Equal(3.0, doors.Value, 9);
			Assert.Equal(1, doors.Outlier);
			Assert.Equal(AuditValueStatus.Yellow, doors.Status);
			Assert.Equal(-3.0, doors.DisplayValue, 9);

			// Paint: 2 of 10, grade 3, but two outliers (1.3 and 1.25, the function named in other case) make it red.
			var paint = grades[0].GetAuditValueFor("Paint");
			Assert.Equal(3.0, paint.Value, 9);
			Assert.Equal(2, paint.Outlier);
			Assert.Equal(AuditValueStatus.Red, paint.Status);

			// The second measurement has no outlier list: all 20 doors points in tolerance give the best grade, 1.
			var doors2 = grades[1].GetAuditValueFor("Doors");
			Assert.Equal(1.0, doors2.Value, 9);
			Assert.Equal(AuditValueStatus.Green, doors2.Status);
			Assert.False(doors2.IsNegative);
			Assert.Null(grades[1].OutlierVersion);
		}

		[Fact]
		public void MonthBundleAveragesTheGradesOfItsMeasurements()
		{
			var configuration = Configuration();
			var phase = configuration[0];
			var data = new AuditDataObject { Configuration = configuration };
			data.Audits.AddRange(Grades(configuration));

			var bundles = data.CreateBuildPhaseData(phase, AuditBundleMeasurementRange.Month).Bundles;

			var march = Assert.Single(bundles);
			Assert.Equal(2, march.NumberOfMeasurements);
			// Doors: (3 + 1) / 2 = 2, green; the outlier of the first measurement still makes the average negative.
			var doors = march.GetAuditValueFor("Doors");
			Assert.Equal(2.0, doors.Value, 9);
			Assert.Equal(AuditValueStatus.Green, doors.Status);
			Assert.True(doors.IsNegative);
			// All functions, each measurement weighted by function weight (Doors 2, Paint 1): (3 + (2 + 2) / 3) / 2.
			Assert.Equal((3.0 + 4.0 / 3) / 2, march.GetAuditValueFor(phase.AuditFunctions).Value, 9);
			// The group Body merges the counts of its functions per measurement: (4 + 2) / 30 and 1 / 30 in tolerance.
			var group = Assert.Single(march.GetFunctionGroupAverages().Values);
			Assert.Equal(((6.0 / 30 * 10 + 1) + (1.0 / 30 * 10 + 1)) / 2, group.Value, 9);
		}

		[Fact]
		public void OutlierReportMarksTheOutliersOfTheBuildPhasesWeightedFunctions()
		{
			var service = Connect();
			var measurements = Measurements(service);
			var outliers = AuditHelper.FetchOutlierInfos(RawData(service), measurements)[measurements[0].UUID];

			var inPhase = ExtractOutlierPaths(outliers, measurements[0].Time.Value, Configuration());

			// Beyond 1.2: Hinge and Gloss by their paths, Shade (no path) by its name; Lock (1.1) is no outlier.
			Assert.Equal(new[] { "Body/Doors", "Body/Paint", "Shade" }, inPhase.Select(p => p.ToString().Trim('/')).OrderBy(p => p));

			// Outside every build phase the tolerance itself is the limit.
			var outside = ExtractOutlierPaths(outliers, new DateTime(2024, 5, 1), Configuration());
			Assert.Contains(outside, p => p.Name == "Lock");
		}

		[Theory]
		[InlineData(AuditGradeType.Quantitative, MissingMeaspointStrategy.CountsAsOOT, 4.0 / 20 * 10 + 1)]
		[InlineData(AuditGradeType.Quantitative, MissingMeaspointStrategy.Ignore, 2.0 / 18 * 10 + 1)]
		// The outliers' excess over the tolerance per point out of tolerance: (0.5 + 0.1) / 2 * 10 + 1.
		[InlineData(AuditGradeType.Qualitative, MissingMeaspointStrategy.CountsAsOOT, 4.0)]
		// The root of the mean squared relative deviation: the outlier list's 8 over 18 measured points.
		[InlineData(AuditGradeType.AverageDeviation, MissingMeaspointStrategy.CountsAsOOT, 2.0 / 3)]
		public void GradeFollowsTheGradeTypeAndTheMissingPointStrategy(AuditGradeType type, MissingMeaspointStrategy strategy, double doorsGrade)
		{
			var configuration = Configuration();
			configuration.AuditGradeType = type;
			configuration[0].MissingMeaspointStrategy = strategy;

			Assert.Equal(doorsGrade, Grades(configuration)[0].GetAuditValueFor("Doors").Value, 9);
		}

		[Fact]
		public void AverageDeviationGradesWithoutAnOutlierListOfVersion1AreLeftOutOfTheBundle()
		{
			var configuration = Configuration();
			configuration.AuditGradeType = AuditGradeType.AverageDeviation;
			var grades = Grades(configuration);

			// The second measurement has no outlier list, so no deviation factors: its grades are hidden ...
			Assert.Null(grades[1].GetAuditValueFor("Doors"));
			Assert.True(grades[1].HasInvalidValueFor("Doors"));
			// ... and the bundle gives no average rather than one of the first measurement alone.
			var bundle = new AuditBundleData(configuration[0], AuditBundle.CreateMonthBundle(new DateTime(2024, 3, 1)), new SortedList<AuditValueCollection>(grades));
			Assert.Null(bundle.GetAuditValueFor("Doors"));
			Assert.False(bundle.HasAuditValueFor("Doors"));
		}

		[Fact]
		public void AuditFunctionsFollowTheCatalogKeepingTheirSettingsAndOrder()
		{
			var configuration = Configuration();
			var phase = configuration[0];
			phase.AuditFunctions.Reverse();
			phase.AuditFunctions.Add(new AuditFunction("Roof"));

			configuration.UpdateFunctions(Connect());

			// Roof is no longer in the catalog; the others keep their order and settings and take the catalog's priority.
			Assert.Equal(new[] { "Paint", "Doors" }, phase.AuditFunctions.Select(f => f.Name));
			Assert.Equal(new[] { "B", "A" }, phase.AuditFunctions.Select(f => f.Priority));
			Assert.Equal(20, phase.GetAuditFunction("Doors").GetNominalMeasPointsFor("Gate 1"));
		}

		/// <summary>The outlier report's choice of the paths to mark (AuditGradesOutlierReportCreator; the marking itself needs a report, so WPF).</summary>
		private static HashSet<PathInformation> ExtractOutlierPaths(OutlierList outliers, DateTime time, AuditConfiguration configuration) =>
			(HashSet<PathInformation>)typeof(AuditGradesOutlierReportCreator)
				.GetMethod("ExtractOutlierPaths", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { outliers, time, configuration });
	}
}
