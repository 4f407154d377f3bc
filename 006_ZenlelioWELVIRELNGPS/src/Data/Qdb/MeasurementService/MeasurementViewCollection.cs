/*
 * Turns a list of measurement UUIDs into an array of grouped measurements, then into a list of
 * measurement views built from that array. The constructor only stores its inputs, so
 * GroupByPrimaryMeasurementKey() must run first to fill _GroupedMeasurements. CreateDefaultView,
 * both attribute groupings and GroupByOrder all read that array. Each of them, once its key is
 * accepted, clears and rebuilds _MeasurementViews and sets GroupingType.
 * GroupByMeasurementValueAttribute also replaces the grouped array itself, so any grouping called
 * after it works on the split groups. The indexer, Count and the enumerator expose whichever views
 * the last grouping call produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    /// <summary>
    /// Provides a collection of measurement views grouped by a grouping criteria like mastergeo serial number
    /// </summary>
    [DebuggerDisplay("MeasurementViewTable [{Count} measurement views, GroupingType: {GroupingType}]")]
    public class MeasurementViewCollection : IMeasurementViewCollection
    {
        #region Fields

        /// <summary>
        /// Shared empty array used when the constructor gets no reference measurements, so
        /// ReferenceMeasurements is never null.
        /// </summary>
        private static readonly MeasurementValueContainer[] EmptyMeasurementValues = new MeasurementValueContainer[0];

        private readonly IMeasurementStore _MeasurementStore;
        /// <summary>
        /// Stays null when the master part from the search criteria cannot be resolved; MasterPart
        /// is then null and the ordering by master part is skipped.
        /// </summary>
        private readonly MasterGuidComparer _MasterGuidComparer;
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly SearchCriteriaDescription _SearchCriteria;

        private readonly List<IMeasurementView> _MeasurementViews = new List<IMeasurementView>();
        /// <summary>
        /// Starts empty so MeasurementCount and the grouping methods work before any grouping. It
        /// is replaced by GroupByPrimaryMeasurementKey() and GroupByMeasurementValueAttribute.
        /// </summary>
        private GroupedMeasurement[] _GroupedMeasurements = new GroupedMeasurement[0];

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementViewCollection" /> class.
        /// </summary>
        /// <param name="inspectionPlanLookupService">The inspection plan lookup service.</param>
        /// <param name="measurementStore">The measurement store.</param>
        /// <param name="measurementUuids">The measurement UUIDs.</param>
        /// <param name="characteristicUuids">The characteristic UUIDs.</param>
        /// <param name="parentPartUuids">The root parts of the inspection plan.</param>
        /// <param name="referenceMeasurements">The reference measurement container.</param>
        /// <param name="searchCriteria">The current search criteria parameters</param>
        /// <exception cref="System.ArgumentNullException">inspectionPlanLookupService
        /// or
        /// measurementStore</exception>
        public MeasurementViewCollection(IInspectionPlanLookupService inspectionPlanLookupService,
            IMeasurementStore measurementStore, Guid[] measurementUuids, Guid[] characteristicUuids, Guid[] parentPartUuids,
            MeasurementValueContainer[] referenceMeasurements, SearchCriteriaDescription searchCriteria)
        {
            // The three dependencies are checked before use; searchCriteria must be non-null
            // because it is read on the next lines.
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            _SearchCriteria = searchCriteria ?? throw new ArgumentNullException(nameof(searchCriteria));
            _MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));

            // May be null; GroupByPrimaryMeasurementKey() then creates one grouped measurement per
            // measurement instead of merging by key.
            PrimaryMeasurementKey = searchCriteria.GetEffectivePrimaryMeasurementKey();
            // The master part is looked up through the lookup service; an unknown or missing
            // entity gives a null Uuid and therefore no comparer.
            var masterPart = _InspectionPlanLookupService.GetEntity(searchCriteria.PrimaryMeasurementKeySettings.MasterPart);
            var masterGuid = masterPart?.Uuid;
            _MasterGuidComparer = masterGuid != null ?
                new MasterGuidComparer(masterGuid) : null;

            // A null UUID list becomes empty, so grouping yields no measurements.
            // CharacteristicUuids is stored as given, but GroupByPrimaryMeasurementKey() builds a
            // HashSet from it, which requires it to be non-null.
            MeasurementUuids = measurementUuids ?? new Guid[0];
            CharacteristicUuids = characteristicUuids;
            ParentPartUuids = parentPartUuids;
            ReferenceMeasurements = referenceMeasurements ?? MeasurementViewCollection.EmptyMeasurementValues;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parent parts of the inspection plan.
        /// </summary>
        public Guid[] ParentPartUuids
        {
            get;
        }

        /// <summary>
        /// Gets the characteristic UUIDs filter.
        /// </summary>
        public Guid[] CharacteristicUuids
        {
            get;
        }

        /// <summary>
        /// Gets the used measurement UUIDs.
        /// </summary>
        public Guid[] MeasurementUuids
        {
            get;
        }

        /// <summary>
        /// Primary measurement key.
        /// </summary>
        private ushort? PrimaryMeasurementKey
        {
            get;
        }

        /// <summary>
        /// Gets the master part's GUID.
        /// </summary>
        private Guid? MasterPart => _MasterGuidComparer?.MasterGuid;

        /// <summary>
        /// All grouped measurements of this collection.
        /// </summary>
        public IEnumerable<GroupedMeasurement> Measurements => _GroupedMeasurements;

        /// <summary>
        /// Gets the reference measurements for tolerance state evaluation.
        /// </summary>
        public MeasurementValueContainer[] ReferenceMeasurements
        {
            get;
        }

        /// <summary>
        /// Gets the grouping type.
        /// </summary>
        public GroupingType GroupingType
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether the collection uses a SpecificSelectionSearchCriteria
        /// </summary>
        private bool UsesSpecificSelection
        {
            get
            {
                SpecificSelectionCriteria specificSelectionSearchCriteria = _SearchCriteria.SpecificSelection;
                // True when a specific selection exists and it either names measurement UUIDs or,
                // under the by-attribute strategy, carries an attribute condition. In that case
                // the caller's UUID order is kept unsorted.
                return specificSelectionSearchCriteria != null &&
                       (specificSelectionSearchCriteria.SpecificMeasUuidSearch != null || (_SearchCriteria.SearchStrategy == MeasurementSearchStrategy.ByAttribute && specificSelectionSearchCriteria.SpecificAttributeConditionSearch != null));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Group by primary measurement key.
        /// </summary>
        public void GroupByPrimaryMeasurementKey()
        {
            // Every value search condition from the criteria becomes one or more filter chains,
            // and these are combined with AND, so a value must pass all of them to be kept.
            FilterChain<MeasurementValue>[] attributeFilterChains = _SearchCriteria
               .GetValueSearchConditions(_InspectionPlanLookupService.Configuration)
               .SelectMany(FilterChainHelper.BuildAttributeConditionFilterChain<MeasurementValue>).ToArray();
            AndFilterChain<MeasurementValue> measValueFilter = new AndFilterChain<MeasurementValue>(attributeFilterChains);
            // activate Filter
            measValueFilter.BeginFilterOperation();


            // UUIDs are resolved through the store in the given order, and FilterNull is applied
            // to the lookups.
            IEnumerable<Measurement> measurements = MeasurementUuids
                .Select(uuid => _MeasurementStore[uuid]).FilterNull();

            if (!this.UsesSpecificSelection)
            {
                // ToArray materializes each ordering so the store lookups run once and the result
                // is not re-evaluated lazily.
                measurements = measurements.OrderBy(meas => meas.Time).ToArray();

                if (this.MasterPart != null)
                {
                    // LINQ OrderBy is stable, so measurements with equal part rank keep the time
                    // order from the previous step. For example, with two parts, each part's
                    // measurements stay oldest first while the master comparer decides which part
                    // comes first.
                    measurements = measurements.OrderBy(meas => meas.PartUuid, _MasterGuidComparer).ToArray();
                }
            }

            // A set makes the per-value characteristic check in MeasurementValueSelector a hash
            // lookup.
            var characteristics = new HashSet<Guid>(CharacteristicUuids);
            if (PrimaryMeasurementKey != null)
            {
                // Measurements whose primary key attribute compares equal are merged into one
                // GroupedMeasurement. Its characteristics are the distinct ones among all members'
                // values that pass the selector, and its label is that attribute read from the
                // group key, which is the first measurement in the group. For example, if A, B and
                // C have key values S1, S1 and S2, this yields two grouped measurements labelled
                // S1 and S2.
                _GroupedMeasurements = measurements
                .GroupBy(m => m, new PrimaryMeasurementKeyMeasurementEqualityComparer(PrimaryMeasurementKey))
                .Select(group => new GroupedMeasurement(group.Select(m => _MeasurementStore[m.Uuid]),
                        group.SelectMany(measurement => measurement.Values.Where(v => MeasurementViewCollection.MeasurementValueSelector(characteristics, v, measValueFilter)))
                            .Select(v => v.Characteristic).Distinct().ToArray(),
                        ((AttributeCollection)group.Key)[PrimaryMeasurementKey.Value], _MeasurementStore.UseHistory))
                .ToArray();
            }
            else
            {
                // Without a primary key, each measurement becomes its own grouped measurement,
                // holding the characteristics of its selected values; no Distinct is applied here.
                _GroupedMeasurements = measurements.Select(meas => new GroupedMeasurement(_MeasurementStore[meas.Uuid],
                    meas.Values.Where(v => MeasurementViewCollection.MeasurementValueSelector(characteristics, v, measValueFilter)).Select(v => v.Characteristic).ToArray(), 
                    _MeasurementStore.UseHistory)).ToArray();
            }
        }

        /// <summary>
        /// A value counts only if it is non-null, its characteristic is in the requested set, and
        /// the combined attribute filter accepts it.
        /// </summary>
        private static bool MeasurementValueSelector(HashSet<Guid> characteristics, MeasurementValue value, FilterChain<MeasurementValue> filter)
        {
            return value != null && characteristics.Contains(value.Characteristic.Uuid) && filter.IsValid(value);
        }

        /// <summary>
        /// Creates a default view.
        /// </summary>
        /// <param name="defaultMeasurementNameKey">The measurement key that becomes the default description of the created measurementView.</param>
        public void CreateDefaultView(ushort? defaultMeasurementNameKey = null)
        {
            // Produces one view per grouped measurement, keyed by that measurement's UUID and with
            // no category, so the view count equals MeasurementCount.
            _MeasurementViews.Clear();
            this.GroupingType = GroupingType.None;
            foreach (GroupedMeasurement measurement in _GroupedMeasurements)
            {
                _MeasurementViews.Add(new MeasurementView(_InspectionPlanLookupService,
                    _MeasurementStore, measurement.UUID, this.GroupingType, null, new[] { measurement }, defaultMeasurementNameKey));
            }
        }

        /// <summary>
        /// Group measurements by their primary measurement key.
        /// </summary>
        /// <param name="primaryMeasurementKey"></param>
        /// <param name="sortViews"></param>
        public void GroupByPrimaryMeasurementKey(ushort primaryMeasurementKey, MeasurementViewOrder sortViews)
        {
            // An invalid key returns early and leaves the existing views and GroupingType
            // unchanged.
            if (!_InspectionPlanLookupService.Configuration.IsMeasurementKey(primaryMeasurementKey))
            {
                return;
            }

            this.GroupingType = GroupingType.PrimaryMeasurementKey;
            this.ApplyGroupByAttribut(primaryMeasurementKey, null, null, sortViews);
        }

        /// <summary>
        /// Group measurements by the same attributes
        /// </summary>
        /// <param name="groupByKey">the attribute key which should be grouped</param>
        /// <param name="groupByTimeSpan"></param>
        /// <param name="dateSearchCriteria"></param>
        /// <param name="sortViews">the sorting order</param>
        public void GroupByMeasurementAttribute(ushort? groupByKey, DateTimeRange groupByTimeSpan = null, DateSearchCriteriaDescription dateSearchCriteria = null, MeasurementViewOrder sortViews = MeasurementViewOrder.None)
        {
            // A null key or a key that is not a measurement key is ignored, leaving the current
            // views and GroupingType in place.
            if (groupByKey == null || !_InspectionPlanLookupService.Configuration.IsMeasurementKey(groupByKey.Value))
            {
                return;
            }

            this.GroupingType = GroupingType.Attribute;
            this.ApplyGroupByAttribut(groupByKey.Value, groupByTimeSpan, dateSearchCriteria, sortViews);
        }


        /// <summary>
        /// Shared by both measurement-key groupings. GroupingType must already be set by the
        /// caller, because every view created here receives it.
        /// </summary>
        private void ApplyGroupByAttribut(ushort groupByKey, DateTimeRange groupByTimeSpan, DateSearchCriteriaDescription dateSearchCriteria, MeasurementViewOrder sortViews)
        {
            _MeasurementViews.Clear();
            // Each grouped measurement is placed in a category derived from its value for the
            // given measurement attribute.
            Dictionary<Category, List<GroupedMeasurement>> groups = this.GenerateGroups(groupByKey, groupByTimeSpan, m => m.GetValue(groupByKey));
            IEnumerable<KeyValuePair<Category, List<GroupedMeasurement>>> sortedGroups = groups;
            // When grouping by measurement time with a time span, every span category between the
            // start and end date is added, even with no measurements, so gaps show up as empty
            // views. This only happens if at least one group already exists.
            if (groups.Any() && groupByKey == MetaAttributes.Measurement.MeasTime && groupByTimeSpan != null)
            {
                var (start, end) = this.GetStartEndDate(dateSearchCriteria);
                // If no date range can be determined, no empty categories are added.
                if (start != null && end != null)
                {
                    foreach (Category category in groupByTimeSpan.GetCategories(start.Value, end.Value))
                    {
                        if (!groups.ContainsKey(category))
                        {
                            groups.Add(category, new List<GroupedMeasurement>());
                        }
                    }
                }
            }
            // Attribute order sorts by category using the view key comparer; Time order sorts
            // groups by the latest time among their members. Any other value keeps the
            // dictionary's enumeration order.
            if (sortViews == MeasurementViewOrder.Attribute)
            {
                sortedGroups = groups.OrderBy(entry => entry.Key, new MeasurementViewKeyComparer());
            }
            else if (sortViews == MeasurementViewOrder.Time)
            {
                sortedGroups = groups.OrderBy(entry => entry.Value.Max(m => m.Time));
            }

            // One view per category, keyed by the category's key and holding that category's
            // grouped measurements.
            this._MeasurementViews.AddRange(sortedGroups.Select(entry =>
                new MeasurementView(_InspectionPlanLookupService, _MeasurementStore,
                    entry.Key.Key, this.GroupingType, entry.Key, entry.Value.ToArray())));
        }

        /// <summary>
        /// Groups are built in the order of _GroupedMeasurements, so each list keeps that order.
        /// The current group count is passed to the configuration when it computes a category, and
        /// measurements mapping to an equal category share one list.
        /// </summary>
        private Dictionary<Category, List<GroupedMeasurement>> GenerateGroups(ushort groupByKey, DateTimeRange groupByTimeSpan, Func<GroupedMeasurement, object> valueHandler)
        {
            var groups = new Dictionary<Category, List<GroupedMeasurement>>();
            Configuration configuration = _InspectionPlanLookupService.Configuration;
            CatalogCollection catalogs = _InspectionPlanLookupService.Catalogs;
            foreach (GroupedMeasurement measurement in _GroupedMeasurements)
            {
                Category category = configuration.GetCategory(catalogs, valueHandler(measurement), groupByKey, groupByTimeSpan, groups.Count);
                if (!groups.TryGetValue(category, out List<GroupedMeasurement> locationValues))
                {
                    locationValues = new List<GroupedMeasurement>();
                    groups.Add(category, locationValues);
                }

                locationValues.Add(measurement);
            }
            return groups;
        }

        /// <summary>
        /// Gets start and end date from the date search criteria. Uses the current time or the measurement time as fallback.
        /// </summary>
        private Tuple<DateTime?, DateTime?> GetStartEndDate(DateSearchCriteriaDescription dateSearchCriteria)
        {
            // Both dates stay null unless date criteria are given. If they are, the start and end
            // are computed relative to the last measurement time, with an inclusive end limit.
            DateTime? start = null, end = null;
            if (dateSearchCriteria != null)
            {
                DateTime? lastMeasurementTime = this.GetLastMeasurementTime();
                start = dateSearchCriteria.GetStartDate(lastMeasurementTime);
                end = dateSearchCriteria.GetEndDate(lastMeasurementTime, RangeLimitType.Inclusive);
            }

            // Each bound still missing after the criteria step is filled from the earliest or
            // latest time of the grouped measurements. Measurements without a time are ignored; if
            // none have a time, the bound remains null and the caller skips gap filling.
            if (start == null || end == null)
            {
                // Fallback
                DateTime[] dates = _GroupedMeasurements.FilterNull().Where(m => m.Time != null).Select(m => m.Time.Value).ToArray();
                if (dates.Length > 0)
                {
                    if (start == null)
                    {
                        start = dates.Min();
                    }

                    if (end == null)
                    {
                        end = dates.Max();
                    }
                }
            }

            return new Tuple<DateTime?, DateTime?>(start, end);
        }

        /// <summary>
        /// Group measurements by the same attribute of their role values
        /// </summary>
        /// <param name="groupByKey">the attribute key which should be grouped</param>
        /// <param name="groupByTimeSpan"></param>
        /// <param name="sortViews">the sorting order</param>
        public void GroupByMeasurementValueAttribute(ushort? groupByKey, DateTimeRange groupByTimeSpan, bool sortViews)
        {
            // Only value attribute keys are accepted here; otherwise the call returns with views
            // and grouping unchanged.
            if (groupByKey == null || !_InspectionPlanLookupService.Configuration.IsValueKey(groupByKey.Value))
            {
                return;
            }

            this.GroupingType = GroupingType.Attribute;

            _MeasurementViews.Clear();
            var groupedMeasurements = new List<GroupedMeasurement>();
            // Each grouped measurement is split into one grouped measurement per distinct value of
            // the attribute across its values. For example, values for c1 and c2 with attribute A
            // and a value for c3 with attribute B give two entries, holding characteristics c1, c2
            // and c3.
            foreach (GroupedMeasurement meas in _GroupedMeasurements.FilterNull())
            {
                groupedMeasurements.AddRange(meas.Values.GroupBy(value => value[groupByKey.Value]).Select(
                    group => new GroupedMeasurement(meas, group.Select(v => v.Characteristic).ToArray())));
            }
            // The split replaces the collection's grouped measurements, so Measurements,
            // MeasurementCount and any later grouping call see the split entries.
            _GroupedMeasurements = groupedMeasurements.ToArray();

            // The first value's attribute can stand for the whole entry, because every entry came
            // from a GroupBy on that attribute and holds at least one value.
            Dictionary<Category, List<GroupedMeasurement>> groups = this.GenerateGroups(groupByKey.Value, groupByTimeSpan, m => m.Values.First()[groupByKey.Value]);
            IEnumerable<KeyValuePair<Category, List<GroupedMeasurement>>> sortedGroups = groups;
            // Here sorting is a flag: true sorts categories with the view key comparer, false
            // keeps enumeration order.
            if (sortViews)
            {
                sortedGroups = groups.OrderBy(entry => entry.Key, new MeasurementViewKeyComparer());
            }

            this._MeasurementViews.AddRange(sortedGroups.Select(entry =>
                new MeasurementView(_InspectionPlanLookupService, _MeasurementStore,
                    entry.Key.Key, this.GroupingType, entry.Key, entry.Value.ToArray())));
        }

        /// <summary>
        /// Group measurements by their view order.
        /// </summary>
        public void GroupByOrder(ushort? defaultMeasurementNameKey = null)
        {
            // Grouped measurements are bucketed by part UUID, keeping their order within each
            // part.
            var measMap = new Dictionary<Guid, List<GroupedMeasurement>>();
            foreach (GroupedMeasurement measurement in this.Measurements)
            {
                if (!measMap.ContainsKey(measurement.PartUUID))
                {
                    measMap[measurement.PartUUID] = new List<GroupedMeasurement>();
                }
                measMap[measurement.PartUUID].Add(measurement);
            }

            // Einige Grouping Optionen machen wenig Sinn, gruppiere alle Messungen in eine Liste und gib diese dann ohne Unterteilung in Groups zurück .
            if (!measMap.Keys.IsMultiple())
            {
                // If the measurements do not span multiple parts, one view per measurement is
                // built instead of order groups.
                this.CreateDefaultView();
                return;
            }

            _MeasurementViews.Clear();
            this.GroupingType = GroupingType.Order;
            // add null values to prevent IndexOutOfRangeException
            int maxValueCount = measMap.Keys.Max(key => measMap[key].Count);
            // Shorter lists are padded with nulls at the front so all lists align at their ends.
            // For example, part A with three measurements and part B with one: B becomes null,
            // null, B0.
            foreach (Guid key in measMap.Keys.Where(key => measMap[key].Count < maxValueCount))
            {
                measMap[key].InsertRange(0, new GroupedMeasurement[maxValueCount - measMap[key].Count]);
            }

            // Row i collects the i-th entry of every part, skipping padding nulls. In the example,
            // rows 0 and 1 hold only A0 and A1, and row 2 holds A2 and B0. Each view is keyed by
            // its row index.
            for (int i = 0; i < maxValueCount; i++)
            {
                // The loop variable is copied so the lambda reads a fixed row index.
                int index = i; // i will be reassigned
                var group = measMap.Keys.Select(key => measMap[key][index]).FilterNull().ToList();
                _MeasurementViews.Add(new MeasurementView(_InspectionPlanLookupService,
                    _MeasurementStore, i, this.GroupingType, null, group.ToArray(), defaultMeasurementNameKey));
            }
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Gets the requested <see cref="IMeasurementView"/>.
        /// </summary>
        public IMeasurementView this[int index]
        {
            get
            {
                // Out-of-range indexes return null instead of throwing.
                if (_MeasurementViews == null || index < 0 || index >= _MeasurementViews.Count)
                {
                    return null;
                }

                return _MeasurementViews[index];
            }
        }

        #endregion

        #region Implementation of IMeasurementViewCollection

        /// <summary>
        /// Gets the number of MeasurementView's.
        /// </summary>
        public int Count => _MeasurementViews.Count;

        /// <summary>
        /// Gets the number of measurements.
        /// </summary>
        public int MeasurementCount => _GroupedMeasurements.Length;

        /// <summary>
        /// Indicates whether measurements were not explicitly selected and can or will be aggregated.
        /// <br/>
        /// Aggregated measurements are always in one group and can therefore be identified using this property.  
        /// </summary>
        public bool HasAggregatedMeasurements => _SearchCriteria.AggregationMeasurementsSettings.IsActive;

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates a collection of MeasurementView.
        /// </summary>
        public IEnumerator<IMeasurementView> GetEnumerator() => _MeasurementViews.GetEnumerator();

        /// <summary>
        /// The non-generic enumerator delegates to the generic one, so both enumerate the same view
        /// list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        #endregion
    }
}
