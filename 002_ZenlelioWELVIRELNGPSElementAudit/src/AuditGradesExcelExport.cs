/*
 * Exports audit grades of measurements to a spreadsheet: the grades are computed once, sorted by
 * time, then a single DataTable is built in the chosen layout and a view of it is handed to the
 * exporter. Progress goes to a notifier in nested scopes, and the cancellation token is checked
 * between steps and for each row. All table builders share AddColumn, which gives each column a
 * stable key as its name and takes its caption from the localized resources unless one is passed.
 * The two patchwork layouts first bundle the grades per build phase, then add that phase's bundle
 * columns while walking the phases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Writes the audit grades of measurements to a spreadsheet file, in one of the layouts of
	/// <see cref="AuditGradesExcelExportType"/>:
	/// <list type="bullet">
	/// <item>SingleValues: a row per measurement and audit function with the grade and its counts.</item>
	/// <item>SingleValuesSeries: a row per measurement, a grade column per audit function.</item>
	/// <item>PatchworkBody: a row per build phase and audit function, a grade column per month.</item>
	/// <item>PatchWorkAttachementParts: a row per build phase and part, a grade column per measurement, with the monthly averages.</item>
	/// <item>PatchworkAttachementPartsWithPreMonth: as before, the averages taken from the previous month.</item>
	/// </list>
	/// The grades are counted as the audit elements count them, outliers included.
	/// </summary>
	public static class AuditGradesExcelExport
	{
		/// <summary>
		/// Needs a configuration, an inspection plan service and a non-empty target path; null
		/// measurements export an empty table, and a null notifier is replaced. Cancellation
		/// surfaces as an OperationCanceledException before the file is written.
		/// </summary>
		public static void ExcelExport(AuditConfiguration auditConfiguration, IInspectionPlanService inspectionPlanService, IRawDataService rawDataService, Measurement[] measurements, string targetPath, AuditGradesExcelExportType type, bool includeMeasurementAttributes, INotifier notifier, CancellationToken ct)
		{
			if (auditConfiguration == null)
				throw new ArgumentNullException(nameof(auditConfiguration));
			if (inspectionPlanService == null)
				throw new ArgumentNullException(nameof(inspectionPlanService));
			if (string.IsNullOrEmpty(targetPath))
				throw new ArgumentNullException(nameof(targetPath));

			notifier = notifier ?? new Notifier();
			// The whole run has a scope of 100: the grade calculation runs in a nested scope of
			// 60, and the later steps set 90 after the table is built and 100 after writing.
			using (notifier.PushScope(100))
			{
				// Runs before the grade calculation, which works on the same configuration.
				auditConfiguration.UpdateFunctions(inspectionPlanService);

				// Null measurements are dropped before grading.
				var groupedMeasurements = (measurements ?? new Measurement[0])
					.Where(m => m != null)
					.Select(m => new GroupedMeasurement(m, true))
					.ToArray();

				List<AuditValueCollection> audits;
				using (notifier.PushScope(60))
				{
					// Ordering by time here gives every layout its rows in chronological order,
					// since the builders keep the order of this list.
					audits = AuditHelper.CalculateAuditGrades(inspectionPlanService, rawDataService, auditConfiguration, groupedMeasurements)
						.OrderBy(a => a.Time)
						.ToList();
				}

				// Checked after the costly calculation, so a cancel does not go on to build a
				// table.
				ct.ThrowIfCancellationRequested();

				DataTable table;
				switch (type)
				{
					case AuditGradesExcelExportType.SingleValues:
						table = CreateSingleValuesTable(auditConfiguration, inspectionPlanService, audits, includeMeasurementAttributes, ct);
						break;
					case AuditGradesExcelExportType.SingleValuesSeries:
						table = CreateSingleValuesSeriesTable(auditConfiguration, inspectionPlanService, audits, includeMeasurementAttributes, ct);
						break;
					case AuditGradesExcelExportType.PatchworkBody:
						// Bundles per month, without monthly averages.
						table = CreatePatchworkBodyTable(CreateBuildPhaseData(auditConfiguration, audits, AuditBundleMeasurementRange.Month, false, false), ct);
						break;
					case AuditGradesExcelExportType.PatchWorkAttachementParts:
						// One bundle per measurement, with monthly average bundles added.
						table = CreatePatchworkPartsTable(CreateBuildPhaseData(auditConfiguration, audits, AuditBundleMeasurementRange.SingleMeasurement, true, false), ct);
						break;
					case AuditGradesExcelExportType.PatchworkAttachementPartsWithPreMonth:
						// As the previous layout, but with the averages taken from the previous
						// month.
						table = CreatePatchworkPartsTable(CreateBuildPhaseData(auditConfiguration, audits, AuditBundleMeasurementRange.SingleMeasurement, true, true), ct);
						break;
					// An undefined enum value ends the export before any file is written.
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}

				notifier.SetProgress(90);
				ct.ThrowIfCancellationRequested();

				ExcelExporter.ExportXML(new DataView(table), targetPath);
				notifier.SetProgress(100);
			}
		}

		/// <summary>
		/// One row per measurement and audit function; the Time and optional attribute columns come
		/// before the fixed ones.
		/// </summary>
		private static DataTable CreateSingleValuesTable(AuditConfiguration configuration, IInspectionPlanLookupService inspectionPlanLookupService, IReadOnlyCollection<AuditValueCollection> audits, bool includeMeasurementAttributes, CancellationToken ct)
		{
			var table = new DataTable(Get("AuditGrades"));
			var attributeColumns = AddMeasurementColumns(table, inspectionPlanLookupService, includeMeasurementAttributes);
			AddColumn(table, "Part", typeof(string));
			AddColumn(table, "BuildPhase", typeof(string));
			AddColumn(table, "AuditFunction", typeof(string));
			AddColumn(table, "AuditValue", typeof(double));
			AddColumn(table, "Status", typeof(string));
			AddColumn(table, "NominalMeasPoints", typeof(int));
			AddColumn(table, "ActualMeasPoints", typeof(int));
			AddColumn(table, "MissingMeasPoints", typeof(int));
			AddColumn(table, "OutOfTolerance", typeof(int));
			AddColumn(table, "Outlier", typeof(int));

			foreach (var audit in audits)
			{
				ct.ThrowIfCancellationRequested();

				// With no matching phase the BuildPhase cell stays empty, and SortByPhase orders
				// the values by name alone.
				var phase = configuration.GetBuildPhase(audit.Time);
				foreach (var value in SortByPhase(audit.Values, phase))
				{
					var row = table.NewRow();
					FillMeasurementColumns(row, audit, attributeColumns);
					row["Part"] = audit.Part?.Name;
					row["BuildPhase"] = phase?.BuildPhaseName;
					row["AuditFunction"] = value.AuditFunction;
					row["AuditValue"] = value.DisplayValue;
					row["Status"] = value.Status.ToString();
					// A null count is stored as DBNull so the cell is left empty.
					row["NominalMeasPoints"] = (object)value.NominalMeasPoints ?? DBNull.Value;
					row["ActualMeasPoints"] = value.ActualMeasPoints;
					row["MissingMeasPoints"] = value.MissingMeasPoints;
					row["OutOfTolerance"] = value.OutOfTolerance;
					row["Outlier"] = value.Outlier;
					table.Rows.Add(row);
				}
			}

			return table;
		}

		/// <summary>
		/// One row per measurement, with a grade column per audit function; measurements lacking a
		/// function leave that cell empty.
		/// </summary>
		private static DataTable CreateSingleValuesSeriesTable(AuditConfiguration configuration, IInspectionPlanLookupService inspectionPlanLookupService, IReadOnlyCollection<AuditValueCollection> audits, bool includeMeasurementAttributes, CancellationToken ct)
		{
			var table = new DataTable(Get("AuditGrades"));
			var attributeColumns = AddMeasurementColumns(table, inspectionPlanLookupService, includeMeasurementAttributes);
			AddColumn(table, "Part", typeof(string));
			AddColumn(table, "BuildPhase", typeof(string));

			// One column per audit function, in the order of the build phases; functions found
			// only in the measurements follow.
			var functionColumns = new Dictionary<string, DataColumn>(StringComparer.OrdinalIgnoreCase);
			// Names come first from the phases in their custom order, then from the measured
			// values; null and empty names are dropped.
			var functionNames = configuration
				.SelectMany(phase => phase.GetWeightedAuditFunctions(AuditFunctionSortType.Custom).Select(f => f.Name))
				.Concat(audits.SelectMany(a => a.Values.Select(v => v.AuditFunction)))
				.Where(name => !string.IsNullOrEmpty(name));
			foreach (var name in functionNames)
			{
				// Duplicates are skipped without regard to case, so the first spelling seen
				// becomes the caption. For example, phases giving Gap and Flush and values giving
				// gap and Edge yield F0 Gap, F1 Flush and F2 Edge.
				if (!functionColumns.ContainsKey(name))
				{
					// Column names are F plus a running count, so they stay unique whatever the
					// function text holds.
					functionColumns[name] = AddColumn(table, "F" + functionColumns.Count, typeof(double), name);
				}
			}

			foreach (var audit in audits)
			{
				ct.ThrowIfCancellationRequested();

				var row = table.NewRow();
				FillMeasurementColumns(row, audit, attributeColumns);
				row["Part"] = audit.Part?.Name;
				row["BuildPhase"] = configuration.GetBuildPhase(audit.Time)?.BuildPhaseName;
				foreach (var value in audit.Values)
				{
					// Values with a null or empty function have no column and are skipped; if a
					// measurement has two values of one function, differing only in case, the
					// later one wins.
					if (value.AuditFunction != null && functionColumns.TryGetValue(value.AuditFunction, out var column))
					{
						row[column] = value.DisplayValue;
					}
				}

				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// One row per build phase and weighted function. Each phase adds its own bundle columns,
		/// and rows already in the table get DBNull in the new columns, so each row fills only the
		/// columns of its own phase.
		/// </summary>
		private static DataTable CreatePatchworkBodyTable(IEnumerable<AuditBuildPhaseData> buildPhases, CancellationToken ct)
		{
			var table = new DataTable(Get("Patchwork"));
			AddColumn(table, "BuildPhase", typeof(string));
			AddColumn(table, "AuditFunction", typeof(string));
			AddColumn(table, "Weight", typeof(double));

			foreach (var phaseData in buildPhases)
			{
				var bundleColumns = AddBundleColumns(table, phaseData);
				foreach (var function in phaseData.BuildPhase.GetWeightedAuditFunctions(AuditFunctionSortType.Custom))
				{
					ct.ThrowIfCancellationRequested();

					var row = table.NewRow();
					row["BuildPhase"] = phaseData.Name;
					row["AuditFunction"] = function.Name;
					row["Weight"] = function.Weight;
					foreach (var bundleColumn in bundleColumns)
					{
						// A missing or invalid value leaves the cell empty.
						SetValue(row, bundleColumn.Value, bundleColumn.Key.GetAuditValueFor(function.Name));
					}

					table.Rows.Add(row);
				}
			}

			return table;
		}

		/// <summary>
		/// One row per build phase and part, with the bundle columns added per phase as in the body
		/// layout.
		/// </summary>
		private static DataTable CreatePatchworkPartsTable(IEnumerable<AuditBuildPhaseData> buildPhases, CancellationToken ct)
		{
			var table = new DataTable(Get("Patchwork"));
			AddColumn(table, "BuildPhase", typeof(string));
			AddColumn(table, "Part", typeof(string));

			foreach (var phaseData in buildPhases)
			{
				var bundleColumns = AddBundleColumns(table, phaseData);
				var functions = phaseData.BuildPhase.GetWeightedAuditFunctions(AuditFunctionSortType.Custom);
				foreach (var part in phaseData.AuditParts)
				{
					ct.ThrowIfCancellationRequested();

					var row = table.NewRow();
					row["BuildPhase"] = phaseData.Name;
					row["Part"] = part.Name;
					foreach (var bundleColumn in bundleColumns)
					{
						var bundle = bundleColumn.Key;
						// Average bundles show the month's average over the function groups, the
						// same for every part; the other bundles show the part's value grouped
						// over the phase's functions.
						SetValue(row, bundleColumn.Value, bundle.IsMonthlyAverageBundle ? GetMonthlyAverage(bundle, functions) : bundle.GetGroupedAuditValueFor(functions, part));
					}

					table.Rows.Add(row);
				}
			}

			return table;
		}

		/// <summary>
		/// The month's average of the functions: an average bundle holds one value per function group, over all parts,
		/// taken by the group's name as the patchwork's group rows take it.
		/// </summary>
		private static AuditValue GetMonthlyAverage(AuditBundleData bundle, IEnumerable<AuditFunction> functions)
		{
			// Each group is asked once: functions in groups A, A and B give two values to average.
			// A null result passes through, and SetValue then leaves the cell empty.
			var average = AverageAuditValue.CreateFrom(functions.Select(f => f.Group).Distinct().Select(group => bundle.GetAuditValueFor(group)));
			average?.UpdateStatus(bundle.BuildPhase);
			return average;
		}

		/// <summary>
		/// Bundles the grades as the patchwork does: the build phases that hold measurements, empty
		/// bundles trimmed at the start and end.
		/// </summary>
		private static List<AuditBuildPhaseData> CreateBuildPhaseData(AuditConfiguration configuration, IReadOnlyCollection<AuditValueCollection> audits, AuditBundleMeasurementRange range, bool showMonthlyAverage, bool usePrevMonthlyAverage)
		{
			// The parts are the distinct non-null parts of the grades, ordered by their text.
			var data = new AuditDataObject
			{
				Configuration = configuration,
				AuditParts = audits.Select(a => a.Part).FilterNull().Distinct().OrderBy(p => p.ToString()).ToArray()
			};
			data.Audits.AddRange(audits);
			data.OriginalMeasurements.AddRange(audits.Select(a => a.Measurement).FilterNull());

			var buildPhases = new SortedList<AuditBuildPhase>(data.GetBuildPhasesWithMeasurements());
			// A null result becomes an empty list, so the table then has only its fixed columns.
			return data.CreateBuildPhaseData(buildPhases, range, showMonthlyAverage, usePrevMonthlyAverage) ?? new List<AuditBuildPhaseData>();
		}

		/// <summary>
		/// Adds a column per bundle of the phase, headed by the bundle's name on one line.
		/// </summary>
		private static List<KeyValuePair<AuditBundleData, DataColumn>> AddBundleColumns(DataTable table, AuditBuildPhaseData phaseData)
		{
			var result = new List<KeyValuePair<AuditBundleData, DataColumn>>();
			foreach (var bundle in phaseData.Bundles)
			{
				// CRLF is replaced before LF; the other order would leave a stray carriage return.
				// For example, a name with one line break across two lines becomes one line with a
				// single space.
				var caption = (bundle.Name ?? "").Replace("\r\n", " ").Replace("\n", " ");
				// The name B plus the current column count is unique because the count grows with
				// each add: after three fixed columns the bundles become B3, B4 and so on, while
				// captions may repeat across phases.
				result.Add(new KeyValuePair<AuditBundleData, DataColumn>(bundle, AddColumn(table, "B" + table.Columns.Count, typeof(double), caption)));
			}

			return result;
		}

		/// <summary>
		/// Adds the time of the measurement, and with <paramref name="includeMeasurementAttributes"/>
		/// a column per measurement attribute of the database configuration.
		/// </summary>
		private static List<KeyValuePair<ushort, DataColumn>> AddMeasurementColumns(DataTable table, IInspectionPlanLookupService inspectionPlanLookupService, bool includeMeasurementAttributes)
		{
			// Time is always the first column of the single value layouts.
			AddColumn(table, "Time", typeof(DateTime));

			var result = new List<KeyValuePair<ushort, DataColumn>>();
			// Without a database configuration no attribute columns are added, even when they were
			// asked for.
			if (includeMeasurementAttributes && inspectionPlanLookupService.Configuration != null)
			{
				// Ordered by attribute key, named K plus the key, and captioned by the
				// description, or by the key number where there is no description.
				foreach (var definition in inspectionPlanLookupService.Configuration.MeasurementAttributes.OrderBy(d => d.Key))
				{
					var caption = string.IsNullOrEmpty(definition.Description) ? definition.Key.ToString() : definition.Description;
					result.Add(new KeyValuePair<ushort, DataColumn>(definition.Key, AddColumn(table, "K" + definition.Key, typeof(string), caption)));
				}
			}

			return result;
		}

		private static void FillMeasurementColumns(DataRow row, AuditValueCollection audit, IEnumerable<KeyValuePair<ushort, DataColumn>> attributeColumns)
		{
			row["Time"] = audit.Time;
			foreach (var attributeColumn in attributeColumns)
			{
				// A missing attribute leaves the cell empty.
				row[attributeColumn.Value] = (object)audit.GetAttribute(attributeColumn.Key) ?? DBNull.Value;
			}
		}

		/// <summary>
		/// The values of a measurement in the order of the build phase's functions; values of
		/// functions the phase does not know follow by name.
		/// </summary>
		private static IEnumerable<AuditValue> SortByPhase(IEnumerable<AuditValue> values, AuditBuildPhase phase)
		{
			// Without a phase the list is empty, so every value sorts by name alone.
			var functions = phase?.GetWeightedAuditFunctions(AuditFunctionSortType.Custom).Select(f => f.Name).ToList() ?? new List<string>();
			return values
				.OrderBy(v => { var index = functions.FindIndex(f => string.Equals(f, v.AuditFunction, StringComparison.OrdinalIgnoreCase)); return index < 0 ? int.MaxValue : index; })
				.ThenBy(v => v.AuditFunction, StringComparer.OrdinalIgnoreCase);
		}

		private static void SetValue(DataRow row, DataColumn column, AuditValue value)
		{
			// A null or invalid value is stored as DBNull, which gives an empty cell.
			row[column] = value != null && value.IsValid ? (object)value.DisplayValue : DBNull.Value;
		}

		private static DataColumn AddColumn(DataTable table, string name, Type type, string caption = null)
		{
			var column = table.Columns.Add(name, type);
			// Without a given caption, the column name is also the resource key, e.g. Part, so
			// renaming a fixed column also changes its caption lookup.
			column.Caption = caption ?? Get(name);
			return column;
		}

		private static string Get(string key)
		{
			return ResourceHelper.Get(typeof(AuditGradesExcelExport), key);
		}
	}
}
