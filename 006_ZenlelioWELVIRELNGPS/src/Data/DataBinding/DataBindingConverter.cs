/*
 * Upgrades a stored data binding in place to the current comparer and plot data filter model.
 * ConvertDataBinding first clears a default inspection plan comparer and swaps legacy statistical
 * comparers for tolerance-limit comparers. It then rewrites each older out-of-tolerance or
 * out-of-warning filter into a tolerance-limit filter, may add catalogue criteria to the
 * inspection plan filter, and runs ConvertTo62 with the tolerance limit configuration.
 * ConvertOldMultiType maps old multi-characteristic type names to the current enum. The resolver
 * supplies new filter instances, the configuration callback supplies attribute definitions, and
 * the settings service supplies tolerance limit settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
   public class DataBindingConverter
   {
      /// <summary>
      /// Attribute keys for the catalogue index and catalogue UUID; catalogue criteria are built
      /// only when the configuration treats both keys as characteristic keys.
      /// </summary>
      private const ushort CatalogueIndexKey = 12004;
      private const ushort CatalogueUuidKey = 12005;

      private readonly IInstanceResolver _InstanceResolver;
      private readonly Func<Configuration> _ConfigurationHandler;
      private readonly ISettingsService _SettingsService;

      /// <summary>
      /// Every dependency is required; a null argument throws ArgumentNullException here rather
      /// than failing later during conversion.
      /// </summary>
      public DataBindingConverter(IInstanceResolver instanceResolver, Func<Configuration> configurationHandler, ISettingsService settingsService)
      {
         _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
         _ConfigurationHandler = configurationHandler ?? throw new ArgumentNullException(nameof(configurationHandler));
         _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
      }

      /// <summary>
      /// Works on dataBinding directly and returns nothing, so the caller's object holds the
      /// converted state afterwards; dataBinding must not be null.
      /// </summary>
      public void ConvertDataBinding(DataBinding dataBinding)
      {
         if (dataBinding.InspectionPlanComparer == InspectionPlanEntityComparer.Default)
         {
            // Leaving the default to null, since it a comparer is required and the comparer is unknown in this context.
            // It is ok to leave the comparer as null.
            // By leaving it to null on will also leave it to default when saving it.
            dataBinding.InspectionPlanComparer = null;
         }

         // Only comparers that carry a LegacyKey are replaced: 10018 and 10020 become
         // tolerance-limit comparers, 10024 and 10025 become warning-limit comparers, and any
         // other key leaves the comparer unchanged. A replacement still reaches the ConvertTo62
         // call at the end of the method.
         if (dataBinding.CharacteristicComparer is StatisticalValueMultiCharacteristicComparer characteristicComparer
             && characteristicComparer.LegacyKey != null)
         {
            switch (characteristicComparer.LegacyKey)
            {
               case 10018:
               case 10020:
                  dataBinding.CharacteristicComparer = new OutOfToleranceLimitCharacteristicComparer(_SettingsService).Setup(WellKnownToleranceLimits.ToleranceLimits);
                  break;
               case 10024:
               case 10025:
                  dataBinding.CharacteristicComparer = new OutOfToleranceLimitCharacteristicComparer(_SettingsService).Setup(WellKnownToleranceLimits.WarningLimits);
                  break;
            }
         }

         // The configuration is fetched once per call, so every filter in the loop is checked
         // against the same snapshot.
         var configuration = _ConfigurationHandler();
         var toleranceLimitConfiguration = _SettingsService.ToleranceLimitsConfiguration;
         if (dataBinding.PlotDataFilters.Any())
         {
            // Replacements are added to and originals removed from this copy while the original
            // sequence is enumerated. Replacements go to the end, so [A, OutOfToleranceValue, B]
            // becomes [A, B, OutOfToleranceLimitValue].
            var newFilters = new List<IPlotDataFilter>(dataBinding.PlotDataFilters);
            foreach (var filter in dataBinding.PlotDataFilters)
            {
               // A catalogue filter stays in the filter list; it only adds characteristic criteria
               // to the inspection plan filter.
               if (filter is MeasurementValueCatalogueFilterEntry
                   && configuration.IsCharacteristicKey(CatalogueIndexKey)
                   && configuration.IsCharacteristicKey(CatalogueUuidKey))
               {
                  var mvceFilter = filter as MeasurementValueCatalogueFilterEntry;
                  if (mvceFilter.MeasurementValueCatalogueUuid.HasValue)
                  {
                     // An inspection plan filter is created only when none exists yet.
                     dataBinding.InspectionPlanFilter ??= new Filter();

                     var indexCritaria = new AttributeConditionDescription()
                     {
                        Value = "1",
                        Operation = Operation.Equal,
                        Definition = configuration.GetDefinition(CatalogueIndexKey)
                     };
                     var uuidCriteria = new AttributeConditionDescription()
                     {
                        Value = mvceFilter.MeasurementValueCatalogueUuid.Value.ToString(),
                        Operation = Operation.Equal,
                        Definition = configuration.GetDefinition(CatalogueUuidKey)
                     };
                     // This assignment replaces any criteria already present, so with several
                     // catalogue filters only the last one with a UUID takes effect.
                     dataBinding.InspectionPlanFilter.CharacteristicCriterias = new[] { indexCritaria, uuidCriteria };
                  }
               }

               // For the multi-characteristic variants, IsMeasurementValueFilter picks a value
               // filter; otherwise a characteristic filter is built that keeps the original
               // DataSource.
               if (filter is OutOfToleranceMultiCharacteristicFilterEntry outOfToleranceFilter)
               {
                  if (outOfToleranceFilter.IsMeasurementValueFilter)
                     newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitValueFilterEntry>().Setup(WellKnownToleranceLimits.ToleranceLimits));
                  else
                     newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitCharacteristicFilterEntry>().Setup(WellKnownToleranceLimits.ToleranceLimits, outOfToleranceFilter.DataSource));
                  newFilters.Remove(filter);
               }
               else if (filter is OutOfWarningLimitsMultiCharacteristicFilterEntry outOfWarningLimitFilter)
               {
                  if (outOfWarningLimitFilter.IsMeasurementValueFilter)
                     newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitValueFilterEntry>().Setup(WellKnownToleranceLimits.WarningLimits));
                  else
                     newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitCharacteristicFilterEntry>().Setup(WellKnownToleranceLimits.WarningLimits, outOfWarningLimitFilter.DataSource));
                  newFilters.Remove(filter);
               }

               // Characteristic and value variants are mapped the same way, each to the
               // tolerance-limit or warning-limit setup that matches its old type.
               if (filter is OutOfToleranceCharacteristicFilterEntry outOfToleranceCharacteristicFilter)
               {
                  newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitCharacteristicFilterEntry>()
                     .Setup(WellKnownToleranceLimits.ToleranceLimits, outOfToleranceCharacteristicFilter.DataSource));
                  newFilters.Remove(filter);
               }
               else if (filter is OutOfWarningLimitsCharacteristicFilterEntry outOfWarningLimitsCharacteristicFilter)
               {
                  newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitCharacteristicFilterEntry>()
                     .Setup(WellKnownToleranceLimits.WarningLimits, outOfWarningLimitsCharacteristicFilter.DataSource));
                  newFilters.Remove(filter);
               }
               else if (filter is OutOfToleranceValueFilterEntry)
               {
                  newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitValueFilterEntry>().Setup(WellKnownToleranceLimits.ToleranceLimits));
                  newFilters.Remove(filter);
               }
               else if (filter is OutOfWarningLimitsValueFilterEntry)
               {
                  newFilters.Add(_InstanceResolver.Resolve<OutOfToleranceLimitValueFilterEntry>().Setup(WellKnownToleranceLimits.WarningLimits));
                  newFilters.Remove(filter);
               }

               (filter as OutOfToleranceLimitValueFilterEntry)?.ConvertTo62(toleranceLimitConfiguration);
               (filter as OutOfToleranceLimitCharacteristicFilterEntry)?.ConvertTo62(toleranceLimitConfiguration);
               (filter as InToleranceLimitCharacteristicFilterEntry)?.ConvertTo62(toleranceLimitConfiguration);
            }

            // The rebuilt list is written back as an array; when there are no filters at all, the
            // property is left untouched.
            dataBinding.PlotDataFilters = newFilters.ToArray();
         }

         (dataBinding.CharacteristicComparer as OutOfToleranceLimitCharacteristicComparer)?.ConvertTo62(toleranceLimitConfiguration);
      }

      /// <summary>
      /// Several old names collapse to the same value; for example, "SelectedCharacteristic" and
      /// "AllCharacteristicsOnPartDeep" both yield AllCharacteristicsAndSubCharacteristics.
      /// </summary>
      public static MultiCharacteristicType ConvertOldMultiType(string multiType)
      {
         switch (multiType)
         {
            case "AllCharacteristicsOnPartDeep":
            case "AllCharacteristicsOfRootDeep":
            case "SelectedCharacteristic":
            case "DataBoundCharacteristicWithChildren":
               return MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics;
            case "DataBoundCharacteristic":
               return MultiCharacteristicType.SelectedOnly;
            case "AllCharacteristicsOnPart":
               return MultiCharacteristicType.AllDirectSubCharacteristics;
            case "AllCharacteristicsOnPartButLeavesOnly":
               return MultiCharacteristicType.AllCharacteristicsButLeavesOnly;
            case "AllCharacteristicsOnSamePage":
               return MultiCharacteristicType.AllCharacteristicsOnPage;
            // Any other string is passed unchanged to EnumParser<MultiCharacteristicType>.Parse.
            default:
               return EnumParser<MultiCharacteristicType>.Parse(multiType);
         }
      }
   }
}
