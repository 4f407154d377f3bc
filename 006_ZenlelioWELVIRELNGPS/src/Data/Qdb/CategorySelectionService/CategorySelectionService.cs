/*
 * Assigns each measurement value of a search result a display Category and keeps, per search
 * criteria selector, the categories a user has selected. GetMeasurementCategories reads the
 * selector's criteria and picks one of three separation modes: by group-by attribute, by assembly
 * order, or by parent part path. It fills a map from CategoryIndex to Category through the
 * SeparateBy helpers and CreateIndexPairsForValues. GetAvailableCategories turns the criteria's
 * group type into the list offered for selection, taken either from the views' group categories or
 * from the distinct values of that map. Selections live in _SelectedCategories;
 * SetSelectedCategories raises SelectedCategoriesChanged only when the set differs, and a change
 * reported by the measurement service is passed on as AvailableCategoriesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService
{
    public class CategorySelectionService : ICategorySelectionService
    {
        private readonly IMeasurementService _MeasurementService;

        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

        private readonly ISearchCriteriaManager _SearchCriteriaManager;

        /// <summary>
        /// Selected categories per selector; a missing key reads as an empty selection, and the
        /// stored array is the one handed to SetSelectedCategories, which GetSelectedCategories
        /// returns as is.
        /// </summary>
        private readonly Dictionary<SearchCriteriaSelector, Category[]> _SelectedCategories = new Dictionary<SearchCriteriaSelector, Category[]>();

        public CategorySelectionService(IMeasurementService measurementService, IInspectionPlanLookupService inspectionPlanLookupService, ISearchCriteriaManager searchCriteriaManager)
        {
            _MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException("inspectionPlanLookupService");
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException("searchCriteriaManager");
            // The handler only re-raises AvailableCategoriesChanged with empty arguments, so
            // listeners must call GetAvailableCategories again to learn the new list.
            _MeasurementService.MeasurementValuesChanged += MeasurementService_MeasurementValuesChanged;
        }

        private void MeasurementService_MeasurementValuesChanged(object sender, EventArgs e)
        {
            AvailableCategoriesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives every value of a measurement the category of its part's inspection plan path,
        /// keyed by the path itself; the color index is the order in which each distinct path is
        /// first met, so parts under paths A, B, A get 0, 1, 0.
        /// </summary>
        private void SeparateByParentPart(IDictionary<CategoryIndex, Category> separationCategories, IMeasurementViewCollection measurementData)
        {
            Dictionary<PathInformation, int> dictionary = new Dictionary<PathInformation, int>();
            foreach (GroupedMeasurement measurement in measurementData.Measurements)
            {
                Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity entity = _InspectionPlanLookupService.GetEntity(measurement.PartUUID);
                if (!dictionary.TryGetValue(entity.Path, out var value))
                {
                    value = dictionary.Count;
                    dictionary.Add(entity.Path, value);
                }

                Category category = new Category(entity.Path, entity.Path.ToString(), value);
                CreateIndexPairsForValues(separationCategories, measurement.Values, category);
            }
        }

        /// <summary>
        /// Measurements with an empty part UUID are dropped. Each remaining part's measurements are
        /// walked in reverse of their listed order, so with m1, m2, m3 for one part, m3 gets key -1
        /// and color 0, m2 gets -2 and color 1, and m1 gets -3 and color 2. Counting restarts at -1
        /// for every part, so the same position on different parts shares one category key.
        /// </summary>
        private void SeparateByOrder(IDictionary<CategoryIndex, Category> separationCategories, IMeasurementViewCollection measurementData)
        {
            MultiDictionary<Guid, GroupedMeasurement> measMap = new MultiDictionary<Guid, GroupedMeasurement>();
            measurementData.Measurements.Where((GroupedMeasurement meas) => meas.PartUUID != Guid.Empty).ForEach(delegate (GroupedMeasurement meas)
            {
                measMap.Add(meas.PartUUID, meas);
            });
            foreach (Guid partUuid in measMap.Keys)
            {
                int order = -1;
                foreach (GroupedMeasurement measurement in measMap[partUuid].Reverse())
                {
                    Category category = new Category(order, order.ToString() ?? "", Math.Abs(order) - 1);
                    CreateIndexPairsForValues(separationCategories, measurement.Values, category);
                    order--;
                }
            }
        }

        /// <summary>
        /// Caches one Category per distinct raw value in the local dictionary and passes its
        /// current count as the color index, so the first distinct value gets 0, the next 1, and so
        /// on; because a count is always passed, GetCategory keeps it instead of a catalog entry's
        /// own color index.
        /// </summary>
        private void SeparateByAttribute(IDictionary<CategoryIndex, Category> separationCategories, IMeasurementViewCollection measurementData, ushort groupByAttribute, DateTimeRange dateTimeRange)
        {
            Dictionary<object, Category> dictionary = new Dictionary<object, Category>();
            // A value key is read per measurement value, so every value across all views is
            // categorized on its own; otherwise the attribute is read once per measurement and its
            // category is shared by all of that measurement's values.
            if (DataService.Rest.ConfigurationExtensions.IsValueKey(_InspectionPlanLookupService.Configuration, groupByAttribute))
            {
                foreach (MeasurementValue measurementValue in measurementData
                             .SelectMany((IMeasurementView view) => view.Measurements)
                             .SelectMany((GroupedMeasurement measurement) => measurement.Values))
                {
                    object value = measurementValue.GetValue(groupByAttribute);
                    Category category = Category.Undefined;
                    // A null attribute value stays Category.Undefined and is not cached; when
                    // TryGetValue finds the value, the cached category is used.
                    if (value != null && !dictionary.TryGetValue(value, out category))
                    {
                        category = CategorySelectionServiceExtensions.GetCategory(_InspectionPlanLookupService.Configuration, _InspectionPlanLookupService.Catalogs, value, groupByAttribute, dateTimeRange, dictionary.Count);
                        dictionary.Add(value, category);
                    }

                    separationCategories.Add(CategoryIndex.Create(measurementValue), category);
                }

                return;
            }

            foreach (GroupedMeasurement measurement in measurementData.Measurements)
            {
                object attributeValue = measurement.GetValue(groupByAttribute);
                Category groupCategory = Category.Undefined;
                if (attributeValue != null && !dictionary.TryGetValue(attributeValue, out groupCategory))
                {
                    groupCategory = CategorySelectionServiceExtensions.GetCategory(_InspectionPlanLookupService.Configuration, _InspectionPlanLookupService.Catalogs, attributeValue, groupByAttribute, dateTimeRange, dictionary.Count);
                    // With a time span, different raw DateTimes can fall into one bucket and share
                    // a display text, so the color index is recomputed: the first entry gets 0, a
                    // text already seen reuses that entry's color, and a new text takes the last
                    // entry's color plus one. Three times where the first two share a bucket text
                    // get colors 0, 0, 1.
                    if (CategorySelectionServiceExtensions.IsGroupedByTime(_InspectionPlanLookupService.Configuration, attributeValue, groupByAttribute))
                    {
                        if (!dictionary.Any())
                        {
                            groupCategory = new Category(groupCategory.Key, groupCategory.Value, 0);
                        }
                        else
                        {
                            Category existingCategory = dictionary.Values.FirstOrDefault((Category c) => c.Value.Equals(groupCategory.Value));
                            groupCategory = ((existingCategory != null) ? new Category(groupCategory.Key, groupCategory.Value, existingCategory.ColorIndex) : new Category(groupCategory.Key, groupCategory.Value, dictionary.Values.Last().ColorIndex + 1));
                        }
                    }

                    dictionary.Add(attributeValue, groupCategory);
                }

                CreateIndexPairsForValues(separationCategories, measurement.Values, groupCategory);
            }
        }

        /// <summary>
        /// Every value in the sequence gets the same category; with the Dictionary built in
        /// GetMeasurementCategories, Add throws on a CategoryIndex already present, so each value
        /// must yield a distinct index.
        /// </summary>
        private static void CreateIndexPairsForValues(IDictionary<CategoryIndex, Category> separationCategories, IEnumerable<MeasurementValue> values, Category category)
        {
            foreach (MeasurementValue value in values)
            {
                separationCategories.Add(CategoryIndex.Create(value), category);
            }
        }

        /// <summary>
        /// Shared empty result for missing criteria, missing measurements or an absent selection.
        /// </summary>
        private static readonly Category[] EmptyCategories = new Category[0];

        /// <summary>
        /// The group attribute comes from Grouped settings that have a GroupBy, or else from an
        /// assembly analysis over assemblies grouped by attribute. The list holds the distinct
        /// non-null GroupByCategory values of the views, sorted by Category's ordering. When a
        /// group attribute exists but no view has a category, the list is the single
        /// Category.Undefined, so there is still one entry to select.
        /// </summary>
        private Category[] GetMeasurementGroupCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            SearchCriteriaDescription searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return EmptyCategories;
            }

            ushort? groupBy = null;
            if (searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped && searchCriteria.Settings.GroupBy.HasValue)
            {
                groupBy = searchCriteria.Settings.GroupBy;
            }
            else if (searchCriteria.AssemblyAnalysis != null && searchCriteria.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies && searchCriteria.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute)
            {
                groupBy = searchCriteria.AssemblyAnalysis.SeparationKey;
            }

            if (groupBy.HasValue)
            {
                IMeasurementViewCollection allMeasurements = _MeasurementService.GetAllMeasurements(searchCriteriaSelector);
                if (allMeasurements == null)
                {
                    return EmptyCategories;
                }

                List<Category> categories = allMeasurements.Select((IMeasurementView view) => view.GroupByCategory).FilterNull().Distinct()
                    .OrderBy((Category c) => c)
                    .ToList();
                if (categories.Count == 0)
                {
                    categories.Add(Category.Undefined);
                }

                return categories.ToArray();
            }

            return EmptyCategories;
        }

        /// <summary>
        /// Compares as sets, so order and duplicates are ignored and null on either side counts as
        /// empty. Stored {A, B} against new [B, A, A] is unchanged, and an empty new selection with
        /// no stored entry is also unchanged.
        /// </summary>
        private bool HaveCategoriesChanged(SearchCriteriaSelector searchCriteriaSelector, IEnumerable<Category> newCategories)
        {
            _SelectedCategories.TryGetValue(searchCriteriaSelector, out var value);
            return !new HashSet<Category>(value ?? EmptyCategories).SetEquals(newCategories ?? EmptyCategories);
        }

        /// <summary>
        /// Builds a fresh map on every call; nothing is cached, so each call makes a full pass over
        /// all measurements.
        /// </summary>
        public IDictionary<CategoryIndex, Category> GetMeasurementCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            Dictionary<CategoryIndex, Category> dictionary = new Dictionary<CategoryIndex, Category>();
            SearchCriteriaDescription searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return dictionary;
            }

            bool separateByParentPart = false;
            bool separateByOrder = false;
            ushort? groupBy = null;
            DateTimeRange dateTimeRange = null;
            // Settings grouping in a Separated mode with a GroupBy wins over any assembly
            // analysis. Only otherwise does the assembly analysis choose: a Separation x-axis
            // separates by parent part, and an Assemblies x-axis groups either by order or by its
            // SeparationKey attribute.
            if (searchCriteria.Settings.GroupBy.HasValue && (searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Separated || searchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.SeparatedNoGaps))
            {
                groupBy = searchCriteria.Settings.GroupBy;
                // The time span is set only for settings grouping; the assembly-analysis attribute
                // path passes null, so DateTime values there are not bucketed.
                dateTimeRange = searchCriteria.Settings.GroupByTimeSpan;
            }
            else if (searchCriteria.AssemblyAnalysis != null)
            {
                separateByParentPart = searchCriteria.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Separation;
                if (searchCriteria.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies)
                {
                    separateByOrder = searchCriteria.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByOrder;
                    groupBy = ((searchCriteria.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute) ? searchCriteria.AssemblyAnalysis.SeparationKey : ((ushort?)null));
                }
            }

            IMeasurementViewCollection allMeasurements = _MeasurementService.GetAllMeasurements(searchCriteriaSelector);
            if (allMeasurements == null)
            {
                return dictionary;
            }

            // If several modes are set, the group-by attribute takes precedence over order, and
            // order over parent part; with none set, the map stays empty.
            if (groupBy.HasValue)
            {
                SeparateByAttribute(dictionary, allMeasurements, groupBy.Value, dateTimeRange);
            }
            else if (separateByOrder)
            {
                SeparateByOrder(dictionary, allMeasurements);
            }
            else if (separateByParentPart)
            {
                SeparateByParentPart(dictionary, allMeasurements);
            }

            return dictionary;
        }

        public event EventHandler<EventArgs> AvailableCategoriesChanged;

        public event EventHandler<SearchCriteriaSelectorEventArgs> SelectedCategoriesChanged;

        public Category[] GetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            if (searchCriteriaSelector == null)
            {
                throw new ArgumentNullException("searchCriteriaSelector");
            }

            if (!_SelectedCategories.TryGetValue(searchCriteriaSelector, out var value))
            {
                return EmptyCategories;
            }

            return value;
        }

        /// <summary>
        /// A null array is stored as empty, which the extension checks read as everything selected.
        /// The event fires only when HaveCategoriesChanged finds a different set, so setting the
        /// same set again in another order raises nothing.
        /// </summary>
        public void SetSelectedCategories(SearchCriteriaSelector searchCriteriaSelector, params Category[] categories)
        {
            if (searchCriteriaSelector == null)
            {
                throw new ArgumentNullException("searchCriteriaSelector");
            }

            if (HaveCategoriesChanged(searchCriteriaSelector, categories))
            {
                _SelectedCategories[searchCriteriaSelector] = categories ?? EmptyCategories;
                this.SelectedCategoriesChanged?.Invoke(this, new SearchCriteriaSelectorEventArgs(searchCriteriaSelector));
            }
        }

        /// <summary>
        /// Returns empty when the selector has no criteria or no measurements, before any mode is
        /// examined. Grouped mode uses the views' group categories, and the Separated modes take
        /// the distinct categories of GetMeasurementCategories, sorted. Every other group type
        /// gives none.
        /// </summary>
        public Category[] GetAvailableCategories(SearchCriteriaSelector searchCriteriaSelector)
        {
            if (searchCriteriaSelector == null)
            {
                throw new ArgumentNullException("searchCriteriaSelector");
            }

            SearchCriteriaDescription searchCriteria = _SearchCriteriaManager.GetSearchCriteria(searchCriteriaSelector);
            if (searchCriteria == null)
            {
                return EmptyCategories;
            }

            if (_MeasurementService.GetAllMeasurements(searchCriteriaSelector) == null)
            {
                return EmptyCategories;
            }

            switch (searchCriteria.Settings.GroupType)
            {
                case MeasurementCriteriaGroupType.Grouped:
                    return GetMeasurementGroupCategories(searchCriteriaSelector);
                case MeasurementCriteriaGroupType.Separated:
                case MeasurementCriteriaGroupType.SeparatedNoGaps:
                    return (from c in GetMeasurementCategories(searchCriteriaSelector).Values.Distinct()
                            orderby c
                            select c).ToArray();
                default:
                    return EmptyCategories;
            }
        }
    }
}
