/*
 * Picks measurement values for plotting from data bundles or measurement views, keeping only
 * values whose characteristic path matches one of the requested inspection plan entities. For
 * bundles, an empty or missing entity list falls back to every characteristic found in the
 * bundles. The value and value-set overloads each hand their flattened measurements to a private
 * helper that builds a hash set of entity paths. GetMeasurementData lines up data items across
 * entities by a caller-supplied key. FilterEmpty then reduces values to plain doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData
{
	public static class MeasurementDataHelper
	{
		public static IEnumerable<MeasurementValue> GetMeasurementValues(IEnumerable<DataBundle> bundles,
			IInspectionPlanEntity[] entities)
		{
			// A null sequence and null bundles are both dropped. Distinct below removes
			// measurements that compare equal across bundles, so their values are not repeated.
			DataBundle[] filteredBundles = (bundles ?? Enumerable.Empty<DataBundle>()).FilterNull().ToArray();
			if (filteredBundles.IsEmpty())
				return Enumerable.Empty<MeasurementValue>();

			if (entities.IsNullOrEmpty())
				entities = GetConsumerEntities(filteredBundles).ToArray();

			return GetMeasurementValuesForEntities(filteredBundles.SelectMany(b => b.Measurements).Distinct().ToArray(),
				entities);
		}
		/// <summary>
		/// Unlike the bundle overload, there is no entity fallback here: null or empty entities
		/// give an empty result. Measurements are also not de-duplicated.
		/// </summary>
		public static IEnumerable<MeasurementValue> GetMeasurementValues(IEnumerable<IMeasurementView> measurementViewTable, params IInspectionPlanEntity[] entities)
		{
			var views = (measurementViewTable ?? Enumerable.Empty<MeasurementView>()).ToList();

			if (views.IsEmpty() || entities.IsNullOrEmpty())
				return Enumerable.Empty<MeasurementValue>();
			

			return GetMeasurementValuesForEntities(views.SelectMany(m => m.Measurements).ToArray(), entities);
		}

		static IEnumerable<MeasurementValue> GetMeasurementValuesForEntities(GroupedMeasurement[] measurements,
			IInspectionPlanEntity[] entities)
		{
			if (measurements.IsEmpty() || entities.IsEmpty())
				return Enumerable.Empty<MeasurementValue>();

			HashSet<PathInformation> entityHashSet = new HashSet<PathInformation>(entities.Select(e => e.Path));
			// Null values are skipped. The result is lazy, so the filter runs again each time it
			// is enumerated.
			return measurements.SelectMany(m => m.Values).Where(v => v != null && entityHashSet.Contains(v.Characteristic.Path));
		}

		public static IEnumerable<IEnumerable<MeasurementValue>> GetMeasurementValueSets(IEnumerable<DataBundle> bundles,
			IInspectionPlanEntity[] entities)
		{
			DataBundle[] filteredBundles = (bundles ?? Enumerable.Empty<DataBundle>()).FilterNull().ToArray();
			if (filteredBundles.IsEmpty())
				return Enumerable.Empty<IEnumerable<MeasurementValue>>();

			if (entities.IsNullOrEmpty())
				entities = GetConsumerEntities(filteredBundles);

			return GetMeasurementValueSetsForEntities(filteredBundles.SelectMany(b => b.Measurements).Distinct().ToArray(), entities);
		}
		public static IEnumerable<IEnumerable<MeasurementValue>> GetMeasurementValueSets(IEnumerable<IMeasurementView> measurementViewTable, IInspectionPlanEntity[] entities)
		{
			var views = (measurementViewTable ?? Enumerable.Empty<IMeasurementView>()).ToList();

			if (views.IsEmpty() || entities.IsNullOrEmpty())
				return Enumerable.Empty<IEnumerable<MeasurementValue>>();

			return GetMeasurementValueSetsForEntities(views.SelectMany(m => m.Measurements).ToArray(), entities);
		}

		static IEnumerable<IEnumerable<MeasurementValue>> GetMeasurementValueSetsForEntities(GroupedMeasurement[] measurements,
			IInspectionPlanEntity[] entities)
		{
			if (measurements.IsEmpty() || entities.IsEmpty())
				return Enumerable.Empty<IEnumerable<MeasurementValue>>();

			HashSet<PathInformation> entityHashSet = new HashSet<PathInformation>(entities.Select(e => e.Path));
			// A measurement is kept only if its values cover every requested path. Each kept
			// measurement yields just its values on those paths. For example, with entities A and
			// B, a measurement with values A, B and C yields A and B, while one with only A is
			// dropped.
			return measurements.Where(m => m.Values.Select(v => v.Characteristic.Path).ContainsAll(entityHashSet)).Select(m => m.Values.Where(v => entityHashSet.Contains(v.Characteristic.Path)));
		}

		public static IEnumerable<IEnumerable<MeasurementDataItem>> GetMeasurementData(DataBundle bundle, MeasurementKeySelector keySelector,
			params IInspectionPlanEntity[] entities)
		{
			// A null bundle is removed by FilterNull, so it gives an empty result.
			return GetMeasurementData(new [] { bundle }, keySelector, entities);
		}

		private static IEnumerable<IEnumerable<MeasurementDataItem>> GetMeasurementData(IEnumerable<DataBundle> bundles, MeasurementKeySelector keySelector,

			IInspectionPlanEntity[] entities)
		{
			List<DataBundle> filteredBundles = bundles.FilterNull().ToList();
			if (filteredBundles.IsEmpty())
				return Enumerable.Empty<IEnumerable<MeasurementDataItem>>();

			// Empty entities fall back to all characteristics present in the bundles.
			if (entities.IsEmpty())
				entities = GetConsumerEntities(filteredBundles).ToArray();

			// Each bundle is matched on its own; items from different bundles are never paired.
			return filteredBundles.SelectMany(bundle =>
			{
				List<Dictionary<object, MeasurementDataItem>> dictionaries =
					entities.Select(x => GetMeasurementDataItemsPerKeySelector(bundle, x, keySelector)).ToList();

				if (dictionaries.IsEmpty())
					return Enumerable.Empty<IEnumerable<MeasurementDataItem>>();

				Dictionary<object, MeasurementDataItem> first = dictionaries.First();
				List<Dictionary<object, MeasurementDataItem>> rest = dictionaries.SkipFirst().ToList();

				var result = new List<IEnumerable<MeasurementDataItem>>();
				// The first entity's keys drive the loop. A key is kept only when every other
				// entity has an item with the same key, so each set holds one item per entity, in
				// entity order. For example, if entity A has keys 1 and 2 and entity B has only
				// key 2, the result is the single set [A2, B2].
				foreach (var tuple in first)
				{
					List<MeasurementDataItem> sets = new List<MeasurementDataItem> { tuple.Value };
					rest.ForEach(x =>
					{
						MeasurementDataItem dataItem;
						if (x.TryGetValue(tuple.Key, out dataItem))
							sets.Add(dataItem);
					});

					if (sets.Count == dictionaries.Count)
						result.Add(sets);
				}

				return result;
			}).FilterNull();
		}

		private static Dictionary<object, MeasurementDataItem> GetMeasurementDataItemsPerKeySelector(DataBundle bundle,
			IInspectionPlanEntity entity, MeasurementKeySelector keySelector)
		{
			Dictionary<object, MeasurementDataItem> result = new Dictionary<object, MeasurementDataItem>();
			if (bundle == null || entity == null)
				return result;

			foreach (MeasurementDataItem measurement in bundle[entity.Path])
				result[keySelector.Invoke(measurement.Measurement)] = measurement;

			return result;
		}

		public static IInspectionPlanEntity[] GetConsumerEntities(IDataBindingService dataBindingService,
			IDataBindingSource dataBindingSource, params int[] characteristicIndices)
		{
			var entities = dataBindingService.GetEntities(dataBindingSource, true).ToArray();
			// With no indices given, every bound entity is returned unfiltered.
			if (entities.Length == 0 || characteristicIndices == null || characteristicIndices.Length == 0)
				return entities;

			// Out-of-range indices are dropped and duplicates removed, keeping first-seen order.
			// For example, with 3 entities, indices {2, 5, 2, 0} become {2, 0}, which gives
			// [entity 2, entity 0].
			int[] indices = characteristicIndices.Where(index => index >= 0 && index < entities.Length).Distinct().ToArray();
			IInspectionPlanEntity[] result = new IInspectionPlanEntity[indices.Length];
			for (int i = 0; i < indices.Length; i++)
				result[i] = entities[indices[i]];

			return result;
		}

		public static IInspectionPlanEntity[] GetConsumerEntities(IEnumerable<DataBundle> bundles)
		{
			// Collects the characteristic of every value across all bundles, with duplicates
			// removed.
			return
				bundles.SelectMany(b => b.Select(v => v.MeasurementValue.Characteristic)).Distinct().ToArray();
		}

		public static IEnumerable<double> FilterEmpty(this IEnumerable<MeasurementValue> list)
		{
			// A null list yields an empty sequence. Null values and values without a number are
			// skipped.
			return list?.Where(x => x != null && x.Value.HasValue).Select(x => x.Value.Value) ?? Enumerable.Empty<double>();
		}
	}
}
