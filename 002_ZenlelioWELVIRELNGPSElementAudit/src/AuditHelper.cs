/*
 * Builds the data behind an audit element: it resolves the audit configuration, orders the bound
 * parts, collects grouped measurements that have values and turns each one into per-function audit
 * counts. It can also add outlier figures read from each measurement's raw data.
 * GetAuditDataObject runs this flow through GetAuditParts and CalculateAuditGrades.
 * CalculateAuditGrades fetches outliers once for all measurements, then calls CountAuditValues for
 * each measurement. Separately, GetAuditBundlesByFunctionGroupAndFillGaps and FillResult arrange a
 * build phase's bundles into rows keyed by function group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using global::Audit;

using log4net;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
	public static class AuditHelper {
		private static readonly ILog Log = LogManager.GetLogger("AuditHelper");

		/// <summary>
		/// Returns null without a page or an inspection plan service. Parts are computed before the
		/// measurement null check, so a data object without measurements still carries
		/// configuration and parts. With fetchRawData false, no outliers or properties are read,
		/// and IsRawDataFetched records this.
		/// </summary>
		public static AuditDataObject GetAuditDataObject(Element consumer, IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, IRawDataService rawDataService, IMeasurementService measurementService, ISettingsService settingsService, bool fetchRawData = true) {
			var page = consumer?.Page;
			if (page == null || inspectionPlanService == null) {
				return null;
			}

			var data = new AuditDataObject();

			data.Configuration = AuditConfiguration.GetConfiguration(page.Report);
			data.Configuration?.UpdateFunctions(inspectionPlanService);

			var measurementViewCollection = measurementService.GetMeasurements(consumer);
			data.AuditParts = GetAuditParts(consumer, inspectionPlanService, settingsService, measurementViewCollection);

			if (measurementViewCollection == null) {
				return data;
			}

			var measurements = new List<GroupedMeasurement>();
			foreach (var group in measurementViewCollection) {
				foreach (var groupedMeasurement in @group.Measurements) {
					if (groupedMeasurement.Values.Count == 0) {
						continue;
					}

					measurements.Add(groupedMeasurement);
				}
			}

			// These are the UUIDs of bound parts that still resolve to entities.
			var partUuids = new HashSet<Guid>(data.AuditParts
				.Select(inspectionPlanService.GetEntity)
				.FilterNull()
				.Select(e => e.Uuid));

			// Even when all parts are shown and OriginalMeasurements keeps other parts'
			// measurements, the grading call below filters to the bound parts again.
			if (!searchCriteriaManager.GetBaseSearchCriteria(consumer.Page).ShowMeasurementsOfAllParts) {
				measurements = measurements
					.Where(m => partUuids.Contains(m.PartUUID))
					.ToList();
			}

			data.OriginalMeasurements.AddRange(measurements);
			data.Audits.AddRange(CalculateAuditGrades(inspectionPlanService, rawDataService, data.Configuration, measurements.Where(m => partUuids.Contains(m.PartUUID)).ToArray(), fetchRawData));

			if (fetchRawData) {
				data.FetchProperties(inspectionPlanService, rawDataService);
			}
			data.IsRawDataFetched = fetchRawData;

			return data;
		}

		public static PathInformation[] GetAuditParts(IDataBindingSource consumer, IInspectionPlanService inspectionPlanService, ISettingsService settingsService, IMeasurementViewCollection measurementViewCollection = null) {
			if (inspectionPlanService == null) {
				return new PathInformation[0];
			}

			// A characteristic comparer from the binding, once initialized, takes precedence over
			// the service default, which in turn takes precedence over
			// InspectionPlanEntityComparer.Default.
			var characteristicComparer = consumer.GetCharacteristicComparer();
			characteristicComparer?.Initialize(measurementViewCollection, inspectionPlanService, settingsService);
			var comparer = (IComparer<IInspectionPlanEntity>)characteristicComparer ?? inspectionPlanService.DefaultInspectionPlanComparer ?? InspectionPlanEntityComparer.Default;

			return consumer.GetPartPathsFromDataBinding()
				.Select(inspectionPlanService.GetEntity)
				.FilterNull()
				.OrderBy(k => k, comparer)
				.Select(InspectionPlanEntityExtensions.GetPath)
				.ToArray();
		}

		/// <summary>
		/// Reads each measurement's raw-data file named Outliers.xml (case ignored) and
		/// deserializes it, keyed by measurement UUID. Measurements without such a file get no
		/// entry. The async service calls are awaited synchronously via Result.
		/// </summary>
		public static Dictionary<Guid, global::Audit.OutlierList> FetchOutlierInfos(IRawDataService rawDataService, IReadOnlyCollection<GroupedMeasurement> measurements) {
			if (rawDataService == null || measurements == null || measurements.Count == 0) {
				return new Dictionary<Guid, global::Audit.OutlierList>();
			}

			Log.Debug("Fetching outlier data from PiWeb Server... ");
			var stopwatch = Stopwatch.StartNew();

			var targets = measurements.Select(m => RawDataTargetEntity.CreateForMeasurement(m.UUID)).ToArray();
			var infos = rawDataService.GetRawDataInfo(targets, CancellationToken.None).Result
				.Where(info => string.Equals(info.FileName, "Outliers.xml", StringComparison.OrdinalIgnoreCase))
				.ToArray();

			var result = rawDataService.GetRawData(infos, CancellationToken.None).Result
				.ToDictionary(k => new Guid(k.Target.Uuid),
					v => SerializationHelper.GetObject<global::Audit.OutlierList>(new MemoryStream(v.Data), null));

			Log.DebugFormat("{0} outlier data sets fetched in {1} ms.", result.Count, stopwatch.ElapsedMilliseconds);

			return result;
		}

		public static IEnumerable<AuditValueCollection> CalculateAuditGrades(IInspectionPlanLookupService inspectionPlanLookupService, IRawDataService rawDataService, AuditConfiguration configuration, GroupedMeasurement[] measurements, bool fetchRawData = true) {
			var result = new List<AuditValueCollection>();
			if (inspectionPlanLookupService == null || rawDataService == null || configuration == null || measurements == null) {
				return result;
			}

			// Measurements without values are dropped here as well, so callers may pass unfiltered
			// arrays.
			measurements = measurements.Where(m => m.Values.Count > 0).ToArray();

			var allOutliers = fetchRawData ? FetchOutlierInfos(rawDataService, measurements) : new Dictionary<Guid, global::Audit.OutlierList>();

			foreach (var measurement in measurements) {
				// When there is no entry, outliers stays null: no outlier figures are set and the
				// version passed on is null.
				allOutliers.TryGetValue(measurement.UUID, out var outliers);

				// Without a timestamp there is no build phase. Nominal counts then come only from
				// the values, and missing measuring points use Ignore.
				var buildPhase = measurement.Time == null ? null : configuration.GetBuildPhase(measurement.Time.Value);
				var values = CountAuditValues(measurement, buildPhase, outliers, configuration.SupplierMode, configuration.AuditGradeType, inspectionPlanLookupService);

				// The label has three lines: the short date, then two string attributes of the
				// measurement.
				var label = $"{measurement.Time?.ToShortDateString()}\r\n{measurement.GetString(6)}\r\n{measurement.GetString(16)}";
				var path = inspectionPlanLookupService.GetEntity(measurement.PartUUID).Path;

				result.Add(new AuditValueCollection(values, label, measurement, path, outliers?.Version));
			}

			return result;
		}

		/// <summary>
		/// Groups values by audit function, found through a catalogue lookup on each
		/// characteristic's parent name, and sums counters selected by the characteristic's own
		/// name. Example: Measured 8, Missing 2 and OutOfTolerance 1 give ActualMeasPoints 8,
		/// NominalMeasPoints 10 and OutOfTolerance 1. Outside supplier mode, a build-phase nominal
		/// count configured for the inspection point then replaces the summed nominal.
		/// </summary>
		private static AuditValue[] CountAuditValues(GroupedMeasurement meas, AuditBuildPhase buildPhase, global::Audit.OutlierList outliers, bool supplierMode, AuditGradeType auditType, IInspectionPlanLookupService inspectionPlanLookupService) {
			var result = new Dictionary<string, AuditValue>();

			var values = meas.Values
				.Where(v => v.Value != null);

			foreach (var valuePair in values) {
				var entry = inspectionPlanLookupService.Catalogs.FindCatalogueEntryWithValue(2805, 4401, valuePair.Characteristic.Path.ParentPath.Name, inspectionPlanLookupService.Configuration);
				// Values whose parent has no catalogue entry, or one with key 0, are skipped.
				if (entry == null || entry.Key == 0) continue;

				var auditFunction = entry.GetAttributeValue(4401);
				if (string.IsNullOrEmpty(auditFunction)) continue;

				AuditValue value;
				// The first value for a function creates its AuditValue with the phase settings
				// and outlier figures. The grade type given to the constructor is replaced by the
				// configured one.
				if (!result.TryGetValue(auditFunction, out value)) {
					result[auditFunction] = value = new AuditValue(valuePair.Characteristic.Path.ParentPartPath, AuditGradeType.Quantitative);
					value.AuditFunction = auditFunction;
					value.AuditGradeType = auditType;
					value.MissingMeaspointStrategy = buildPhase?.MissingMeaspointStrategy ?? MissingMeaspointStrategy.Ignore;

					if (outliers != null) {
						var auditFunctionName = entry.GetAttributeValue(4401);
						value.Outlier = outliers.CountOutliers(buildPhase?.OutlierFactor ?? 1, new[] { auditFunctionName });
						value.RelativeOutlierFactor = outliers.CalculateRelativeOutlierFactor(new[] { auditFunctionName });
						value.AverageDeviationFactor = outliers.CalculateAverageDeviationFactor(new[] { auditFunctionName });
					}
				}

				// Other characteristic names add nothing, but the function's AuditValue has
				// already been created.
				switch (valuePair.Characteristic.Path.Name) {
					case "Measured":
						value.ActualMeasPoints += (int)valuePair.Value.Value;
						value.NominalMeasPoints = (value.NominalMeasPoints ?? 0) + (int)valuePair.Value.Value;
						break;
					case "OutOfTolerance":
						value.OutOfTolerance += (int)valuePair.Value.Value;
						break;
					case "Missing":
						value.NominalMeasPoints = (value.NominalMeasPoints ?? 0) + (int)valuePair.Value.Value;
						break;
				}
			}

			// ToArray copies the values so that invalid entries can be removed from the dictionary
			// during the loop.
			foreach (var value in result.Values.ToArray()) {
				if (buildPhase != null && !supplierMode) {
					var inspectionPoint = meas.GetString(6);
					var auditFunction = buildPhase.GetAuditFunction(value.AuditFunction);
					if (!string.IsNullOrEmpty(inspectionPoint) && auditFunction != null) {
						var nominalMeasPoints = auditFunction.GetNominalMeasPointsFor(inspectionPoint);
						if (nominalMeasPoints != null)
							value.NominalMeasPoints = nominalMeasPoints;
					}
				}

				// Invalid values are dropped from the result; the others get their status computed
				// against the build phase.
				if (!value.IsValid) {
					result.Remove(value.AuditFunction);
					continue;
				}

				value.UpdateStatus(buildPhase, false);
			}

			return result.Values.ToArray();
		}

		/// <summary>
		/// Regular bundles are collected per function group. A monthly average bundle flushes the
		/// collected rows, then forms its own row that repeats it under every group. Example: A in
		/// groups G1 and G2, B in G1, then Avg give the rows {G1:A,G2:A}, {G1:B}, {G1:Avg,G2:Avg}.
		/// </summary>
		public static List<Dictionary<string, AuditBundleData>> GetAuditBundlesByFunctionGroupAndFillGaps(AuditBuildPhaseData phaseData) {
			var result = new List<Dictionary<string, AuditBundleData>>();
			if (phaseData == null) {
				return result;
			}

			MultiDictionary<string, AuditBundleData> groupedBundles = new MultiDictionary<string, AuditBundleData>();

			var functionGroupNames = phaseData.BuildPhase.GetFunctionGroups();

			foreach (var bundle in phaseData.Bundles) {
				if (bundle.IsMonthlyAverageBundle == false) {
					// collect data bundle by function group
					foreach (var functionGroupName in functionGroupNames) {
						foreach (var auditFunction in phaseData.BuildPhase.GetAuditFunctionsByGroup(functionGroupName)) {
							if (bundle.HasAuditValueFor(auditFunction.Name, null)) {
								bundle.Name = bundle.Values.FirstOrDefault()?.Time.ToString("MMM yy");
								groupedBundles.Add(functionGroupName, bundle);
								// Stopping at the first matching function adds a bundle at most
								// once per group.
								break;
							}
						}
					}
				} else {
					FillResult(groupedBundles, functionGroupNames, result);

					groupedBundles.Clear();

					var bundleSet = new Dictionary<string, AuditBundleData>();
					foreach (var functionGroupName in functionGroupNames) {
						bundleSet.Add(functionGroupName, bundle);
					}

					result.Add(bundleSet);
				}
			}

			// This flushes bundles that follow the last monthly average.
			if (groupedBundles.Count > 0) {
				FillResult(groupedBundles, functionGroupNames, result);
				groupedBundles.Clear();
			}

			return result;
		}

		/// <summary>
		/// Builds rows by position: row i holds the i-th bundle of each group that has more than i
		/// bundles, so shorter groups leave their key out of later rows.
		/// </summary>
		private static void FillResult(MultiDictionary<string, AuditBundleData> groupedBundles, List<string> groupNames, List<Dictionary<string, AuditBundleData>> result) {
			if (groupedBundles.Count == 0) {
				return;
			}

			// max may be 0
			var normalClusterCount = groupedBundles.KeyValues.Select(pair => pair.Value.Count).Max();

			// fill result
			for (int normalClusterIndex = 0; normalClusterIndex < normalClusterCount; normalClusterIndex++) {
				var bundleSet = new Dictionary<string, AuditBundleData>();

				foreach (var functionGroupName in groupNames) {
					var groupBundles = groupedBundles[functionGroupName];
					if (normalClusterIndex < groupBundles.Count) {
						bundleSet.Add(functionGroupName, groupBundles[normalClusterIndex]);
					}
				}

				result.Add(bundleSet);
			}
		}

		/// <summary>
		/// An existing data object's configuration wins, even when it is null.
		/// </summary>
		public static AuditConfiguration GetAuditConfiguration(AuditDataObject data, Page page) {
			if (data != null) {
				return data.Configuration;
			}

			if (page != null) {
				return AuditConfiguration.GetConfiguration(page.Report);
			}

			return null;
		}

		public static bool GetSupplierMode(AuditDataObject data, Page page) {
			return GetAuditConfiguration(data, page)?.SupplierMode ?? false;
		}
	}
}
