using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    /// <summary>
    /// A cache entry holds one looked-up entity list, which may or may not be sorted.
    /// </summary>
    public class EntityFromDataBindingCacheValue
    {
        private readonly IReadOnlyList<IInspectionPlanEntity> _SortedEntities;

        private readonly IReadOnlyList<IInspectionPlanEntity> _UnsortedEntities;

        private EntityFromDataBindingCacheValue(
            IReadOnlyList<IInspectionPlanEntity> sortedEntities,
            IReadOnlyList<IInspectionPlanEntity> unsortedEntities)
        {
            this._SortedEntities = sortedEntities;
            this._UnsortedEntities = unsortedEntities;
        }

        /// <summary>
        /// A sorted list can serve both modes, because unsorted callers accept any order; an
        /// unsorted list cannot serve sorted requests.
        /// </summary>
        public static EntityFromDataBindingCacheValue Create(
            IReadOnlyList<IInspectionPlanEntity> entities,
            bool entitiesAreSorted)
        {
            return entitiesAreSorted
                    ? new EntityFromDataBindingCacheValue(
                       entities,
                       entities)
                    : new EntityFromDataBindingCacheValue(
                       null,
                       entities);
        }

        /// <summary>
        /// Returns a value indicating whether this instance can provide entries for the specified <paramref name="sortEntities"/>.
        /// </summary>
        /// <param name="sortEntities">Defines the sort mode.</param>
        /// <returns>Returns <c>true</c> if this instance can provide entries for the specified <paramref name="sortEntities"/>; otherwise <c>false</c>.</returns>
        public bool CanProvideEntriesForSortMode(bool sortEntities)
        {
            // The unsorted branch is true whenever Create was given a non-null list.
            return sortEntities
                    ? this._SortedEntities != null
                    : this._UnsortedEntities != null;
        }

        /// <summary>
        /// Returns the entries for the specified <paramref name="sortEntities"/>
        /// </summary>
        /// <param name="sortEntities">Defines the sort mode.</param>
        /// <returns>Returns the entries for the specified <paramref name="sortEntities"/></returns>
        public IReadOnlyList<IInspectionPlanEntity> ProvideValuesForSortMode(bool sortEntities)
        {
            // Asking for sorted entries from an unsorted entry throws, so callers should check
            // CanProvideEntriesForSortMode first.
            return sortEntities
                    ? this._SortedEntities
                       ?? throw new ArgumentException(
                           "Can not provide sorted entities. Please verify with method CanProvideEntriesForSortMode() if sorted entities are available",
                           nameof(sortEntities))
                    : this._UnsortedEntities;
        }
    }
}
