/*
 * Builds a read-only collection of measurement views by running another collection's views through
 * a list of plot data filters in order, optionally sorting them with a comparer. Create checks the
 * source, SortAndFilterMeasurements applies each filter in turn, and the constructor then derives
 * distinct part and measurement UUIDs from what is left. Range filters counted in measurements
 * slice views by position through ApplyRangeFilter, while every other filter rebuilds views
 * through ApplyDefaultFilter. Reference measurements, grouping type and the aggregation flag are
 * taken unchanged from the source collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

#nullable disable
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

internal sealed class FilteredMeasurementViewCollection : IMeasurementViewCollection, IEnumerable<IMeasurementView>, IEnumerable
{
  /// <summary>
  /// Shared empty arrays: one is the starting measurement set for views that a filter drops, the
  /// other is the result when no search criteria selector is given.
  /// </summary>
  private static readonly GroupedMeasurement[] EmptyMeasurements = new GroupedMeasurement[0];
  private static readonly IMeasurementView[] EmptyMeasurementViews = new IMeasurementView[0];

  private readonly IMeasurementView[] _FilteredMeasurementViews;

  private FilteredMeasurementViewCollection(
    IMeasurementView[] filteredMeasurements,
    MeasurementValueContainer[] referenceMeasurements,
    GroupingType groupingType,
    bool hasAggregatedMeasurements)
  {
    this._FilteredMeasurementViews = filteredMeasurements;
    this.GroupingType = groupingType;
    this.HasAggregatedMeasurements = hasAggregatedMeasurements;
    this.ReferenceMeasurements = referenceMeasurements;
    // Both UUID arrays are computed once here from the final views; Distinct keeps the first-seen
    // order, so a part shared by several measurements appears once.
    this.ParentPartUuids = this._FilteredMeasurementViews.SelectMany<IMeasurementView, Guid>((Func<IMeasurementView, IEnumerable<Guid>>) (view => view.Measurements.Select<GroupedMeasurement, Guid>((Func<GroupedMeasurement, Guid>) (m => m.PartUUID)))).Distinct<Guid>().ToArray<Guid>();
    this.MeasurementUuids = this._FilteredMeasurementViews.SelectMany<IMeasurementView, Guid>((Func<IMeasurementView, IEnumerable<Guid>>) (v => v.Measurements.Select<GroupedMeasurement, Guid>((Func<GroupedMeasurement, Guid>) (m => m.UUID)))).Distinct<Guid>().ToArray<Guid>();
  }

  public static FilteredMeasurementViewCollection Create(
    IMeasurementViewCollection collectionToFilter,
    IInspectionPlanLookupService inspectionPlanLookupService,
    ISearchCriteriaManager searchCriteriaManager,
    SearchCriteriaSelector searchCriteriaSelector,
    IReadOnlyCollection<IPlotDataFilter> filters,
    MeasurementComparer comparer = null)
  {
    if (collectionToFilter == null)
      throw new ArgumentNullException(nameof (collectionToFilter));
    return new FilteredMeasurementViewCollection(FilteredMeasurementViewCollection.SortAndFilterMeasurements(collectionToFilter, inspectionPlanLookupService, searchCriteriaManager, searchCriteriaSelector, filters, comparer), collectionToFilter.ReferenceMeasurements, collectionToFilter.GroupingType, collectionToFilter.HasAggregatedMeasurements);
  }

  private static IMeasurementView[] SortAndFilterMeasurements(
    IMeasurementViewCollection collectionToFilter,
    IInspectionPlanLookupService inspectionPlanLookupService,
    ISearchCriteriaManager searchCriteriaManager,
    SearchCriteriaSelector searchCriteriaSelector,
    IReadOnlyCollection<IPlotDataFilter> filters,
    MeasurementComparer comparer = null)
  {
    // A null selector gives an empty result rather than an exception, and an empty source is
    // returned before any filter is initialized.
    if (searchCriteriaSelector == (SearchCriteriaSelector) null)
      return FilteredMeasurementViewCollection.EmptyMeasurementViews;
    IMeasurementView[] array = collectionToFilter.ToArray<IMeasurementView>();
    if (array.Length == 0)
      return array;
    MeasurementRangeFilterEntry rangeFilter = filters.OfType<MeasurementRangeFilterEntry>().FirstOrDefault<MeasurementRangeFilterEntry>();
    // Only the first range filter decides when to sort. A "last N measurements" range picks
    // positions, so the views must already be in comparer order before slicing; in every other
    // case sorting waits until filtering has shrunk the array.
    bool sortBeforeFiltering = rangeFilter != null && rangeFilter.RangeType == MeasurementRangeType.Measurements;
    if (comparer != null & sortBeforeFiltering)
      Array.Sort<IMeasurementView>(array, comparer);
    // The reference end date is looked up once, on the first range filter, and reused for later
    // ones; when the helper yields null the current local time is used.
    DateTime? referenceEndDate = new DateTime?();
    foreach (IPlotDataFilter filter in filters)
    {
      if (filter is MeasurementRangeFilterEntry entry)
      {
        if (!referenceEndDate.HasValue)
          referenceEndDate = QdbDataProviderHelper.GetMeasurementFilterReferenceEndDate(() => collectionToFilter, searchCriteriaManager, searchCriteriaSelector) ?? DateTime.Now;
        // Each range filter is initialized with the reference date before use, including range
        // types that are not counted in measurements and so go through ApplyDefaultFilter.
        entry.Initialize(referenceEndDate.Value);
        if (entry.RangeType == MeasurementRangeType.Measurements)
          array = FilteredMeasurementViewCollection.ApplyRangeFilter(entry, array);
        else
          array = FilteredMeasurementViewCollection.ApplyDefaultFilter(filter, array, inspectionPlanLookupService, searchCriteriaManager, searchCriteriaSelector, collectionToFilter.HasAggregatedMeasurements);
      }
      else
        array = FilteredMeasurementViewCollection.ApplyDefaultFilter(filter, array, inspectionPlanLookupService, searchCriteriaManager, searchCriteriaSelector, collectionToFilter.HasAggregatedMeasurements);
    }
    if (comparer != null && !sortBeforeFiltering)
      Array.Sort<IMeasurementView>(array, comparer);
    return array;
  }

  private static IMeasurementView[] ApplyDefaultFilter(
    IPlotDataFilter filter,
    IMeasurementView[] views,
    IInspectionPlanLookupService inspectionPlanLookupService,
    ISearchCriteriaManager searchCriteriaManager,
    SearchCriteriaSelector searchCriteriaSelector,
    bool hasAggregatedMeasurements)
  {
    // The result list is sized for the worst case where every view survives.
    List<IMeasurementView> measurementViewList = new List<IMeasurementView>(views.Length);
    MeasurementFilterEntry measurementFilterChain = filter as MeasurementFilterEntry;
    bool groupsByTimeSpan = false;
    HashSet<Guid> filteredMeasurementUuids = new HashSet<Guid>();
    // For a measurement filter, one pass over all measurements of all views, between
    // BeginFilterOperation and EndFilterOperation, collects the UUIDs of valid ones; each view
    // then keeps only measurements whose UUID is in that set.
    if (measurementFilterChain != null)
    {
      measurementFilterChain.BeginFilterOperation();
      IEnumerable<Guid> collection = views.SelectMany<IMeasurementView, GroupedMeasurement>((Func<IMeasurementView, IEnumerable<GroupedMeasurement>>) (v => v.Measurements)).Where<GroupedMeasurement>((Func<GroupedMeasurement, bool>) (meas => meas != null && measurementFilterChain.IsValid(meas))).Select<GroupedMeasurement, Guid>((Func<GroupedMeasurement, Guid>) (meas => meas.UUID));
      filteredMeasurementUuids.UnionWith(collection);
      measurementFilterChain.EndFilterOperation();
      SearchCriteriaDescription resultingSearchCriteria = searchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
      // Empty time buckets are kept later only when the resulting criteria have GroupBy equal to 4
      // and a time span set.
      groupsByTimeSpan = resultingSearchCriteria != null && resultingSearchCriteria.Settings.GroupBy == 4 && resultingSearchCriteria.Settings.GroupByTimeSpan != null;
    }
    foreach (IMeasurementView view in views)
    {
      GroupedMeasurement[] array = FilteredMeasurementViewCollection.EmptyMeasurements;
      if (measurementFilterChain != null)
      {
        array = view.Measurements.Where<GroupedMeasurement>((Func<GroupedMeasurement, bool>) (m => m != null && filteredMeasurementUuids.Contains(m.UUID))).ToArray<GroupedMeasurement>();
      }
      else
      {
        // For a value filter, each measurement is rebuilt with only the characteristics of values
        // that pass IsValid, and measurements left with no values are dropped. A filter of neither
        // kind leaves the array empty, so the view is dropped unless the time bucket rule below
        // keeps it.
        ValueFilterEntry valueFilter = filter as ValueFilterEntry;
        if (valueFilter != null)
        {
          valueFilter.Initialize(hasAggregatedMeasurements);
          valueFilter.BeginFilterOperation();
          array = ((IEnumerable<GroupedMeasurement>) view).Select<GroupedMeasurement, GroupedMeasurement>((Func<GroupedMeasurement, GroupedMeasurement>) (m => new GroupedMeasurement(m, ((IEnumerable<MeasurementValue>) m.Values).Where<MeasurementValue>(new Func<MeasurementValue, bool>(valueFilter.IsValid)).Select<MeasurementValue, Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity>((Func<MeasurementValue, Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity>) (v => v.Characteristic)).ToArray<Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity>()))).Where<GroupedMeasurement>((Func<GroupedMeasurement, bool>) (m => m.Values.Count > 0)).ToArray<GroupedMeasurement>();
          valueFilter.EndFilterOperation();
        }
      }
      // A surviving view is re-created with its original store, group key, category and name key
      // but only the filtered measurements.
      if (array.Length != 0)
      {
        measurementViewList.Add(new MeasurementView(inspectionPlanLookupService, view.MeasurementStore, view.GroupByValue, view.GroupingType, view.GroupByCategory, array, view.MeasurementNameKey));
      }
      else if (view.GroupByValue is DateTime dateTime && groupsByTimeSpan)
      {
        // With a range filter, a probe measurement carrying only the bucket time is tested, so
        // only buckets inside the range are kept.
        if (filter is MeasurementRangeFilterEntry measurementRangeFilterEntry)
        {
          measurementRangeFilterEntry.BeginFilterOperation();
          GroupedMeasurement measurement = new GroupedMeasurement(new Measurement(Guid.NewGuid())
          {
            Time = new DateTime?(dateTime)
          }, false);
          if (measurementRangeFilterEntry.IsValid(measurement))
            measurementViewList.Add(new MeasurementView(inspectionPlanLookupService, view.MeasurementStore, (object) dateTime, view.GroupingType, view.GroupByCategory, new GroupedMeasurement[0], view.MeasurementNameKey));
          measurementRangeFilterEntry.EndFilterOperation();
        }
        else
          measurementViewList.Add(new MeasurementView(inspectionPlanLookupService, view.MeasurementStore, (object) dateTime, view.GroupingType, view.GroupByCategory, new GroupedMeasurement[0], view.MeasurementNameKey));
      }
    }
    return measurementViewList.ToArray();
  }

  private static IMeasurementView[] ApplyRangeFilter(
    MeasurementRangeFilterEntry filter,
    IMeasurementView[] views)
  {
    // From and To are inclusive positions and negative values count from the end. Mixed signs,
    // such as From -3 with To 2, give an empty result.
    if (filter.From < 0 && filter.To >= 0 || filter.From > 0 && filter.To < 0)
      return Array.Empty<IMeasurementView>();
    // Example with 10 views: From -3 and To -1 give indexes 7 and 9, so 3 views. From 2 and To 50
    // clamp the end to 9, giving 8 views. From -20 and To -1 clamp the start to 0.
    int fromIndex = filter.From < 0 ? views.Length + filter.From : filter.From;
    int startIndex = Math.Max(0, fromIndex);
    int toIndex = filter.To < 0 ? views.Length + filter.To : filter.To;
    // The check uses the unclamped fromIndex, so a start past the end gives an empty result.
    if (toIndex < 0 || fromIndex >= views.Length)
      return Array.Empty<IMeasurementView>();
    int endIndex = Math.Min(toIndex, views.Length - 1);
    int length = endIndex - startIndex + 1;
    if (length <= 0)
      return Array.Empty<IMeasurementView>();
    IMeasurementView[] array = new IMeasurementView[length];
    int sourceIndex = startIndex;
    for (int targetIndex = 0; sourceIndex <= endIndex; ++targetIndex)
    {
      array[targetIndex] = views[sourceIndex];
      ++sourceIndex;
    }
    return array;
  }

  public IMeasurementView this[int index]
  {
    get
    {
      // An out-of-range index returns null instead of throwing.
      IMeasurementView filteredMeasurementView = null;
      if (this._FilteredMeasurementViews.Length != 0 && index >= 0 && index < this._FilteredMeasurementViews.Length)
        filteredMeasurementView = this._FilteredMeasurementViews[index];
      return filteredMeasurementView;
    }
  }

  public Guid[] ParentPartUuids { get; }

  public MeasurementValueContainer[] ReferenceMeasurements { get; }

  public GroupingType GroupingType { get; }

  public int Count => this._FilteredMeasurementViews.Length;

  /// <summary>
  /// Recomputed on every access, counting measurements as distinct by GroupedMeasurement equality
  /// across all views.
  /// </summary>
  public int MeasurementCount => this._FilteredMeasurementViews.SelectMany<IMeasurementView, GroupedMeasurement>((Func<IMeasurementView, IEnumerable<GroupedMeasurement>>) (v => v.Measurements)).Distinct<GroupedMeasurement>().Count<GroupedMeasurement>();

  public bool HasAggregatedMeasurements { get; }

  public Guid[] MeasurementUuids { get; }

  /// <summary>
  /// Lazily enumerated on each use, and unlike MeasurementCount it does not remove duplicates.
  /// </summary>
  public IEnumerable<GroupedMeasurement> Measurements => this._FilteredMeasurementViews.SelectMany<IMeasurementView, GroupedMeasurement>((Func<IMeasurementView, IEnumerable<GroupedMeasurement>>) (m => m.Measurements));

  public IEnumerator<IMeasurementView> GetEnumerator()
  {
    return ((IEnumerable<IMeasurementView>) this._FilteredMeasurementViews).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
