/*
 * Converts between a list of plot data filters and a flat set of editable settings, and back
 * again. The constructor unpacks each known filter type into a property or collection.
 * ToPlotFilters rebuilds filters from the current settings, in the order characteristic,
 * measurement, measurement value. Most filters are created through the instance resolver and
 * configured with Setup. The catalogs and entities serve only to find the measurement value
 * catalog that the hidden attributive values filter needs. Filter types that no switch case
 * matches are dropped and do not come back out of ToPlotFilters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;
using Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
   public class AdvancedDataBindingFilter
   {
      #region constructors

      /// <summary>
      /// Only the resolver is required; catalogs and entities may be null, in which case
      /// ToPlotFilters emits no hidden attributive values filter.
      /// </summary>
      public AdvancedDataBindingFilter(IInstanceResolver instanceResolver, IEnumerable<IPlotDataFilter> filters, CatalogCollection catalogs, IEnumerable<IInspectionPlanEntity> entities)
      {
         _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));

         _Catalogs = catalogs;
         _Entities = entities;

         InitializeFilterSettings(filters);
      }

      #endregion

      #region properties

      public bool CharacteristicsWithMeasuredValuesOnly { get; set; }

      /// <summary>
      /// Null means no in-tolerance filter; a value makes ToPlotFilters emit one with that limit.
      /// </summary>
      public WellKnownToleranceLimits? CharacteristicsInToleranceLimit { get; set; }

      public WellKnownToleranceLimits? CharacteristicsOutOfToleranceLimit { get; set; }

      /// <summary>
      /// Set when any incoming characteristic filter reads the last measurement. On the way out it
      /// picks the data source for the tolerance-limit, Nelson-rule and measured-data
      /// characteristic filters.
      /// </summary>
      public bool LastMeasurementOnly { get; set; }

      public IList<SystemVarComparisonEntry> SystemVarComparison { get; } = new List<SystemVarComparisonEntry>();

      public IList<StatisticalComparisonEntry> StatisticalComparison { get; } = new List<StatisticalComparisonEntry>();

      /// <summary>
      /// A set, so a rule named by several incoming Nelson filters is kept once, and all rules go
      /// out in a single filter.
      /// </summary>
      public ISet<NelsonRuleType> NelsonRuleFilter { get; } = new HashSet<NelsonRuleType>();

      /// <summary>
      /// Null means no range filter.
      /// </summary>
      public MeasurementRangeEntry MeasurementRange { get; set; }

      public IList<AttributeConditionDescription> MeasurementConditions { get; } = new List<AttributeConditionDescription>();

      public bool MeasuredValuesOnly { get; set; }

      public WellKnownToleranceLimits? MeasurementValuesOutOfToleranceLimit { get; set; }

      public IList<AttributeConditionDescription> MeasurementValueConditions { get; } = new List<AttributeConditionDescription>();

      /// <summary>
      /// Entries only reach the output when a measurement value catalog is also found.
      /// </summary>
      public IList<ushort> HiddenAttributiveValuesFilter { get; } = new List<ushort>();

      #endregion

      #region methods

      /// <summary>
      /// A null list leaves every setting at its default.
      /// </summary>
      private void InitializeFilterSettings(IEnumerable<IPlotDataFilter> filters)
      {
         if (filters == null)
         {
            return;
         }

         foreach (var filter in filters.AllowNull())
         {
            // This check runs before the switch and apart from it, so a characteristic filter
            // still feeds LastMeasurementOnly even when it also matches a case below.
            if (filter is CharacteristicFilterEntry characteristicFilter)
            {
               LastMeasurementOnly |=
                  characteristicFilter.DataSource == DataSourceType.LastMeasurement;
            }

            switch (filter)
            {
               // The discard pattern matches on type alone; this filter carries no value to copy.
               case CharacteristicsWithMeasDataMultiCharacteristicFilterEntry _:
                  CharacteristicsWithMeasuredValuesOnly = true;
                  break;

               // Single-value settings are overwritten, so the last filter of a given type wins,
               // while the list and set settings below accumulate.
               case OutOfToleranceLimitCharacteristicFilterEntry toleranceLimitFilter:
                  CharacteristicsOutOfToleranceLimit = toleranceLimitFilter.Limit;
                  break;

               case InToleranceLimitCharacteristicFilterEntry toleranceLimitFilter:
                  CharacteristicsInToleranceLimit = toleranceLimitFilter.Limit;
                  break;

               case NelsonRuleFilterEntry nelsonRuleFilter:
                  // Example: incoming rule sets {1,2} and {2,3} merge into {1,2,3}, and
                  // ToPlotFilters turns them into one Nelson filter.
                  nelsonRuleFilter.Rules.ForEach(rule => NelsonRuleFilter.Add(rule));
                  break;

               case SystemVarCharacteristicFilterEntry compareEntry:
                  SystemVarComparison.Add(new SystemVarComparisonEntry(compareEntry.SystemVar, compareEntry.CompareMode, compareEntry.TargetValue));
                  break;

               case StatisticalValueMultiCharacteristicFilterEntry compareEntry:
                  // A filter with no function falls back to GlobalCapability, so the rebuilt
                  // filter always names a function.
                  StatisticalComparison.Add(new StatisticalComparisonEntry(compareEntry.Function ?? StatisticsFunctionKey.GlobalCapability, compareEntry.CompareMode, compareEntry.TargetValue));
                  break;

               case MeasurementRangeFilterEntry measurementRangeFilter:
                  MeasurementRange = new MeasurementRangeEntry(measurementRangeFilter.RangeType, measurementRangeFilter.From, measurementRangeFilter.To);
                  break;

               case MeasurementAttributeFilterEntry measurementAttributeFilter:
                  // Conditions with no definition are dropped here and never reach the output.
                  if (measurementAttributeFilter.Condition.Definition != null)
                  {
                     MeasurementConditions.Add(measurementAttributeFilter.Condition);
                  }

                  break;

               case MeasuredValueFilterEntry _:
                  MeasuredValuesOnly = true;
                  break;

               case MeasurementValueCatalogueFilterEntry measurementValueFilter:
                  foreach (var entry in measurementValueFilter.HiddenEntries)
                  {
                     HiddenAttributiveValuesFilter.Add(entry);
                  }

                  break;

               case OutOfToleranceLimitValueFilterEntry outOfToleranceFilter:
                  MeasurementValuesOutOfToleranceLimit = outOfToleranceFilter.Limit;
                  break;

               case MeasuredValueAttributeFilterEntry measurementValueAttributeFilter:
                  if (measurementValueAttributeFilter.Condition.Definition != null)
                  {
                     MeasurementValueConditions.Add(measurementValueAttributeFilter.Condition);
                  }

                  break;
            }
         }
      }

      /// <summary>
      /// Returns the first entity's measurement value catalog UUID that the collection contains,
      /// skipping entities with no UUID or an unknown one. It returns null when none match. A null
      /// entity sequence makes the foreach throw.
      /// </summary>
      public static Guid? GetMeasurementValueCatalog(CatalogCollection catalogCollection, IEnumerable<IInspectionPlanEntity> entities)
      {
         foreach (var entity in entities)
         {
            var measurementValueCatalogUuid = entity.GetMeasurementValueCatalogUuid();
            if (measurementValueCatalogUuid.HasValue && catalogCollection[measurementValueCatalogUuid.Value] != null)
            {
               return measurementValueCatalogUuid.Value;
            }
         }

         return null;
      }

      /// <summary>
      /// The result depends only on the current settings, not on the filters passed to the
      /// constructor, so edits made to the properties are reflected here.
      /// </summary>
      public IPlotDataFilter[] ToPlotFilters()
      {
         var filters = new List<IPlotDataFilter>();

         AppendActiveCharacteristicFilters(filters);
         AppendActiveMeasurementFilters(filters);
         AppendActiveMeasurementValueFilters(filters);

         return filters.ToArray();
      }

      private void AppendActiveCharacteristicFilters(List<IPlotDataFilter> filters)
      {
         // Example: LastMeasurementOnly true gives the out-of-tolerance, in-tolerance and Nelson
         // filters DataSourceType.LastMeasurement; false gives AllFetchedMeasurements.
         var dataSource = LastMeasurementOnly ? DataSourceType.LastMeasurement : DataSourceType.AllFetchedMeasurements;
         if (CharacteristicsWithMeasuredValuesOnly)
         {
            filters.Add(new CharacteristicsWithMeasDataMultiCharacteristicFilterEntry { DataSource = dataSource });
         }

         if (CharacteristicsOutOfToleranceLimit != null)
         {
            filters.Add(Create<OutOfToleranceLimitCharacteristicFilterEntry>().Setup(CharacteristicsOutOfToleranceLimit.Value, dataSource));
         }

         if (CharacteristicsInToleranceLimit != null)
         {
            filters.Add(Create<InToleranceLimitCharacteristicFilterEntry>().Setup(CharacteristicsInToleranceLimit.Value, dataSource));
         }

         // The comparison filters are set up without the data source, unlike the other
         // characteristic filters.
         filters.AddRange(SystemVarComparison.Select(entry => Create<SystemVarCharacteristicFilterEntry>().Setup(entry.SystemVar, entry.CompareMode, entry.Value)));
         filters.AddRange(StatisticalComparison.Select(entry => Create<StatisticalValueMultiCharacteristicFilterEntry>().Setup(entry.Key, entry.CompareMode, entry.Value)));

         // An empty rule set produces no Nelson filter at all.
         if (NelsonRuleFilter.Count > 0)
         {
            filters.Add(Create<NelsonRuleFilterEntry>().Setup(NelsonRuleFilter, dataSource));
         }
      }

      private void AppendActiveMeasurementFilters(List<IPlotDataFilter> filters)
      {
         if (MeasurementRange != null)
         {
            // The constructor takes From, To, Type, an order unlike the entry's own Type, From,
            // To.
            filters.Add(new MeasurementRangeFilterEntry(MeasurementRange.From, MeasurementRange.To, MeasurementRange.Type));
         }

         filters.AddRange(MeasurementConditions.Select(condition => Create<MeasurementAttributeFilterEntry>().Setup(condition)));
      }

      private void AppendActiveMeasurementValueFilters(List<IPlotDataFilter> filters)
      {
         if (MeasuredValuesOnly)
         {
            filters.Add(new MeasuredValueFilterEntry());
         }

         if (MeasurementValuesOutOfToleranceLimit != null)
         {
            filters.Add(Create<OutOfToleranceLimitValueFilterEntry>().Setup(MeasurementValuesOutOfToleranceLimit.Value));
         }

         filters.AddRange(MeasurementValueConditions.Select(condition => Create<MeasuredValueAttributeFilterEntry>().Setup(condition)));

         // Without entities or catalogs the catalog can't be found, so the hidden entries are left
         // out of the output.
         if (_Entities != null && _Catalogs != null)
         {
            var measurementValueCatalog = GetMeasurementValueCatalog(_Catalogs, _Entities);
            if (HiddenAttributiveValuesFilter.Count > 0 && measurementValueCatalog != null)
            {
               // ToList hands the filter a separate list, so later edits to
               // HiddenAttributiveValuesFilter don't change the emitted filter.
               filters.Add(Create<MeasurementValueCatalogueFilterEntry>().Setup(measurementValueCatalog.Value, HiddenAttributiveValuesFilter.ToList()));
            }
         }
      }

      /// <summary>
      /// Creates filters through the resolver; the filters built with new above bypass it.
      /// </summary>
      private T Create<T>() where T : IPlotDataFilter
      {
         return _InstanceResolver.Resolve<T>();
      }

      #endregion

      #region fields

      private readonly IInstanceResolver _InstanceResolver;
      private readonly CatalogCollection _Catalogs;
      private readonly IEnumerable<IInspectionPlanEntity> _Entities;

      #endregion

      #region helper classes

      /// <summary>
      /// Holds one statistical comparison while it is being edited; it is turned back into a filter
      /// by AppendActiveCharacteristicFilters.
      /// </summary>
      public class StatisticalComparisonEntry
      {
         public StatisticalComparisonEntry(StatisticsFunctionKey key, StatisticalValueCompareMode compareMode, double value)
         {
            Key = key;
            CompareMode = compareMode;
            Value = value;
         }

         public StatisticsFunctionKey Key { get; set; }

         public StatisticalValueCompareMode CompareMode { get; set; }

         public double Value { get; set; }
      }

      /// <summary>
      /// Holds one system variable comparison; SystemVar is passed as given, with no check.
      /// </summary>
      public class SystemVarComparisonEntry
      {
         public SystemVarComparisonEntry(string systemVar, StatisticalValueCompareMode compareMode, double value)
         {
            SystemVar = systemVar;
            CompareMode = compareMode;
            Value = value;
         }

         public string SystemVar { get; set; }

         public StatisticalValueCompareMode CompareMode { get; set; }

         public double Value { get; set; }
      }

      /// <summary>
      /// From and To are copied without checking their order or range.
      /// </summary>
      public class MeasurementRangeEntry
      {
         public MeasurementRangeEntry(MeasurementRangeType type, int from, int to)
         {
            Type = type;
            From = from;
            To = to;
         }

         public MeasurementRangeType Type { get; set; }

         public int From { get; set; }

         public int To { get; set; }
      }

      #endregion

   }
}
