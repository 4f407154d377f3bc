/*
 * Wraps another IDataBindingService and caches its entity and parent-part lookups. Each call
 * builds a key from the source's resulting and ambient data name sources, checks a dictionary
 * under that dictionary's lock, and on a miss calls the wrapped service and stores the result.
 * Entity and part results are kept in separate dictionaries, and ClearCache empties both.
 */
using System;
using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
  internal class CachingDataBindingService : IDataBindingService
  {
    public CachingDataBindingService(IDataBindingService dataBindingService)
    {
      this._DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
    }

    public void ClearCache()
    {
      // Each dictionary is cleared under the same object its lookups lock on, so a clear never
      // interleaves with a lookup's read-then-store.
      lock (this._EntityCache)
        this._EntityCache.Clear();

      lock (this._PartCache)
        this._PartCache.Clear();
    }


    public IReadOnlyList<IInspectionPlanEntity> GetEntities(IDataBindingSource dataBindingSource, bool sortEntities)
    {
      if (dataBindingSource == null)
        return CachingDataBindingService.EmptyEntityList;

      var resultingSource = dataBindingSource.GetResultingDataNameSource();
      var ambientSources = dataBindingSource.GetAmbientDataNameSource();

      var key = EntityFromDataBindingCacheKey.Create(resultingSource, ambientSources);

      lock (this._EntityCache)
      {
        // A matching key is not enough: the stored value must also serve the requested sort mode,
        // otherwise the wrapped service is queried again and the entry is replaced.
        if (this._EntityCache.TryGetValue(key, out var value) && value.CanProvideEntriesForSortMode(sortEntities))
          return value.ProvideValuesForSortMode(sortEntities);

        // The wrapped call runs while the lock is held, so concurrent lookups wait instead of
        // fetching the same key twice.
        var entities = this._DataBindingService.GetEntities(dataBindingSource, sortEntities);

        this._EntityCache[key] = EntityFromDataBindingCacheValue.Create(entities, sortEntities);

        return entities;
      }
    }


    public IReadOnlyList<IInspectionPlanEntity> GetParentParts(IDataBindingSource dataBindingSource)
    {
      if (dataBindingSource == null)
        return CachingDataBindingService.EmptyEntityList;

      var resultingSource = dataBindingSource.GetResultingDataNameSource();
      var ambientSources = dataBindingSource.GetAmbientDataNameSource();

      var key = EntityFromDataBindingCacheKey.Create(resultingSource, ambientSources);

      lock (this._PartCache)
      {
        // Parts are always stored with sort mode false, so any hit is served directly.
        if (this._PartCache.TryGetValue(key, out var value))
          return value.ProvideValuesForSortMode(false);

        var entities = this._DataBindingService.GetParentParts(dataBindingSource);

        this._PartCache[key] = EntityFromDataBindingCacheValue.Create(entities, false);

        return entities;
      }
    }


    private readonly IDataBindingService _DataBindingService;

    private readonly Dictionary<EntityFromDataBindingCacheKey, EntityFromDataBindingCacheValue> _EntityCache =
      new Dictionary<EntityFromDataBindingCacheKey, EntityFromDataBindingCacheValue>();

    private readonly Dictionary<EntityFromDataBindingCacheKey, EntityFromDataBindingCacheValue> _PartCache =
      new Dictionary<EntityFromDataBindingCacheKey, EntityFromDataBindingCacheValue>();

    /// <summary>
    /// Returned for a null source without touching the wrapped service or either cache.
    /// </summary>
    private static readonly IReadOnlyList<IInspectionPlanEntity> EmptyEntityList = new List<IInspectionPlanEntity>();
  }
}
