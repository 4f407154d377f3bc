/*
 * Works out reference values for each characteristic from a view collection's reference
 * measurements, keyed by characteristic UUID. The reference measurements are loaded into a
 * MeasurementStore and then read back from it by UUID. Without a primary key, each reference
 * measurement adds one value per characteristic. With a key, measurements are grouped by part and
 * key attribute, and each group adds the newest non-null value.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	/// <summary>
	/// Static utility class for calculating values of reference measurements.
	/// </summary>
	public static class ReferenceMeasurement
	{
		/// <summary>
		/// Calculates the values for the specified reference measurement.
		/// </summary>
		/// <param name="inspectionPlanService">A reference to the PiWeb instance.</param>
		/// <param name="measurementViews">The current reference measurements.</param>
		/// <param name="primaryMeasurementKey">An optional primary measurement key attribute.</param>
		/// <returns>A multi dictionary containing the calculated values.</returns>
		public static MultiDictionary<Guid, double?> CalculateReferenceMeasurementValues(IInspectionPlanService inspectionPlanService, IMeasurementViewCollection measurementViews, ushort? primaryMeasurementKey)
		{
			// Returns null instead of an empty dictionary, so callers must check for null.
			if (measurementViews.ReferenceMeasurements.IsNullOrEmpty())
			{
				return null;
			}

			var measurementStore = new MeasurementStore(inspectionPlanService, new NullQualityDatabaseFactory());
			measurementStore.AddMeasurements(measurementViews.ReferenceMeasurements);

			if (primaryMeasurementKey == null)
			{
				return GetValuesWithoutGrouping(measurementViews, measurementStore);
			}

			return GetValueWithGrouping(measurementViews, primaryMeasurementKey.Value, measurementStore);
		}

		private static MultiDictionary<Guid, double?> GetValuesWithoutGrouping(IMeasurementViewCollection measurementViews, MeasurementStore measurementStore)
		{
			var referenceValues = new MultiDictionary<Guid, double?>();
			if (measurementViews.ReferenceMeasurements.Length == 0)
			{
				return referenceValues;
			}

			// The characteristic UUIDs come from the view measurements, so a characteristic that
			// appears only in reference measurements gets no entry.
			var characteristicUuids = measurementViews.GetAllCharacteristicUuids();

			foreach (var referenceMeasurement in measurementViews.ReferenceMeasurements)
			{
				// A measurement missing from the store, or a missing value, still adds a null. For
				// example, 2 reference measurements and 3 characteristics give 6 entries, 2 for
				// each UUID.
				var measurement = measurementStore[referenceMeasurement.Measurement.Uuid];

				foreach (var characteristicUuid in characteristicUuids)
				{
					var measurementValue = measurement?[characteristicUuid];

					referenceValues.Add(characteristicUuid, measurementValue?.Value);
				}
			}

			return referenceValues;
		}

		private static MultiDictionary<Guid, double?> GetValueWithGrouping(IMeasurementViewCollection measurementViews, ushort primaryMeasurementKey, MeasurementStore measurementStore)
		{
			var referenceValues = new MultiDictionary<Guid, double?>();

			// Two measurements fall in the same group when they have the same part and equal
			// values for the primary key attribute.
			var groupedReferenceMeasurements = measurementViews.ReferenceMeasurements.GroupBy(m => m.Measurement, new PrimaryMeasurementKeyMeasurementEqualityComparer(primaryMeasurementKey)).ToArray();

			foreach (var characteristicUuid in measurementViews.GetAllCharacteristicUuids())
			{
				foreach (var group in groupedReferenceMeasurements)
				{
					double? value = null;
					// Measurements are read newest first, and the first non-null value wins; if
					// all are null, null is still added. For example, times t3 (null), t2 (4.1),
					// t1 (3.9) give 4.1.
					foreach (var referenceMeasurement in group.OrderByDescending(m => m.Measurement.Time))
					{
						value = measurementStore[referenceMeasurement.Measurement.Uuid]?[characteristicUuid]?.Value;

						if (value == null)
						{
							continue;
						}

						break;
					}

					referenceValues.Add(characteristicUuid, value);
				}
			}

			return referenceValues;
		}
	}
}
