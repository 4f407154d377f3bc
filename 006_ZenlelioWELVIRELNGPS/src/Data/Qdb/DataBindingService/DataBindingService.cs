/*
 * Turns an element's data binding into an ordered list of inspection plan entities. GetEntities
 * runs a fixed pipeline: GetBoundEntities resolves and widens the data names, then
 * ApplyInspectionPlanFilters narrows them, then characteristic filters check them against
 * measurements, and finally Sort orders them. Measurements are fetched only when a characteristic
 * filter or comparer needs them. For the page-wide multi types, GetBoundEntities recurses through
 * GetEntitiesOnPage into the other elements of the page. GetParentParts reuses the same pipeline
 * without sorting and hands the result to the inspection plan service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    /// <summary>
    /// Resolves the data binding of an element into inspection plan entities: the bound data names
    /// are widened according to the multi characteristic type, then the inspection plan filters and
    /// characteristic filters of the element and its parents are applied, and the result is sorted
    /// by the comparer in effect.
    /// </summary>
    public class DataBindingService : IDataBindingService
    {
        /// <summary>
        /// Shared result for a null source, so no list is allocated for it.
        /// </summary>
        private static readonly IReadOnlyList<IInspectionPlanEntity> EmptyEntityList = new IInspectionPlanEntity[0];

        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly ISettingsService _SettingsService;
        private readonly IDataBindingServiceDependencies _Dependencies;
        private readonly IRelatedDataBindingProvider _RelatedDataBindingProvider;

        /// <summary>
        /// All four dependencies are required; a null one throws here at construction instead of
        /// failing later inside a query.
        /// </summary>
        public DataBindingService(IInspectionPlanService inspectionPlanService, ISettingsService settingsService, IDataBindingServiceDependencies dependencies, IRelatedDataBindingProvider relatedDataBindingProvider)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _RelatedDataBindingProvider = relatedDataBindingProvider ?? throw new ArgumentNullException(nameof(relatedDataBindingProvider));
        }

        /// <summary>
        /// Inspection plan filters run before characteristic filters, so the measurement checks
        /// only see entities that already passed the plan filters.
        /// </summary>
        public IReadOnlyList<IInspectionPlanEntity> GetEntities(IDataBindingSource dataBindingSource, bool sortEntities)
        {
            if (dataBindingSource == null)
                return EmptyEntityList;

            var entities = GetBoundEntities(dataBindingSource);
            entities = ApplyInspectionPlanFilters(dataBindingSource, entities);

            // Characteristic filters and comparers work on measurement data, which is fetched only
            // when one of them is set.
            var characteristicFilters = dataBindingSource.GetPlotDataFilters().OfType<CharacteristicFilterEntry>().ToArray();
            // The comparer is only looked up when sorting, so an unsorted call fetches
            // measurements only if a characteristic filter is set.
            var characteristicComparer = sortEntities ? dataBindingSource.GetCharacteristicComparer() : null;
            IMeasurementViewCollection measurements = null;
            if (characteristicFilters.Length > 0 || characteristicComparer != null)
                measurements = GetMeasurements(dataBindingSource);

            // An entity is kept only if every characteristic filter accepts it. If no measurements
            // came back, the characteristic filters are skipped and all entities pass.
            if (characteristicFilters.Length > 0 && measurements != null)
                entities = entities.Where(entity => characteristicFilters.All(filter => filter.IsValid(measurements, entity))).ToList();

            if (sortEntities)
                entities = Sort(dataBindingSource, entities, characteristicComparer, measurements);

            return entities;
        }

        public IReadOnlyList<IInspectionPlanEntity> GetParentParts(IDataBindingSource dataBindingSource)
        {
            if (dataBindingSource == null)
                return EmptyEntityList;

            // Passes the entities unsorted, so no comparer is looked up and no measurements are
            // fetched for sorting.
            return _InspectionPlanService.GetParentParts(GetEntities(dataBindingSource, false));
        }

        /// <summary>
        /// The entities of the data names in effect, widened by the multi characteristic type.
        /// </summary>
        private List<IInspectionPlanEntity> GetBoundEntities(IDataBindingSource dataBindingSource)
        {
            var dataNames = dataBindingSource.GetResultingDataNames();
            // Empty data names resolve to null and are dropped here.
            var selected = dataNames.DataNames.Select(Resolve).Where(entity => entity != null).ToArray();

            IEnumerable<IInspectionPlanEntity> result;
            switch (dataNames.MultiType)
            {
                // Example: selected characteristic A with sub-characteristics B and C gives A, B,
                // C. A is prepended so it counts itself, but if A is a part, the IsCharacteristic
                // check drops it.
                case MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics:
                    result = selected.SelectMany(entity => _InspectionPlanService.GetChildrenOf(entity, true, false).Prepend(entity)).Where(entity => entity.IsCharacteristic());
                    break;
                case MultiCharacteristicType.AllDirectSubCharacteristics:
                    // Only the children are taken; the selected entity itself is not part of the
                    // result.
                    result = selected.SelectMany(entity => _InspectionPlanService.GetChildrenOf(entity, false, false).Where(child => child.IsCharacteristic()));
                    break;
                case MultiCharacteristicType.AllCharacteristicsButLeavesOnly:
                    result = selected.SelectMany(entity => _InspectionPlanService.GetLeafCharacteristicsOf(entity, false));
                    break;
                case MultiCharacteristicType.AllDependentCharacteristics:
                    result = selected.SelectMany(entity => _InspectionPlanService.GetDependentCharacteristics(entity));
                    break;
                // These page-wide types ignore the selected entities and collect those bound by
                // other elements of the page.
                case MultiCharacteristicType.AllCharacteristicsOnPage:
                    result = GetEntitiesOnPage(dataBindingSource, dataNames.ReferencedPage, false);
                    break;
                case MultiCharacteristicType.AllCharacteristicsWithCommonMeasurementSelection:
                    result = GetEntitiesOnPage(dataBindingSource, dataNames.ReferencedPage, true);
                    break;
                default:
                    result = selected;
                    break;
            }

            // Removes entities that appear twice, for example when two page elements bind the same
            // characteristic.
            return result.Distinct(InspectionPlanEntityEqualityComparer.Default).ToList();
        }

        /// <summary>
        /// The characteristics bound by the other elements of the referenced page, or of the
        /// element's own page. Elements that themselves collect the page's characteristics are left
        /// out.
        /// </summary>
        private IEnumerable<IInspectionPlanEntity> GetEntitiesOnPage(IDataBindingSource dataBindingSource, PageID? referencedPage, bool commonMeasurementSelectionOnly)
        {
            // A referenced page wins over the element's own page; with neither, the result is
            // empty.
            var pageId = referencedPage ?? dataBindingSource.PageID;
            if (!pageId.HasValue)
                return Enumerable.Empty<IInspectionPlanEntity>();

            // The element's measurement layer; with commonMeasurementSelectionOnly, only elements
            // on the same layer contribute.
            var layer = dataBindingSource.SearchCriteriaSelector.AmsID;
            // Leaving out this source and every other page collector stops GetBoundEntities and
            // GetEntitiesOnPage from recursing into each other without end.
            return _RelatedDataBindingProvider.GetDataBindingsOnPage(pageId.Value)
                .Where(source => source != dataBindingSource && !CollectsPageEntities(source))
                .Where(source => !commonMeasurementSelectionOnly || source.SearchCriteriaSelector.AmsID.Equals(layer))
                .SelectMany(GetBoundEntities)
                .Where(entity => entity.IsCharacteristic());
        }

        private static bool CollectsPageEntities(IDataBindingSource dataBindingSource)
        {
            var multiType = dataBindingSource.GetResultingDataNames().MultiType;
            return multiType == MultiCharacteristicType.AllCharacteristicsOnPage || multiType == MultiCharacteristicType.AllCharacteristicsWithCommonMeasurementSelection;
        }

        /// <summary>
        /// The current entity of a data name; the stored entity when the plan does not know it.
        /// </summary>
        private IInspectionPlanEntity Resolve(DataName dataName)
        {
            // Returning null for an empty name lets GetBoundEntities filter it out.
            if (dataName.IsEmpty)
                return null;

            // Looks the entity up by its path in the current plan and falls back to the entity
            // stored in the data name.
            return _InspectionPlanService.GetEntity(dataName.Path) ?? dataName.Entity;
        }

        /// <summary>
        /// Applies the report's inspection plan filter and then those of the element and its
        /// parents.
        /// </summary>
        private List<IInspectionPlanEntity> ApplyInspectionPlanFilters(IDataBindingSource dataBindingSource, List<IInspectionPlanEntity> entities)
        {
            // Prepend puts the report's filter first. Null filters and filters without conditions
            // are skipped, and each remaining filter narrows the list left by the previous one.
            var filters = dataBindingSource.GetInspectionPlanFilters().Prepend(_InspectionPlanService.InspectionPlanFilter).Where(filter => filter != null && filter.HasConditions);
            foreach (var filter in filters)
            {
                // ToList inside the try makes the lazy Where run before EndFilterOperation. The
                // finally block ends the operation even if IsDirectMatch throws.
                filter.BeginFilterOperation();
                try
                {
                    entities = entities.Where(filter.IsDirectMatch).ToList();
                }
                finally
                {
                    filter.EndFilterOperation();
                }
            }

            return entities;
        }

        private IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource)
        {
            // Characteristic filters are left out because they act on entities, not measurements.
            var measurementFilters = dataBindingSource.GetPlotDataFilters().Where(filter => filter.FilterType != PlotDataFilterType.Characteristic).ToList();
            return _Dependencies.GetMeasurementsForSelector(dataBindingSource.SearchCriteriaSelector, measurementFilters);
        }

        /// <summary>
        /// A characteristic comparer sorts by measurement data; otherwise the inspection plan
        /// comparer of the element, of the report or the default one is used.
        /// </summary>
        private List<IInspectionPlanEntity> Sort(IDataBindingSource dataBindingSource, List<IInspectionPlanEntity> entities, MultiCharacteristicComparer characteristicComparer, IMeasurementViewCollection measurements)
        {
            // Zero or one entity needs no ordering; this also skips initializing the comparer.
            if (entities.Count < 2)
                return entities;

            if (characteristicComparer != null)
            {
                // Initialize must precede BeginSortOperation. ToList runs the sort before
                // EndSortOperation in the finally block.
                characteristicComparer.Initialize(measurements, _InspectionPlanService, _SettingsService);
                characteristicComparer.BeginSortOperation(entities);
                try
                {
                    return entities.OrderBy(entity => entity, characteristicComparer).ToList();
                }
                finally
                {
                    characteristicComparer.EndSortOperation();
                }
            }

            // Falls back from the element's comparer to the service's comparer and then to the
            // default.
            var comparer = dataBindingSource.GetInspectionPlanComparer() ?? _InspectionPlanService.Comparer ?? InspectionPlanEntityComparer.Default;
            return entities.OrderBy(entity => entity, comparer).ToList();
        }
    }
}
