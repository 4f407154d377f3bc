/*
 * Caches item lists per raw data file, keyed by the file's MD5 string, in one MemoryCache per item
 * type; reads and writes lock on that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataAssetCache<TItem> where TItem : class
{
    private static readonly TimeSpan MaxCacheAge = TimeSpan.FromMinutes(10);
    private readonly MemoryCache _MemoryCache = new($"RawDataAssetCache_{typeof(TItem).Name}");

    public void CacheItems(RawDataInformation information, IEnumerable<TItem> items)
    {
        lock (_MemoryCache)
        {
            // ToList copies the sequence at this point, so the stored List later passes the
            // IReadOnlyList cast. The entry expires ten minutes after each Set.
            _MemoryCache.Set(information.MD5.ToString(), items.ToList(), DateTime.UtcNow + MaxCacheAge);
        }
    }

    public bool TryGetCachedItems(RawDataInformation information, out IReadOnlyList<TItem> items)
    {
        lock (_MemoryCache)
        {
            // Returns false with null items when the entry was never set or has already expired.
            items = _MemoryCache.Get(information.MD5.ToString()) as IReadOnlyList<TItem>;

            return items != null;
        }
    }
}
