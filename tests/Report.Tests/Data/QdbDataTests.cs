/*
 * Runs the quality database layer against the test database reached through Connect. The tests
 * cover reading parts and characteristics of the inspection plan, searching measurements with
 * attribute conditions and per-part limits, inspection plan filter matching, version comments,
 * measurement statistic variables, aggregated values, the selection description and the DFQ
 * transfer file. OperatorIs builds the equality condition on measurement attribute 8 that several
 * searches pass to LastOf. Search, Fetch and the paths come through the static import of
 * MeasurementData.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using InspectionPlanFilter = Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.QdbExplorer.Dfq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
using static Report.Tests.Data.MeasurementData;

namespace Report.Tests.Data
{
	/// <summary>The inspection plan, the measurement search and the system variables of the quality database.</summary>
	public class QdbDataTests
	{
		/// <summary>
		/// Takes the measurement attribute definition with key 8 from the service's configuration
		/// and compares it for equality with the given text.
		/// </summary>
		private static AttributeConditionDescription OperatorIs(DataProviderInspectionPlanService service, string name) =>
			new AttributeConditionDescription(service.Configuration.GetDefinition(Entity.Measurement, 8), Operation.Equal, name);

		[Fact]
		public void ConnectedServiceReadsThePartsAndCharacteristicsBelowAPath()
		{
			var service = Connect();

			Assert.True(service.IsConnected);
			var block = service.GetEntity(Block);
			// Not deep: sub parts are entered, characteristics are not.
			Assert.Equal(new[] { "Cover", "Hole", "Length", "Position", "Width" }, service.GetChildrenOf(block, false, false).Select(e => e.Path.Name).OrderBy(n => n));
			// Leaves only: Position gives way to X, parts themselves are left out.
			Assert.Equal(new[] { "Hole", "Length", "Width", "X" }, service.GetLeafCharacteristicsOf(block, false).Select(e => e.Path.Name).OrderBy(n => n));
			// The path is built with +: Block, then part Cover, then characteristic Hole.
			var hole = service.GetEntity(Block + PathElement.Part("Cover") + PathElement.Char("Hole"));
			// The parent part is the nearest part above the characteristic, Cover, not Block.
			Assert.Equal("Cover", service.GetParentPart(hole).Path.Name);
		}

		[Fact]
		public void ASelectedCharacteristicBringsAllItsSubCharacteristicsOnceThePlanIsFetched()
		{
			var model = Connect().BaseModel;
			var flatness = new PathInformation(PathElement.Part("Plate"), PathElement.Char("Flatness"));
			// The whole plan is fetched before the selection is expanded from the model.
			model.FetchAll();

			// The result holds Flatness itself as well as every characteristic below it.
			Assert.Equal(new[] { "Corner", "Flatness", "Zone" }, new[] { flatness }.GetSelectedCharacteristicsWithChildren(model).Select(p => p.Name).OrderBy(n => n));
		}

		[Fact]
		public void SearchKeepsThePartsMeasurementsThatMatchTheFilterNewestFirstUpToTheLimit()
		{
			var service = Connect();
			var block = service.GetEntity(Block);

			// LastOf(2, …) keeps the two newest measurements of Block whose attribute 8 equals the
			// name.
			var found = Search(service, LastOf(2, OperatorIs(service, "Anna")), block.Uuid);

			// Newest first; times are compared in UTC so the local time zone does not matter.
			Assert.Equal(new[] { new DateTime(2024, 1, 4, 8, 0, 0), new DateTime(2024, 1, 3, 8, 0, 0) }, found.Select(m => m.Time.Value.ToUniversalTime()));
			Assert.All(found, m => Assert.Equal(block.Uuid, m.PartUuid));
		}

		[Fact]
		public void SearchWithoutAMatchFindsNothing()
		{
			var service = Connect();

			// With no matching measurement, the search returns an empty result and does not throw.
			Assert.Empty(Search(service, LastOf(5, OperatorIs(service, "Nobody")), service.GetEntity(Block).Uuid));
		}

		[Fact]
		public void TheLastMeasurementsAreCountedPerPart()
		{
			var service = Connect();

			// With two parts and LastOf(1), one measurement of each part comes back, two in all,
			// rather than one overall.
			var found = Search(service, LastOf(1), service.GetEntity(Block).Uuid, service.GetEntity(new PathInformation(PathElement.Part("Plate"))).Uuid);

			Assert.Equal(new[] { 4, 5 }, found.Select(m => m.Time.Value.ToUniversalTime().Day).OrderBy(d => d));
		}

		[Fact]
		public void AConditionOnAnUnknownAttributeIsLeftOutOfTheSearch()
		{
			var service = Connect();
			// The text holds two conditions joined by +. The first names key 999, which the
			// measurement attributes lack, so its definition stays null.
			var conditions = ConditionDescriptionParser.Parse("999 = [x]+8 = [Ben]", service.Configuration.MeasurementAttributes, new FieldDefinition[0]).Cast<AttributeConditionDescription>().ToArray();

			Assert.Null(conditions[0].Definition);
			// The search skips the condition without a definition rather than failing or matching
			// nothing, so only the key-8 condition applies.
			var found = Search(service, LastOf(5, conditions), service.GetEntity(Block).Uuid);

			Assert.Equal("Ben", Assert.Single(found).GetAttributeValue(8));
		}

		[Fact]
		public void InclusiveTextConditionsKeepAnEntityWithTheSameText()
		{
			var service = Connect();
			// The definition of part attribute 1001, whose value on Block is the text compared
			// below.
			var partNumber = service.Configuration.GetDefinition(Entity.Part, 1001);

			// Both inclusive operators must accept a value equal to the compared text.
			foreach (var operation in new[] { Operation.GreaterThanOrEqual, Operation.LessThanOrEqual })
				Assert.True(new InspectionPlanFilter { CharacteristicCriterias = new[] { new AttributeConditionDescription(partNumber, operation, "B-100") } }.IsDirectMatch(service.GetEntity(Block)));
		}

		[Fact]
		public void AVersionNoteOnASecuredDatabaseNamesTheUserWhoSignedInWithAPassword()
		{
			var connection = new DatabaseConnection { DatabaseUrl = "https://qdb.example/secured", ClientAuthenticationMode = ClientAuthenticationMode.None };
			// The credential goes into the process-wide default cache for the connection's URI,
			// where the comment generator looks up the user.
			CredentialCache.Default.AddCredential(new Uri(connection.DatabaseUrl), new UsernamePasswordCredential("alice", "secret"));

			// The cached user name, in brackets, is put in front of the comment.
			Assert.Equal("[alice]: Part added", VersionInfoCommentGenerator.AddUsernameToVersionInfoComment(connection, true, "Part added"));
		}

		[Fact]
		public void MeasurementStatisticVariablesCountTheValuesOfTheGivenCharacteristicsByStatus()
		{
			var service = Connect();
			var criteria = LastOf(4);
			var views = Fetch(service, criteria, Block);
			var variables = new SystemVarCollection();
			new SystemVarParser(variables).IncludeMembers(new MeasurementStatisticSystemVars(service, new DataProviderInspectionPlanModelBasedSettingsService(service.BaseModel), new GlobalSearchCriteria(criteria), new SimpleSingletonInstanceContainer()));
			// The user data narrows the statistics to Length and Width over the four fetched
			// measurements.
			var userData = new PiWebSystemVarUserData(new MeasurementDataUserData(new[] { service.GetEntity(Length), service.GetEntity(Width) }, views));

			// The out variable from parsing is discarded; only the value is checked.
			object Eval(string expression) => SystemExpressionEngine.ThreadInstance.ParseAndEval(variables, userData, expression, out SystemVar _);

			// Length 10.00 10.05 10.20 9.95 in 9.9..10.1; Width 5.00 5.20 5.08 4.95 in 4.9..5.1, warning beyond 75 %.
			Assert.Equal(4, Eval("${Qdb.TotalMeasurementCount}"));
			// 4 measurements times 2 characteristics give 8 values.
			Assert.Equal(8, Eval("${Qdb.Measurement.Values}"));
			// The errors are Length's 10.20 and Width's 5.20, both beyond their upper limits.
			Assert.Equal(2, Eval("${Qdb.Measurement.ValuesError}"));
			// Only Width's 5.08 passes 5.075, the 75 % mark of its half tolerance.
			Assert.Equal(1, Eval("${Qdb.Measurement.ValuesWarn}"));
			// OK values are 8 − 2 − 1 = 5, and 5 / 8 = 62.5 %.
			Assert.Equal(62.5, Eval("${Qdb.Measurement.ValuesOkPercent}"));
		}

		[Fact]
		public void AnAggregatedMeasurementLeavesTheMeasuredValuesOfItsMeasurementAsTheyAre()
		{
			var width = Connect().GetEntity(Width);
			// Attribute 21003 holds the mean of an aggregated measurement.
			var value = new MeasurementValue(Guid.NewGuid(), width, new[] { new AttributeValue(WellKnownKeys.Value.MeasuredValue, 5.2), new AttributeValue(21003, 5.1) });
			var measurement = new Measurement(value.MeasurementUuid, Guid.NewGuid(), new[] { value });
			// The grouping covers Width only; false is passed as its last argument.
			var grouped = new GroupedMeasurement(measurement, new[] { width }, false);

			// Mean selects the aggregated mean as the grouped value.
			grouped.SetAggregatedMeasuredValue(AggregatedValueSelectionType.Mean);

			// The grouped measurement reports the mean, 5.1.
			Assert.Equal(5.1, grouped[width.Uuid].Value);
			// The source measurement's own measured value stays 5.2, so the aggregation does not
			// write through.
			Assert.Equal(5.2, measurement[width.Uuid].GetDouble(WellKnownKeys.Value.MeasuredValue));
		}

		[Fact]
		public void TheSelectionDescriptionWritesABraceInAFilterValueAsItIs()
		{
			var service = Connect();

			// The filter value contains braces.
			var text = new QdbSelectionTypeConverter(service).ConvertToString(LastOf(4, OperatorIs(service, "{Anna}")));

			// The description ends with the value and its braces unchanged.
			Assert.EndsWith(" {Anna}", text);
		}

		[Fact]
		public void TheTransferFileNamesAPartWithoutANameAttributeAfterItsPathEvenWhenACharacteristicSitsUnderTheRoot()
		{
			// Height sits directly under the root; Block has no name attribute (key 1002).
			var plan = new InspectionPlanCollection(new InspectionPlanBase[]
			{
				new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = PathInformation.Root + PathElement.Char("Height") },
				new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = Block },
				new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Length },
			});
			var stream = new MemoryStream();

			// Writes the plan's description to the stream with an empty configuration and no
			// catalogs.
			new DfqWriter(stream, new Configuration(), new Catalog[0]).WriteDFD(plan);

			// Block's entry is taken from its path name, even though a characteristic under the
			// root comes before it.
			Assert.Contains("K1002/1 Block", Encoding.Default.GetString(stream.ToArray()));
		}
	}
}
