using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	/// <summary>
	/// Provides extensions methods that perform actions on instances of types that implement the
	/// <see cref="IMeasurementViewCollection"/> interface.
	/// </summary>
	public static class MeasurementViewCollectionExtensions
	{
		/// <summary>
		/// Gets all measurement uuids that are containedin this measurement collection.
		/// </summary>
		/// <param name="measurements">The measurement collection to get the measurements from.</param>
		/// <returns>An array containing all measurement uuids.</returns>
		public static Guid[] GetAllMeasurementUuids(this IMeasurementViewCollection measurements)
		{
			// A measurement can appear in more than one grouped view, so Distinct keeps each uuid
			// once; the order is that of first appearance.
			return measurements.Measurements
							   .SelectMany(m => m.OriginalMeasurements.Select(o => o.Uuid))
							   .Distinct()
							   .ToArray();
		}

		/// <summary>
		/// Gets all characteristic uuids that are containedin this measurement collection.
		/// </summary>
		/// <param name="measurements">The measurement collection to get the measurements from.</param>
		/// <returns>An array containing all characteristic uuids.</returns>
		public static Guid[] GetAllCharacteristicUuids(this IMeasurementViewCollection measurements)
		{
			// Walks every value of every original measurement, so a characteristic with no value
			// in any measurement is not returned.
			return measurements.Measurements
							   .SelectMany(m => m.OriginalMeasurements.SelectMany(o => o.Values.Select(v => v.Characteristic.Uuid)))
							   .Distinct()
							   .ToArray();
		}

		/// <summary>
		/// Converts the values of this measurement collection into multiple <see cref="SimpleMeasurement"/> objects.
		/// </summary>
		/// <param name="measurements">The measurements to convert.</param>
		/// <returns>The converted measurements.</returns>
		public static IEnumerable<SimpleMeasurement> ToSimpleMeasurements(this IMeasurementViewCollection measurements)
		{
			return measurements.Measurements.ToSimpleMeasurements();
		}

		/// <summary>
		/// Converts the values of this grouped measurements into multiple <see cref="SimpleMeasurement"/> objects.
		/// </summary>
		/// <param name="groupedMeasurements">The measurements to convert.</param>
		/// <returns>The converted measurements.</returns>
		public static IEnumerable<SimpleMeasurement> ToSimpleMeasurements(this IEnumerable<GroupedMeasurement> groupedMeasurements)
		{
			// Flattens groups to their original measurements, so one grouped view yields as many
			// simple measurements as it holds originals.
			return groupedMeasurements.SelectMany(m => m.OriginalMeasurements).Select(m => m.ToSimpleMeasurement());
		}

		/// <summary>
		/// Gets the last measurement time of this measurement view collection.
		/// </summary>
		/// <param name="measurementViewCollection">The measurement view to get the time from.</param>
		/// <returns>The last measurement time of the collection.</returns>
		public static DateTime? GetLastMeasurementTime(this IMeasurementViewCollection measurementViewCollection)
		{
			// A null collection yields null rather than throwing, the same result as a collection
			// with no timed measurements.
			if (measurementViewCollection == null)
			{
				return null;
			}

			DateTime? dateTime = null;

			foreach (var m in measurementViewCollection.Measurements)
			{
				var time = m.Time;

				// Measurements without a time are skipped; if none has one, the result stays null.
				if (time.HasValue)
				{
					// Only a strictly later time replaces the current one, so equal times keep the
					// first seen.
					if (dateTime.HasValue && time > dateTime.Value)
					{
						dateTime = time;
					}
					else if (dateTime.HasValue == false)
					{
						dateTime = time;
					}
				}
			}

			return dateTime;
		}

		/// <summary>
		/// Gets the index of the measurement view in this <see cref="IMeasurementViewCollection"/> that contains the measurement.
		/// </summary>
		/// <param name="measurementViewCollection">The measurement view collection to search.</param>
		/// <param name="measurementUuid">This <see cref="Guid"/> refers to the <see cref="IMeasurementView"/> instance containing the measurement.</param>
		/// <returns>The index of the measurement view, or -1 if none contains the measurement.</returns>
		public static int IndexOf(this IMeasurementViewCollection measurementViewCollection, Guid measurementUuid)
		{
			var index = 0;
			// The index counts views in enumeration order, not measurements, so it matches
			// positions of the collection itself.
			foreach (var measurementView in measurementViewCollection)
			{
				if (measurementView.ContainsMeasurement(measurementUuid))
				{
					return index;
				}

				index++;
			}

			return -1;
		}
	}
}
