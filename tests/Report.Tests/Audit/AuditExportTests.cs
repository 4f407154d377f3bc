using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Audit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using static Report.Tests.Audit.AuditData;

namespace Report.Tests.Audit
{
	/// <summary>The audit grades Excel export of the audit wizard, read back from the file it writes.</summary>
	public class AuditExportTests
	{
		/// <summary>
		/// Exports the audit measurements of Body as the wizard's export view model does (the view model itself needs WPF
		/// at run time, through its messenger): their values fetched into a measurement store, whose measurements are
		/// exported. The cells of the sheet read back from the file, headers first.
		/// </summary>
		private static string[][] Export(AuditGradesExcelExportType mode, bool includeMeasurementAttributes)
		{
			var service = Connect();
			var store = new MeasurementStore(service, QualityDatabaseFactory.Instance);
			using (var database = QualityDatabaseFactory.Instance.CreateQualityDatabase(service.Connection, LoginRequestHandlerFactory.CreateWithoutContext()))
				store.AddMeasurements(database.DataServiceRest.GetMeasurementValues(null, new MeasurementValueFilterAttributes { PartUuids = new[] { service.GetEntity(Body).Uuid } }).Result, false);

			var file = Path.GetTempFileName();
			try
			{
				AuditGradesExcelExport.ExcelExport(Configuration(), service, RawData(service), store.ToArray(), file, mode, includeMeasurementAttributes, null, CancellationToken.None);

				XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
				return XDocument.Load(file).Descendants(ss + "Row").Select(row => row.Elements(ss + "Cell").Select(cell => cell.Value).ToArray()).ToArray();
			}
			finally
			{
				File.Delete(file);
			}
		}

		private static string[] Column(string[][] sheet, string caption) => sheet.Skip(1).Select(row => row[Array.IndexOf(sheet[0], caption)]).ToArray();

		[Fact]
		public void SingleValuesCarryTheTextsOfTheMeasurementAttributes()
		{
			var sheet = Export(AuditGradesExcelExportType.SingleValues, true);

			// A row per measurement and audit function, the attributes as their values show them.
			Assert.Equal(new[] { "Gate 1", "Gate 1", "Gate 1", "Gate 1" }, Column(sheet, "Inspection point"));
			Assert.Equal(new[] { "P-1", "P-1", "P-2", "P-2" }, Column(sheet, "Production number"));
		}

		[Fact]
		public void AttachmentPartsLayoutEndsTheMonthWithItsAverage()
		{
			var sheet = Export(AuditGradesExcelExportType.PatchWorkAttachementParts, false);

			// Body over all functions, per measurement: 6 of 30 points out of tolerance (3, negative: outliers) and 1 of 30;
			// then March's average of the function group Body, negative with the outliers of the first measurement.
			var body = Assert.Single(sheet.Skip(1));
			Assert.Equal(new[] { "Series", "Body" }, body.Take(2));
			Assert.Equal(new[] { -3, 1 + 1.0 / 3, -(3 + 1 + 1.0 / 3) / 2 }.Select(v => Math.Round(v, 9)), body.Skip(2).Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 9)));
			Assert.StartsWith("Ø", sheet[0].Last());
		}
	}
}
