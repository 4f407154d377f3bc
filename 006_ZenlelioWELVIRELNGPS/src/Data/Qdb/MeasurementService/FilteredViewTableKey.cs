/*
 * Identifies a filtered view result by its search criteria selector, its filter list and its
 * comparer, so that equal requests produce equal keys for hash-based lookups. Equality needs an
 * equal selector, the same filters in the same order, and an equal or both-null comparer. A null
 * filter list is stored as an empty one, so keys built with null and with no filters compare
 * equal.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

#nullable disable
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  internal class FilteredViewTableKey
  {
    public FilteredViewTableKey(
      SearchCriteriaSelector id,
      List<IPlotDataFilter> filterEntries,
      MeasurementComparer comparer)
    {
      this.FilterEntries = filterEntries ?? new List<IPlotDataFilter>();
      this.Comparer = comparer;
      this.Id = id;
    }

    public SearchCriteriaSelector Id { get; }

    public List<IPlotDataFilter> FilterEntries { get; }

    public MeasurementComparer Comparer { get; }

    public override int GetHashCode()
    {
      int num = 0 ^ this.Id.GetHashCode();
      // Combining with XOR ignores order, so the same filters in another order hash alike but are
      // not equal; two identical filters in the list cancel each other out of the hash.
      foreach (IPlotDataFilter filterEntry in this.FilterEntries)
        num ^= filterEntry.GetHashCode();
      return num ^ (this.Comparer != null ? this.Comparer.GetHashCode() : 0);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is FilteredViewTableKey filteredViewTableKey))
        return false;
      return object.Equals(this.Id, filteredViewTableKey.Id) && this.FilterEntries.SequenceEqual<IPlotDataFilter>(filteredViewTableKey.FilterEntries) && object.Equals(this.Comparer, filteredViewTableKey.Comparer);
    }
  }
}
