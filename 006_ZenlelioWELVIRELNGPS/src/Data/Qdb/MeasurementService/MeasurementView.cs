/*
 * Holds one group of measurements, keyed by measurement UUID, together with the value and category
 * the group was formed by. Reads work on the in-memory dictionary: the indexer gathers each
 * measurement's value for a characteristic, and attribute lookups take the last matching entry.
 * The SetValue methods leave the dictionary alone. When the value differs from the current one,
 * they build a new Measurement carrying only that attribute and add it to the measurement store.
 * Name is resolved on first access and then cached.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
   [DebuggerDisplay("MeasurementView [{_GroupedMeasurements.Values.Count} measurements]")]
   public class MeasurementView : IMeasurementView
   {
      #region fields

      /// <summary>
      /// A multi-dictionary, so several grouped measurements may share one UUID; GetMeasurement
      /// receives them as a list.
      /// </summary>
      private readonly MultiDictionary<Guid, GroupedMeasurement> _GroupedMeasurements = new MultiDictionary<Guid, GroupedMeasurement>();

      private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

      private string _Name;

      #endregion

      #region constructors

      public MeasurementView(IInspectionPlanLookupService inspectionPlanLookupService,
         IMeasurementStore measurementStore, object groupByValue, GroupingType groupingType,
         Category group, IEnumerable<GroupedMeasurement> measurements, ushort? measurementNameKey = null)
      {
         _InspectionPlanLookupService = inspectionPlanLookupService ??
                                        throw new ArgumentNullException(nameof(inspectionPlanLookupService));
         MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));

         GroupingType = groupingType;
         // A null group-by value becomes an empty string, so GroupByValue is never null after
         // construction.
         GroupByValue = groupByValue ?? "";
         GroupByCategory = group;

         if (measurements != null)
            foreach (var groupedMeasurement in measurements)
               _GroupedMeasurements.Add(groupedMeasurement.UUID, groupedMeasurement);

         MeasurementNameKey = measurementNameKey;
      }

      #endregion

      #region properties

      /// <summary>
      /// Yields each held measurement's value for the characteristic in value order, skipping
      /// measurements without one; empty when none has it.
      /// </summary>
      public IEnumerable<MeasurementValue> this[Guid characteristic]
         => _GroupedMeasurements.Values.Select(meas => meas[characteristic]).Where(value => value != null);

      public IEnumerable<GroupedMeasurement> Measurements => _GroupedMeasurements.Values;

      public object GroupByValue { get; }

      public Category GroupByCategory { get; }

      public string Name => _Name ?? (_Name = ResolveName());

      public GroupingType GroupingType { get; }

      public ushort? MeasurementNameKey { get; }
      public IMeasurementStore MeasurementStore { get; }

      #endregion

      #region interface implementations

      public bool ContainsMeasurement(Guid measUuid)
      {
         return _GroupedMeasurements.TryGetValue(measUuid, out _);
      }

      public GroupedMeasurement GetMeasurement(Guid measUuid, Guid charUuid)
      {
         // Among the measurements sharing the UUID, returns the first one that has a value for the
         // characteristic. Returns null if the UUID is unknown or none of them has a value.
         return _GroupedMeasurements.TryGetValue(measUuid, out var list)
            ? list.FirstOrDefault(m => m[charUuid] != null)
            : null;
      }

      public object GetMeasurementAttribute(ushort key, Guid part)
      {
         // The last measurement taken on exactly this part wins.
         var measurement = _GroupedMeasurements.Values.LastOrDefault(m => m.PartUUID == part);
         if (measurement != null)
            return measurement.GetValue(key);

         // Fallback: the last measurement overall, used only when the common parent of both parts'
         // paths is the requested part's own path.
         measurement = _GroupedMeasurements.Values.LastOrDefault();
         if (measurement == null)
            return null;

         var p1 = _InspectionPlanLookupService.GetEntity(part);
         var p2 = _InspectionPlanLookupService.GetEntity(measurement.PartUUID);
         if (p1 == null || p2 == null)
            return null;

         var commonParent = new[] {p2.Path, p1.Path}.FindCommonParentPart();
         if (commonParent == p1.Path)
            return measurement.GetValue(key);

         return null;
      }

      public object GetValueAttribute(ushort key, Guid characteristic)
      {
         var measurementValue = this[characteristic].LastOrDefault();
         if (measurementValue == null)
            return null;

         // The local value key is served from the Value property, not from the attribute indexer.
         if (key == MetaAttributes.Value.LocalValue)
            return measurementValue.Value;

         return measurementValue[key];
      }

      public void SetValue(ushort key, Guid part, object value)
      {
         var measurement = _GroupedMeasurements.Values.LastOrDefault(m => m.PartUUID == part);
         if (measurement == null)
            return;

         // The static Equals tolerates null on either side, so an unchanged value, even null,
         // causes no store write.
         if (!Equals(measurement.GetValue(key), value))
         {
            // Reuses the UUID and part of the found measurement, sending just this one attribute
            // and no values.
            MeasurementStore.Add(new Measurement(measurement.UUID, measurement.PartUUID, null,
               new[] {new AttributeValue(key, value)}));
         }
      }

      public void SetValue(ushort key, IInspectionPlanEntity characteristic, object value)
      {
         if (characteristic == null)
            return;

         var part = _InspectionPlanLookupService.GetParentPart(characteristic);
         var measurement = _GroupedMeasurements.Values.LastOrDefault(m => m.PartUUID == part.Uuid);
         if (measurement == null)
            return;

         // Also writes when the measurement holds no value for this characteristic yet.
         if (measurement[characteristic.Uuid] != null && Equals(measurement[characteristic.Uuid][key], value))
            return;

         // Wraps the single attribute in a value for the characteristic; the measurement itself
         // gets no attributes.
         var measRes = new MeasurementValue(measurement.UUID, characteristic, new[] {new AttributeValue(key, value)});
         MeasurementStore.Add(new Measurement(measurement.UUID, measurement.PartUUID, new[] {measRes}, null));
      }

      private string ResolveName()
      {
         var anyMeasurement = _GroupedMeasurements.Values.FirstOrDefault();

         // A configured name key takes precedence over the grouping type and reads that string
         // attribute from the first measurement.
         if (MeasurementNameKey != null && anyMeasurement != null)
            return anyMeasurement.GetString(MeasurementNameKey.Value);

         switch (GroupingType)
         {
            case GroupingType.None:
               if (anyMeasurement != null)
                  return anyMeasurement.Name;
               break;

            case GroupingType.Attribute:
            case GroupingType.PrimaryMeasurementKey:
               if (GroupByValue != null)
               {
                  // A date group value is shown as short date plus long time in the current
                  // culture's format.
                  if (GroupByValue is DateTime)
                  {
                     var date = (DateTime) GroupByValue;
                     return date.ToShortDateString() + " " + date.ToLongTimeString();
                  }

                  // A non-date value without a category falls through to the empty name.
                  if (GroupByCategory != null)
                  {
                     return GroupByCategory.Value;
                  }
               }

               break;

            case GroupingType.Order:
               // Order groups hold a zero-based index and show it one-based, so 0 becomes "1".
               if (GroupByValue is int)
               {
                  var index = (int) GroupByValue;
                  return (index + 1).ToString();
               }
               break;
         }

         // The empty string is cached as well, so ResolveName does not run again.
         return "";
      }

      public IEnumerator<GroupedMeasurement> GetEnumerator()
      {
         // Enumerates the same values, in the same order, as Measurements.
         return _GroupedMeasurements.Values.Cast<GroupedMeasurement>().GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion
   }
}
