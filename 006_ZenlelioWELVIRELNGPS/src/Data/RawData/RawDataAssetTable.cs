/*
 * Stores items in a two-level map, keyed first by compound link ID and then by consumer. Add
 * appends items, GetItemList reads them back, and the Remove overloads drop whole link-ID entries,
 * chosen by page IDs, by a page plus its generated pages, or by one ID. An empty ID, a null
 * consumer or null items make Add do nothing. The same inputs make GetItemList return an empty
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataAssetTable<TOut> where TOut : class
{
    /// <summary>
    /// Each inner list belongs to one consumer, so two consumers of the same link never see each
    /// other's items.
    /// </summary>
    private readonly Dictionary<CompoundLinkID, Dictionary<IRawDataAssetConsumer<TOut>, List<TOut>>> _Items = new Dictionary<CompoundLinkID, Dictionary<IRawDataAssetConsumer<TOut>, List<TOut>>>();

    private void RemoveRange(IEnumerable<CompoundLinkID> compoundLinkIDsToRemove)
    {
        foreach (CompoundLinkID item in compoundLinkIDsToRemove)
        {
            _Items.Remove(item);
        }
    }

    public void Add(CompoundLinkID id, IRawDataAssetConsumer<TOut> consumer, IEnumerable<TOut> items)
    {
        if (!(id == CompoundLinkID.Empty) && consumer != null && items != null)
        {
            if (!_Items.TryGetValue(id, out var value))
            {
                _Items.Add(id, value = new Dictionary<IRawDataAssetConsumer<TOut>, List<TOut>>());
            }

            if (!value.TryGetValue(consumer, out var value2))
            {
                value.Add(consumer, value2 = new List<TOut>());
            }

            // Items are appended rather than replaced, so repeated Adds accumulate and can hold
            // duplicates.
            value2.AddRange(items);
        }
    }

    public IReadOnlyList<TOut> GetItemList(CompoundLinkID id, IRawDataAssetConsumer<TOut> consumer)
    {
        if (!(id == CompoundLinkID.Empty) && consumer != null && _Items.TryGetValue(id, out Dictionary<IRawDataAssetConsumer<TOut>, List<TOut>> value) && value.TryGetValue(consumer, out List<TOut> value2))
        {
            // Returns the stored list itself, so later Adds for the same ID and consumer show up
            // in it.
            return value2;
        }

        return new TOut[0];
    }

    public void Remove(ICollection<PageID> pageIds)
    {
        if (pageIds != null)
        {
            // The matching keys are copied to an array first, because removing from the dictionary
            // while enumerating its Keys would throw.
            CompoundLinkID[] compoundLinkIDsToRemove = _Items.Keys.Where((CompoundLinkID key) => pageIds.Contains(key.PageID)).ToArray();
            RemoveRange(compoundLinkIDsToRemove);
        }
    }

    public void Remove(Page page)
    {
        if (page != null)
        {
            // Collects the IDs of every page generated from this page plus the page's own ID, so
            // one call clears all of their entries.
            IEnumerable<PageID> pageLinkIdsToRemove = new HashSet<PageID>(page.Report.PageGenerator.GetGeneratedPages(page).Select((GeneratedPage p) => p.ID)).Append(page.ID);
            CompoundLinkID[] compoundLinkIDsToRemove = _Items.Keys.Where((CompoundLinkID key) => pageLinkIdsToRemove.Contains(key.PageID)).ToArray();
            RemoveRange(compoundLinkIDsToRemove);
        }
    }

    public void Remove(CompoundLinkID id)
    {
        if (!(id == CompoundLinkID.Empty))
        {
            _Items.Remove(id);
        }
    }

    public void Clear()
    {
        _Items.Clear();
    }
}
