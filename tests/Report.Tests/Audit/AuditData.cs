using System;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Audit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;

namespace Report.Tests.Audit
{
	/// <summary>
	/// The audit measurements of Audit/Data/Audits.xml, read through the services that DataProviderFactory joins (the
	/// audit elements themselves need WPF at run time), and the build phase they are rated against.
	/// </summary>
	internal static class AuditData
	{
		public static readonly string DatabaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audit", "Data", "Audits.xml");

		public static readonly PathInformation Body = new PathInformation(PathElement.Part("Body"));

		public static DataProviderInspectionPlanService Connect()
		{
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			service.BaseModel.Connect(new DatabaseConnection { DatabaseUrl = DatabaseFile }, LoginRequestHandlerFactory.CreateWithoutContext());
			return service;
		}

		/// <summary>The raw data service as DataProviderFactory makes it.</summary>
		public static IRawDataService RawData(DataProviderInspectionPlanService service) =>
			new InterningRawDataService(new InspectionPlanModelBasedRawDataService(service.InspectionPlanModel));

		/// <summary>The measurements of Body with the values of all its characteristics, oldest first.</summary>
		public static GroupedMeasurement[] Measurements(DataProviderInspectionPlanService service)
		{
			var part = service.GetEntity(Body);
			var characteristics = service.GetLeafCharacteristicsOf(part, false).ToArray();
			var store = new MeasurementStore(service, QualityDatabaseFactory.Instance);
			using (var database = QualityDatabaseFactory.Instance.CreateQualityDatabase(service.Connection, LoginRequestHandlerFactory.CreateWithoutContext()))
				store.AddMeasurements(database.DataServiceRest.GetMeasurementValues(null, new MeasurementValueFilterAttributes { PartUuids = new[] { part.Uuid } }).Result);

			return store.Select(m => new GroupedMeasurement(m, characteristics, false)).OrderBy(m => m.Time).ToArray();
		}

		/// <summary>
		/// March 2024: grades up to 2.5 are green, up to 3.0 (20 % above) yellow; more than one outlier (beyond 1.2 times
		/// the tolerance) makes a grade red, any outlier negative. Missing points count as out of tolerance; Doors expects
		/// 20 points at Gate 1.
		/// </summary>
		public static AuditConfiguration Configuration()
		{
			var doors = new AuditFunction("Doors") { Weight = 2, Group = "Body" };
			doors.NominalMeasPoints.Add(new AuditNominalMeasPoint("Gate 1", 20));
			var phase = new AuditBuildPhase
			{
				BuildPhaseName = "Series",
				StartTime = new DateTime(2024, 3, 1),
				EndTime = new DateTime(2024, 3, 31),
				DesiredStartGrade = 4,
				DesiredEndGrade = 2.5,
				YellowRange = 20,
				OutlierFactor = 1.2,
				RedRangeOutlierCount = 1,
				NegativeRangeOutlierCount = 0,
				MissingMeaspointStrategy = MissingMeaspointStrategy.CountsAsOOT,
				AuditBundleMode = AuditBundleMode.AutomaticBundles,
				AuditFunctions = { doors, new AuditFunction("Paint") { Weight = 1, Group = "Body" } }
			};
			return new AuditConfiguration { phase };
		}
	}
}
